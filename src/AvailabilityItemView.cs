/*
 * Shows one plot as a row inside an EnhancedScroller list, with one pooled text column per listing
 * setting. SetListingSetting creates and orders the columns. SetPropertySize and
 * SetCustomPropertySize copy header widths onto them. SetData then writes the plot's values into
 * whichever columns exist. The three public flags record which setup steps have run on this cell.
 * Clicking anywhere on the row invokes OnSelected with the plot last given to SetData.
 */
using System;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.App;
using BraviLor.Scripts.Models.Property;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AvailabilityItemView : EnhancedScrollerCellView, IPointerClickHandler
{
    /// <summary>
    /// Columns for built-in property types are keyed by type, and custom-field columns are keyed by
    /// field id. Each text lookup goes through one of these two maps.
    /// </summary>
    readonly Dictionary<PlotListingPropertyType, TextMeshProUGUI> _columns = new();
    readonly Dictionary<int, TextMeshProUGUI> _customs = new();
    /// <summary>
    /// Per-row instance callback, unlike the static events on the header view.
    /// </summary>
    public Action<Plot> OnSelected;

    [SerializeField]
    TextMeshProUGUI prefab;

    [SerializeField]
    Image background;

    /// <summary>
    /// Created lazily on the first SetListingSetting call, so a cell that is never configured
    /// allocates no pool.
    /// </summary>
    IObjectPool<TextMeshProUGUI> _columnPool;

    Plot _plot;
    public bool IsSizeSet { get; private set; }
    public bool IsSettingSet { get; private set; }
    public bool IsCustomSizeSet { get; private set; }

    /// <summary>
    /// Only columns already created by SetListingSetting receive text, so calling this first shows
    /// nothing. Both Floor and Storey display StoreyCount.
    /// </summary>
    public void SetData(Plot plot)
    {
        _plot = plot;
        SetColumnText(PlotListingPropertyType.PlotNumber, plot.Number);
        SetColumnText(PlotListingPropertyType.Name, plot.Name);
        SetColumnText(PlotListingPropertyType.PlotTypeDescription, plot.Type.Description);
        SetColumnText(PlotListingPropertyType.Price, plot.PriceText);
        SetColumnText(PlotListingPropertyType.Floor, plot.StoreyCount.ToString());
        SetColumnText(PlotListingPropertyType.Area, plot.Type.Area);
        SetColumnText(PlotListingPropertyType.Location, plot.Location);
        SetColumnText(PlotListingPropertyType.NumberOfBeds, plot.Type.NumberBeds.ToString());
        SetColumnText(PlotListingPropertyType.PlotTypeName, plot.Type.Name);
        SetColumnText(PlotListingPropertyType.Description, plot.Description);
        SetColumnText(PlotListingPropertyType.Storey, plot.StoreyCount.ToString());
        SetColumnText(PlotListingPropertyType.BaseStorey, plot.BaseStorey.ToString());
        // Custom values are matched to columns by CustomFieldId. A field with no matching column
        // is ignored.
        foreach (PlotField field in plot.CustomFields)
        {
            SetColumnText(field.CustomFieldId, field.FieldValue);
        }
    }

    /// <summary>
    /// Passes null if SetData has not yet been called.
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        OnSelected?.Invoke(_plot);
    }

    public void SetListingSetting(List<PlotListingSettings> listingSettings)
    {
        // collectionCheck is true, the default capacity is 10 and the maximum size is 10000.
        // Columns taken from the pool are parented to this row by CreateColumn.
        _columnPool ??= new ObjectPool<TextMeshProUGUI>(CreateColumn, OnGetColumn, OnReleaseColumn, OnDestroyColumn, true, 10, 10000);
        foreach (PlotListingSettings setting in listingSettings)
        {
            // Skips built-in types that already have a column, so repeating the call with the same
            // settings does not duplicate those columns.
            if (!_columns.ContainsKey(setting.PropertyType))
            {
                if (setting.PropertyType == PlotListingPropertyType.CustomPlotField)
                {
                    TextMeshProUGUI component = _columnPool.Get();
                    component.gameObject.GetComponent<LayoutElement>().flexibleWidth = setting.Percentage;
                    component.transform.SetSiblingIndex(setting.Order);
                    // The custom column shows its field id until SetData writes the real value.
                    component.text = setting.CustomFieldId.ToString();
                    // Add throws if this field id already has a column.
                    _customs.Add(setting.CustomFieldId.GetValueOrDefault(), component);
                }
                else
                {
                    TextMeshProUGUI component = _columnPool.Get();
                    component.gameObject.GetComponent<LayoutElement>().flexibleWidth = setting.Percentage;
                    component.transform.SetSiblingIndex(setting.Order);
                    component.text = setting.DisplayName;
                    _columns.Add(setting.PropertyType, component);
                }
            }
        }

        IsSettingSet = true;
    }

    /// <summary>
    /// Call after SetListingSetting. GetColumn throws KeyNotFoundException for any type the header
    /// has but this row lacks.
    /// </summary>
    public void SetPropertySize(Dictionary<PlotListingPropertyType, float> propertySize)
    {
        foreach (KeyValuePair<PlotListingPropertyType, float> setting in propertySize)
        {
            // Custom fields are skipped here because their columns are sized by
            // SetCustomPropertySize, keyed by id.
            if (setting.Key != PlotListingPropertyType.CustomPlotField)
            {
                TextMeshProUGUI column = GetColumn(setting.Key);
                // Only the width changes. A header width of 120 on a row 30 high gives a sizeDelta
                // of (120, 30).
                column.rectTransform.sizeDelta = new Vector2(setting.Value, column.rectTransform.sizeDelta.y);
            }
        }

        IsSizeSet = true;
    }

    public void SetCustomPropertySize(Dictionary<int, float> propertySize)
    {
        foreach (KeyValuePair<int, float> setting in propertySize)
        {
            // The indexer throws KeyNotFoundException for an id that has no custom column on this
            // row.
            TextMeshProUGUI column = _customs[setting.Key];
            column.rectTransform.sizeDelta = new Vector2(setting.Value, column.rectTransform.sizeDelta.y);
        }

        IsCustomSizeSet = true;
    }

    public void ToggleBackground(bool state)
    {
        background.enabled = state;
    }

    TextMeshProUGUI GetColumn(PlotListingPropertyType type)
    {
        return _columns[type];
    }

    /// <summary>
    /// Called by the pool when it discards an item, destroying the whole GameObject and not just
    /// the text component.
    /// </summary>
    static void OnDestroyColumn(TextMeshProUGUI obj)
    {
        Destroy(obj.gameObject);
    }

    static void OnReleaseColumn(TextMeshProUGUI obj)
    {
        // Released columns are only deactivated, and OnGetColumn reactivates them when they are
        // reused.
        obj.gameObject.SetActive(false);
    }

    static void OnGetColumn(TextMeshProUGUI obj)
    {
        obj.gameObject.SetActive(true);
    }

    TextMeshProUGUI CreateColumn()
    {
        // Parenting to this row places new columns inside the row's own layout.
        return Instantiate(prefab, transform);
    }

    void SetColumnText(PlotListingPropertyType type, string value)
    {
        if (_columns.TryGetValue(type, out TextMeshProUGUI column))
        {
            column.text = value;
        }
    }

    void SetColumnText(int id, string value)
    {
        if (_customs.TryGetValue(id, out TextMeshProUGUI column))
        {
            column.text = value;
        }
    }
}
