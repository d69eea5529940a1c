/*
 * Describes one marker on the local-area map: its location, anchor, category and color, plus route
 * details such as estimated time and distance. Address and the route fields are plain properties
 * over private backing fields, with no extra logic in their accessors.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BraviLor.Scripts.Models.LocalArea
{
    public class PointOfInterest
    {
        private string _address;
        private bool _isInTransportRouteMode;
        private string _estimatedTime;
        private string _estimatedDistance;

        /// <summary>
        /// When the API converter builds it, x holds latitude and y holds longitude.
        /// </summary>
        public PortablePoint Location { get; set; }
        public PortablePoint AnchorPortablePoint { get; set; }
        public bool IsOpen { get; set; }
        public string Name { get; set; }
        public List<DevelopmentDistanceData> DevelopmentDistanceList { get; set; }
        public bool IsDevelopmentPoi { get; set; }
        /// <summary>
        /// Holds the category's numeric id as text.
        /// </summary>
        public string CategoryId { get; set; }
        /// <summary>
        /// Uses UnityEngine.Color, unlike the string Color on LocalAreaCategory.
        /// </summary>
        public Color CategoryColor { get; set; }
        public string Icon { get; set; }

        public string Address
        {
            get => _address;
            set => _address = value;
        }

        public bool IsInTransportRouteMode
        {
            get => _isInTransportRouteMode;
            set => _isInTransportRouteMode = value;
        }

        public string EstimatedTime
        {
            get => _estimatedTime;
            set => _estimatedTime = value;
        }

        public string EstimatedDistance
        {
            get => _estimatedDistance;
            set => _estimatedDistance = value;
        }
    }
}
