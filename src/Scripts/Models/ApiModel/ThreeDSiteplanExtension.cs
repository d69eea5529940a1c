/*
 * Converts a 3D site plan API record into a Siteplan3D and wraps SitePlanUri in a CachedAsset as
 * its download URL. SitePlanSize and Version are not carried over.
 */
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Models.ApiModel
{
    public static class ThreeDSiteplanExtension
    {
        public static Siteplan3D FromApi(this ThreeDSitePlanApiResultModel input)
        {
            return new Siteplan3D
            {
                Id = input.Id,
                Asset = new CachedAsset { DownloadUrl = input.SitePlanUri },
                IsMasterPlan = input.IsMasterPlan,
                SceneName = input.SceneName,
            };
        }
    }
}
