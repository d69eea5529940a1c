/*
 * Represents a plot with its status, price, currencies, type, assets and custom fields, linked up
 * to the PlotContainer that holds it. The displayed price and currencies appear only when
 * StatusName is exactly "Available". Location and floor values are found by walking up the Parent
 * links.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace BraviLor.Scripts.Models.Property
{
    public class Plot : PlotBase
    {
        public List<int> LightID;

        private string _currency;

        private double _price;
        private int _helpedToBuyPrice;
        private string _helpedToBuyPriceCurrency;

        public string Title { get; set; }
        public int StoreyCount { get; set; }

        public int BaseStorey { get; set; }

        public PlotType Type { get; set; }

        public int Status { get; set; }

        public string StatusName { get; set; }

        public string Description { get; set; }

        public List<PlotAsset> PlotSpecificAssets { get; set; }

        public List<PlotAsset> PlotReferenceAssets { get; set; }

        public List<PlotField> CustomFields { get; set; }
        /// <summary>
        /// If available, a price of 250000 with currency "£" gives "£250,000" in an English
        /// culture, since N0 uses the current culture's grouping. A zero price gives "-". Any other
        /// status shows the status name itself.
        /// </summary>
        public string PriceText => StatusName == "Available"
            ? (Price != 0) ? Currency + Price.ToString("N0") : "-"
            : StatusName;

        /// <summary>
        /// Depends only on Price, not on status.
        /// </summary>
        public Visibility PriceVisibility
            => Price == 0 ? Visibility.Hidden : Visibility.Visible;

        public double Price
        {
            get => _price;
            set => _price = value;
        }

        public int HelpedToBuyPrice
        {
            get => _helpedToBuyPrice;
            set => _helpedToBuyPrice = value;
        }

        public string Currency
        {
            // Reading returns an empty string unless the plot is available. RawCurrency is
            // separate and does not follow this rule.
            get => StatusName == "Available" ? _currency : "";
            set => _currency = value;
        }

        public string RawCurrency { get; set; }

        public string HelpedToBuyPriceCurrency
        {
            get => StatusName == "Available" ? _helpedToBuyPriceCurrency : "";
            set => _helpedToBuyPriceCurrency = value;
        }

        public string Location => GetLocationText(" / ");

        /// <summary>
        /// Walks up from Parent, skipping block floors, and returns the name of the first remaining
        /// container that has a parent itself. Reaching the root returns an empty string. For
        /// example, plot, then floor, then "Block A", then site gives "Block A".
        /// </summary>
        public string GetLocationText(string separator)
        {
            var pathToLocation = "";

            for(PlotContainer container = Parent; container != null; container = container.Parent)
            {
                if(container.Type == PlotContainerTypes.BlockFloor)
                {
                    continue;
                }
                
                if (container.Parent != null)
                {
                    pathToLocation = string.IsNullOrEmpty(pathToLocation) ? container.Name : pathToLocation + separator + container.Name;
                    return pathToLocation;
                }
                else
                {
                    break;
                }
            }

            return pathToLocation;
        }

        public string ParentBuildingFloor
        {
            get
            {
                // Returns the floor number of the nearest BlockFloor ancestor, or "-" if there is
                // none.
                for(var root = Parent; root != null; root = root.Parent)
                {
                    if(root.Type == PlotContainerTypes.BlockFloor)
                    {
                        return root.FloorNumber.ToString();
                    }
                }

                return "-";
            }
        }

        public string ParentFloorName
        {
            get
            {
                // Returns the name of the nearest BlockFloor ancestor, or "-" if there is none.
                for(var root = Parent; root != null; root = root.Parent)
                {
                    if(root.Type == PlotContainerTypes.BlockFloor)
                    {
                        return root.Name;
                    }
                }

                return "-";
            }
        }

        /// <summary>
        /// PlotContainer sets this when a list is assigned to its SubPlots property.
        /// </summary>
        public PlotContainer Parent { get; set; }

        private bool? _isFavorited = false;
        public bool IsSetIsFavouritedShouldFireAnalyticsAndSaveToBackend { get; set; } = true;
    }
}
