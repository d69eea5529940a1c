/*
 * Converts the API local-area payload into LocalArea by parsing the string coordinates with the
 * invariant culture and converting each category and point of interest. Every category starts
 * enabled. Every point of interest starts with an empty distance list and an anchor of (0.5, 1).
 */
using System.Collections.Generic;
using System.Globalization;
using BraviLor.Scripts.Models.ApiModel;

namespace BraviLor.Scripts.Models.LocalArea
{
    public static class LocalAreaApiExtension
    {
        public static LocalArea FromApi(this LocalAreaApiResultModel input)
        {
            return new LocalArea()
            {
                Style = input.BingMapStyle,
                CenterLatitude = double.Parse(input.Latitude, CultureInfo.InvariantCulture),
                CenterLongitude = double.Parse(input.Longitude, CultureInfo.InvariantCulture),
                ZoomLevel = input.ZoomLevel,
                Categories = input.LocalAreaCategories.ConvertAll(LocalAreaCategoryConverter),
                PoiList = input.POIs.ConvertAll(PoiConverter)
            };
        }

        private static PointOfInterest PoiConverter(PoiApiResultModel input)
        {
            var poi = new PointOfInterest()
            {
                Name = input.Name,
            };

            // BasicGeoposition is only a step between values. Its latitude becomes x and its
            // longitude becomes y of the PortablePoint.
            var geoPosition = new BasicGeoposition()
                { Latitude = double.Parse(input.Latitude, CultureInfo.InvariantCulture), Longitude = double.Parse(input.Longitude, CultureInfo.InvariantCulture) };

            poi.Location = new PortablePoint(geoPosition.Latitude, geoPosition.Longitude);

            poi.AnchorPortablePoint = new PortablePoint(0.5, 1);
            poi.Address = input.Address;
            // The numeric category id is stored as text; for example, 7 becomes "7".
            poi.CategoryId = input.CategoryId.ToString();
            poi.DevelopmentDistanceList = new List<DevelopmentDistanceData>();

            return poi;
        }

        private static LocalAreaCategory LocalAreaCategoryConverter(LocalAreaCategoryApiResultModel input)
        {
            return new LocalAreaCategory()
            {
                Color = input.Color ?? "",
                Name = input.Name,
                Id = input.Id,
                IsEnabled = true,
            };
        }
    }
}
