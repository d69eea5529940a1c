/*
 * Groups a download address, its cached location and a thumbnail address.
 */
namespace BraviLor.Scripts.Models
{
    public class CachedAsset
    {
        public string DownloadUrl;
        public string CachedUrl;
        public string ThumbnailUrl;
    }
}
