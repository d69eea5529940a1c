/*
 * Models a navigation tree node: item metadata, an optional cached asset, ordered child nodes and
 * a link back to the parent. Assigning a child list wires up the parent links automatically.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BraviLor.Scripts.Models
{
    [Serializable]
    public class NavigationItem
    {
        /// <summary>
        /// [NonSerialized] applies only to this backing field, not to the public SubNodes property.
        /// </summary>
        [NonSerialized]
        private List<NavigationItem> _subNodes;

        public int Id { get; set; }
        public string Name { get; set; }
        public DateTime ModificationDate { get; set; }     
        public CachedAsset Asset { get; set; }
        public int Order { get; set; }
        public int FileSize { get; set; }
        public NavigationItemType Type { get; set; }
        public List<NavigationItem> SubNodes
        {
            get => _subNodes;
            // Sets Parent on every child so the tree can be walked upwards. A null list is stored
            // as null. Items added later to the existing list through Add bypass this setter, so
            // their Parent stays unset.
            set
            {
                _subNodes = value;
                foreach (var node in _subNodes ?? new List<NavigationItem>())
                {
                    node.Parent = this;
                }
            }
        }

        public NavigationItem Parent { get; set; }
        public bool IsDeleted { get; set; }
        public int MappedItemId { get; set; }

        public bool IsHomeView { get; set; }

        public List<string> Keys { get; set; }

        public NavigationItem LastVisited { get; set; }
        
        /// <summary>
        /// New items count as assets unless the caller sets Type explicitly.
        /// </summary>
        public NavigationItem()
        {
            Type = NavigationItemType.Asset;
        }
    }
}
