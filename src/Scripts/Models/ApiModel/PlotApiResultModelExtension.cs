/*
 * Turns plot API records into app models. FromApi on a plot copies its scalar fields and parses
 * the comma-separated LightId into integers. It then maps its assets and converts its plot type
 * through the PlotType overload. Custom fields are converted last, each taking a currency prefix
 * from the plot being built. The PlotType overload maps dimensions and adds a synthetic "Total"
 * row when an area is present. It then re-sorts every dimension by Order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using BraviLor.Scripts.Models.Property;

namespace BraviLor.Scripts.Models.ApiModel
{
    public static class PlotApiResultModelExtension
    {
        public static Plot FromApi(this PlotApiResultModel model)
        {
            var plot = new Plot();
            plot.Id = model.Id;
            plot.Price = model.Price;
            plot.RawCurrency = model.Currency;
            plot.Currency = model.Currency;
            plot.HelpedToBuyPrice = model.HelpedToBuy;
            plot.HelpedToBuyPriceCurrency = model.HelpedToBuyCurrency;
            plot.Name = model.Name;
            plot.Number = model.PlotNumber;
            plot.Title = model.Title;
            plot.Description = model.Description;

            // Entries that do not parse as an int after trimming are dropped silently. For
            // example, "3, x,5" gives [3,5], and an empty LightId gives an empty list.
            var rawList = model.LightId.Split(',').ToList();
            var selectedList = new List<int>();

            foreach (var value in rawList)
            {
                if (int.TryParse(value.Trim(), out int parsedValue))
                {
                    selectedList.Add(parsedValue);
                }
            }
           
            plot.LightID = selectedList;
            
            // A lone 0 is replaced by [1], so "0" becomes [1]. A 0 alongside other values, as in
            // "0,2", is left unchanged.
            if (plot.LightID.Count == 1 && plot.LightID[0] == 0)
            {
                plot.LightID = new List<int> { 1 };
            }
            
            plot.Status = model.PlotStatusId;
            plot.StoreyCount = model.Storey;
            plot.PlotSpecificAssets =
                model.PlotSpecificAssets.ConvertAll(AssetApiToPlotAssetConverter);
            plot.PlotReferenceAssets =
                model.PlotReferenceAssets.ConvertAll(AssetApiToPlotAssetConverter);
            plot.Type = model.PlotType.FromApi();
            // The lambda passes the plot being built, so the converter reads plot.RawCurrency.
            // RawCurrency must already be set by this point, as it is above.
            plot.CustomFields = model.CustomFields?.ConvertAll(input => CustomFieldApiToModelConverter(input, plot));
            
            // A null CustomFields from the API leaves an empty list rather than null.
            if (model.CustomFields == null)
            {
                plot.CustomFields = new List<PlotField>();
            }

            return plot;
        }

        /// <summary>
        /// Only fields flagged DisplaysCurrency are altered; every other value is copied as-is.
        /// </summary>
        private static PlotField CustomFieldApiToModelConverter(PlotFieldApiResultModel input, Plot plot)
        {
            var plotField = new PlotField
            {
                DisplayName = input.DisplayName,
                DisplaysCurrency = input.DisplaysCurrency
            };

            var fieldValue = "";
            if (plotField.DisplaysCurrency)
            {
                // Whole numbers get group separators from "N0" under the current culture. With
                // RawCurrency "£" and value "250000", a comma-grouping culture gives "£250,000".
                // Decimals or values outside the int range fail the parse and are prefixed
                // unformatted.
                if (int.TryParse(input.FieldValue,  out int number))
                {
                    fieldValue = plot.RawCurrency + number.ToString("N0");
                }
                else
                {
                    fieldValue = plot.RawCurrency + input.FieldValue;
                }
            }
            else
            {
                fieldValue = input.FieldValue;
            }

            plotField.FieldValue = fieldValue;
            plotField.CustomFieldId = input.Id;
            return plotField;
        }

        /// <summary>
        /// Assets from the API are always marked non-interactive. Their URL becomes the CachedAsset
        /// download address.
        /// </summary>
        private static PlotAsset AssetApiToPlotAssetConverter(AssetApiResultModel input)
        {
            return new PlotAsset
            {
                Name = input.Name,
                Asset = new CachedAsset { DownloadUrl = input.FileUrl },
                Order = input.Order,
                IsInteractive = false
            };
        }

        public static PlotType FromApi(this PlotTypeApiResultModel input)
        {
            var plotType = new PlotType();

            plotType.Dimensions = input.Dimensions.ConvertAll(ConvertDimensionApiResultToDimension);
            // A null description becomes an empty string, while a null Name is kept as null.
            plotType.Description = input.Description == null ? "" : input.Description;
            plotType.Name = input.Name;
            plotType.Id = input.Id;
            plotType.NumberBeds = input.NumberOfBeds;
            plotType.MetricArea = input.MetricArea;
            plotType.ImperialArea = input.ImperialArea;
            plotType.PrintPdfAsset = new CachedAsset { DownloadUrl = input.PrintPdfURI };
            plotType.Disclaimer = input.DisclaimerText;
            // HasPrintAsset is true only for a non-empty URI. PrintPdfAsset is created either way,
            // possibly with a null or empty URL.
            plotType.HasPrintAsset = !string.IsNullOrEmpty(input.PrintPdfURI);
            plotType.Assets = input.Assets.ConvertAll(AssetApiToPlotAssetConverter);
            
            // The Total row is added when either area is non-empty. A missing side still gets its
            // unit, so MetricArea "85" with no imperial value gives "85 sq.m" and " sq.ft".
            if (!string.IsNullOrEmpty(plotType.MetricArea) || !string.IsNullOrEmpty(plotType.ImperialArea))
            {
                var totalDimension = new Dimension
                {
                    Description = "Total",
                    HasDisclaimer = false,
                    ImperialDimensions = plotType.ImperialArea + " sq.ft",
                    MetricDimensions = plotType.MetricArea + " sq.m",
                    Order = 999,
                    IsTotal = true
                };
                plotType.Dimensions.Add(totalDimension);
            }

            // OrderBy is stable, so Total (Order 999) lands after every lower-ordered dimension
            // and after any existing 999s.
            plotType.Dimensions = new List<Dimension>(plotType.Dimensions.OrderBy(dimension => dimension.Order));

            return plotType;
        }

        /// <summary>
        /// A null Disclaimer from the API becomes HasDisclaimer false.
        /// </summary>
        private static Dimension ConvertDimensionApiResultToDimension(DimensionApiResultModel input)
        {
            return new Dimension
            {
                Description = input.Name,
                MetricDimensions = input.MetricDimensions,
                ImperialDimensions = input.ImperialDimensions,
                Order = input.OrderValue,
                HasDisclaimer = input.Disclaimer.GetValueOrDefault()
            };
        }
    }
}
