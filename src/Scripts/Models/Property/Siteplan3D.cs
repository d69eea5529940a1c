/*
 * Describes a 3D site plan: its cached asset, scene name, id, whether it is the master plan and
 * its version.
 */
using System;

namespace BraviLor.Scripts.Models.Property
{
    public class Siteplan3D
    {
        public CachedAsset Asset { get; set; }
        public string SceneName { get; set; }
        public int Id { get; set; }
        public bool IsMasterPlan { get; set; }

        public SiteplanVersion Version { get; set; }
    }
}
