/*
 * Builds the header row of a plot availability list by creating one clickable text column from the
 * prefab for each listing setting. Each column's width weight comes from the setting's percentage
 * and its position from the setting's order. Clicks are raised through two static events, one for
 * built-in property columns and one for custom-field columns. The measured column widths can then
 * be read back, keyed the same way, in the shapes that AvailabilityItemView's size setters accept.
 */
using System;
using System.Collections.Generic;
using BraviLor.Scripts.Models.ApiModel;
using BraviLor.Scripts.Models.App;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class AvailabilityHeaderView : MonoBehaviour
{
    /// <summary>
    /// Static, so any listener receives clicks from every header instance without needing a
    /// reference to it.
    /// </summary>
    public static Action<PlotListingPropertyType> OnSelected;
    public static Action<int> OnCustomSelected;

    [SerializeField]
    TextMeshProUGUI prefab;

    readonly Dictionary<PlotListingPropertyType, TextMeshProUGUI> _columns = new();
    readonly Dictionary<int, TextMeshProUGUI> _custom = new();

    public void SetListingSetting(List<PlotListingSettings> listingSettings)
    {
        foreach (PlotListingSettings columnSetting in listingSettings)
        {
            TextMeshProUGUI column = CreateHeaderColumn();
            // The prefab must carry a LayoutElement. Flexible width is a relative weight, so
            // percentages of 20 and 30 split spare width 2:3 when a layout group drives the row.
            column.gameObject.GetComponent<LayoutElement>().flexibleWidth = columnSetting.Percentage;
            // Sibling index decides the on-screen order, and a later column inserted at a lower
            // index shifts earlier ones right.
            column.transform.SetSiblingIndex(columnSetting.Order);
            column.text = columnSetting.DisplayName;
            if (columnSetting.PropertyType == PlotListingPropertyType.CustomPlotField)
            {
                column.GetComponent<Button>().onClick.AddListener(() =>
                {
                    // The foreach variable is captured freshly on each iteration, so each button
                    // reports its own setting. A null custom field id is reported as 0.
                    OnCustomSelected?.Invoke(columnSetting.CustomFieldId.GetValueOrDefault());
                });
                // Dictionary.Add throws on a duplicate custom field id, which includes two
                // settings whose ids are both null and so both map to 0.
                _custom.Add(columnSetting.CustomFieldId.GetValueOrDefault(), column);
            }
            else
            {
                column.GetComponent<Button>().onClick.AddListener(() =>
                {
                    OnSelected?.Invoke(columnSetting.PropertyType);
                });
                // A property type that appears twice in the settings makes Add throw here.
                _columns.Add(columnSetting.PropertyType, column);
            }
        }
    }

    /// <summary>
    /// Reports sizeDelta.x for each built-in column. This equals the rendered width only when the
    /// column's horizontal anchors coincide.
    /// </summary>
    public Dictionary<PlotListingPropertyType, float> GetPropertySize()
    {
        Dictionary<PlotListingPropertyType, float> dictionary = new Dictionary<PlotListingPropertyType, float>();
        foreach (KeyValuePair<PlotListingPropertyType, TextMeshProUGUI> keyValuePair in _columns)
        {
            dictionary.Add(keyValuePair.Key, keyValuePair.Value.rectTransform.sizeDelta.x);
        }

        return dictionary;
    }

    public Dictionary<int, float> CustomPropertySize()
    {
        Dictionary<int, float> dictionary = new Dictionary<int, float>();
        foreach (KeyValuePair<int, TextMeshProUGUI> keyValuePair in _custom)
        {
            dictionary.Add(keyValuePair.Key, keyValuePair.Value.rectTransform.sizeDelta.x);
        }

        return dictionary;
    }

    TextMeshProUGUI CreateHeaderColumn()
    {
        return Object.Instantiate(prefab, transform);
    }
}
