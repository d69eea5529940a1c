/*
 * Two plain property bags. One holds a style with six colours, a logo address, and a video with
 * its cached location. The other holds bedroom and price ranges plus a DoesExist flag.
 */
using UnityEngine;

namespace BraviLor.Scripts.Models
{
    public class MultipleDevelopmentStyle
    {
        /// <summary>
        /// An unassigned Color property holds the default struct, with every channel zero, which is
        /// fully transparent black.
        /// </summary>
        public Color MainColour { get; set; }
        public Color SecondaryColour { get; set; }
        public Color TextColour { get; set; }
        public Color SecondaryTextColour { get; set; }
        public Color SliderColour { get; set; }
        public Color MarkerColour { get; set; }
        public string LogoUrl { get; set; }
        public string Video { get; set; }
        public string VideoCachedUrl { get; set; }
    }

    public class DevelopmentPriceBedroomDetail
    {
        public bool DoesExist { get; set; }
        public int MinBedroomNumber { get; set; }
        public int MaxBedroomNumber { get; set; }
        public int MinPrice { get; set; }
        public int MaxPrice { get; set; }
    }
}
