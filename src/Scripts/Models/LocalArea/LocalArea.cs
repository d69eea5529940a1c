/*
 * Describes the app's local-area map: center coordinates, zoom, style, categories and points of
 * interest. LocalAreaApiExtension.FromApi fills it from the API payload.
 */
using System.Collections.Generic;

namespace BraviLor.Scripts.Models.LocalArea
{
    public class LocalArea
    {
        public double CenterLatitude { get; set; }
        public double CenterLongitude { get; set; }
        public double ZoomLevel { get; set; }
        public string Style { get; set; }
        public List<LocalAreaCategory> Categories { get; set; }
        public List<PointOfInterest> PoiList { get; set; }
    }
}
