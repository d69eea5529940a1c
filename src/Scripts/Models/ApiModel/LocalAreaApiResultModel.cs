/*
 * Describes the local-area payload from the API: map styles, center coordinates as strings, zoom
 * level, categories and points of interest. LocalAreaApiExtension.FromApi turns it into the app's
 * LocalArea.
 */
using System.Collections.Generic;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class LocalAreaApiResultModel
    {
        public string BingMapStyle { get; set; }
        public string GoogleMapStyle { get; set; }
        public string Style { get; set; }
        /// <summary>
        /// Coordinates arrive as text and are parsed with the invariant culture, so a dot decimal
        /// separator is expected.
        /// </summary>
        public string Latitude { get; set; }
        public string Longitude { get; set; }

        public int ZoomLevel { get; set; }

        public List<LocalAreaCategoryApiResultModel> LocalAreaCategories { get; set; }

        public List<PoiApiResultModel> POIs { get; set; }
    }

    public class LocalAreaCategoryApiResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
    }

    public class PoiApiResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        /// <summary>
        /// Refers to the Id of a LocalAreaCategoryApiResultModel.
        /// </summary>
        public int CategoryId { get; set; }
        public string Address { get; set; }
    }
}
