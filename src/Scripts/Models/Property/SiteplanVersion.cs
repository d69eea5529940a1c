/*
 * An enum with no named members, so its default is the unnamed zero.
 */
namespace BraviLor.Scripts.Models.Property
{
    public enum SiteplanVersion
    {
    }
}
