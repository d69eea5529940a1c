/*
 * Switches the font of every TMP text under a container using a dropdown of font assets.
 * OnValidate fills the dropdown with the asset names, so option i maps to fontAssets[i]. OnEnable
 * applies the first font, which needs at least one asset whenever the container has text children.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace BraviLor.Scripts.Utilities
{
    public class FontTester : MonoBehaviour
    {
        [SerializeField] private List<TMP_FontAsset> fontAssets;
        [SerializeField] private RectTransform container;
        [SerializeField] private TMP_Dropdown dropdown;
        private List<TMP_Text> _texts = new();
    
        private void OnEnable	()
        {
            // Texts are gathered once per enable, so children added later keep their font until
            // the component is enabled again.
            _texts = container.GetComponentsInChildren<TMP_Text>().ToList();
            dropdown.onValueChanged.AddListener(OnDropdownSelected);
            OnDropdownSelected(0);
        }

        private void OnDisable()
        {
            // Removing the listener stops repeated enable and disable cycles from stacking
            // duplicate callbacks.
            dropdown.onValueChanged.RemoveListener(OnDropdownSelected);
        }

        private void OnDropdownSelected(int selected)
        {
            foreach (var tmp in _texts)
            {
                tmp.font = fontAssets[selected];
            }
        }

        private void OnValidate()
        {
            var options = new List<TMP_Dropdown.OptionData>();
            foreach (var fontAsset in fontAssets)
            {
                options.Add(new TMP_Dropdown.OptionData
                {
                    text = fontAsset.name
                });
            }

            dropdown.options = options;
        }
    }
}
