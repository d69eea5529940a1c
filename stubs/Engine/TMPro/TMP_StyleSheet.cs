// Stand-in for TextMesh Pro's style sheets as ThemeUtility reaches them by reflection: TMP_StyleSheet
// with its private m_StyleList, TMP_Style with its non-public (name, opening, closing) constructor,
// hashCode and RefreshStyle, and TMP_Settings.GetStyleSheet() (the default sheet). RefreshStyles
// rebuilds the lookup by hash that GetStyle reads, so that a test can read a style back by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
    [Serializable]
    public class TMP_Style
    {
        private readonly string _name;
        private readonly string _openingDefinition;
        private readonly string _closingDefinition;
        private int _hashCode;

        internal TMP_Style(string styleName, string styleOpeningDefinition, string styleClosingDefinition)
        {
            _name = styleName;
            _openingDefinition = styleOpeningDefinition;
            _closingDefinition = styleClosingDefinition;
            RefreshStyle();
        }

        public int hashCode => _hashCode;
        public string styleOpeningDefinition => _openingDefinition;
        public string styleClosingDefinition => _closingDefinition;

        public void RefreshStyle() => _hashCode = HashName(_name);

        // Case-insensitive, as style names are in rich-text tags.
        internal static int HashName(string name)
        {
            int hash = 0;
            foreach (char c in name ?? "")
                hash = ((hash << 5) + hash) ^ char.ToUpperInvariant(c);
            return hash;
        }
    }

    public class TMP_StyleSheet : ScriptableObject
    {
        private List<TMP_Style> m_StyleList = new(1);
        [NonSerialized] private Dictionary<int, TMP_Style> _lookup;

        public TMP_Style GetStyle(string name)
        {
            if (_lookup == null)
                RefreshStyles();
            return _lookup.TryGetValue(TMP_Style.HashName(name), out TMP_Style style) ? style : null;
        }

        public void RefreshStyles()
        {
            _lookup = new Dictionary<int, TMP_Style>();
            foreach (TMP_Style style in m_StyleList)
                _lookup.TryAdd(style.hashCode, style);
        }
    }

    public static class TMP_Settings
    {
        private static TMP_StyleSheet _defaultStyleSheet;

        public static TMP_StyleSheet GetStyleSheet()
        {
            if (_defaultStyleSheet == null)
            {
                _defaultStyleSheet = ScriptableObject.CreateInstance<TMP_StyleSheet>();
                _defaultStyleSheet.name = "Default Style Sheet";
            }
            return _defaultStyleSheet;
        }
    }
}
