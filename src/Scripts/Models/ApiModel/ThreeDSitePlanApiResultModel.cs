/*
 * Holds a 3D site plan record from the API. ThreeDSiteplanExtension.FromApi copies only its Id,
 * SitePlanUri, SceneName and IsMasterPlan.
 */
using JetBrains.Annotations;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class ThreeDSitePlanApiResultModel
    {
        public int Id { get; set; }
        public string SitePlanUri { get; set; }
        public long? SitePlanSize { get; set; }
        public string SceneName { get; set; }
        public string Version { get; set; }
        public bool IsMasterPlan { get; set; }
    }
}
