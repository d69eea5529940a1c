/*
 * An enum with no named members, so its default is the unnamed zero.
 */
namespace BraviLor.Scripts.Models.ApiModel
{
    public enum EnmGalleryPresentationMode
    {
    }
}
