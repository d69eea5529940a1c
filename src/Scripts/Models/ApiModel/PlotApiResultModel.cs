/*
 * Holds one plot as the API returns it, with its status id, price and currency, helped-to-buy
 * amount and currency, and specific and reference asset lists. It also holds the plot type and
 * custom fields.
 */
using System.Collections.Generic;

namespace BraviLor.Scripts.Models.ApiModel
{
    public class PlotApiResultModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public short Storey { get; set; }
        public int PlotStatusId { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Price is a whole number here, but a double on Plot.
        /// </summary>
        public int Price { get; set; }
        public string Currency { get; set; }
        public string PlotNumber { get; set; }
        /// <summary>
        /// Arrives as a single string, while Plot.LightID is a list of ints.
        /// </summary>
        public string LightId { get; set; }
        public int HelpedToBuy { get; set; }
        public string HelpedToBuyCurrency { get; set; }
        public List<AssetApiResultModel> PlotSpecificAssets { get; set; }
        public List<AssetApiResultModel> PlotReferenceAssets { get; set; }
        public PlotTypeApiResultModel PlotType { get; set; }
        public List<PlotFieldApiResultModel> CustomFields { get; set; }
    }
}
