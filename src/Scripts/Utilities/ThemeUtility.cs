/*
 * Adds or replaces a named style in TextMeshPro's global style sheet at runtime. TMP_StyleSheet's
 * private style list and TMP_Style's non-public constructor are reached by reflection. A new style
 * replaces any existing entry with the same hashCode, and then the sheet is refreshed.
 */
using System;
using UnityEngine;
using TMPro;
using System.Reflection;

namespace BraviLor.Scripts.Utilities
{
	public static class ThemeUtility
	{
		public const string ContainerHeaderTextStyle = "ContainerHeaderText";
		public const string ContainerBodyTextStyle = "ContainerBodyText";

		public static void UpdateTextColour(string styleName, Color color)
		{
			// ToHtmlStringRGBA gives eight hex digits, so the tag carries alpha as well as colour.
			var htmlValue = "#" + ColorUtility.ToHtmlStringRGBA(color);
			UpdateTextStyle(styleName, "<color=" + htmlValue + ">", "</color>");
		}

		public static void UpdateTextStyle(string styleName, string openingTag, string closingTag)
		{
			FieldInfo styleListFieldInfo = typeof(TMP_StyleSheet).GetField(
				"m_StyleList", BindingFlags.Instance | BindingFlags.NonPublic);
			
			// Reflection lookups return null when these non-public members are not found, and that
			// is reported as a NullReferenceException.
			if (styleListFieldInfo == null) {
				throw new NullReferenceException();
			}

			var constructorTypes = new[] {typeof(string), typeof(string), typeof(string)};
			ConstructorInfo styleConstructorInfo = typeof(TMP_Style).GetConstructor(
				BindingFlags.Instance | BindingFlags.NonPublic, null, constructorTypes,
				null);
			
			if (styleConstructorInfo == null) {
				throw new NullReferenceException();
			}

			var constructorParams = new object[] {styleName, openingTag, closingTag};
			var newStyle = (TMP_Style) styleConstructorInfo.Invoke(constructorParams);
			newStyle.RefreshStyle();

			var styles = (System.Collections.Generic.List<TMP_Style>)
				styleListFieldInfo.GetValue(TMP_Settings.GetStyleSheet());

			for (int i = 0; i < styles.Count; i++)
			{
				// Only the first existing entry whose hashCode equals the new style's is removed
				// before the new one is appended.
				if (styles[i].hashCode == newStyle.hashCode)
				{
					styles.RemoveAt(i);
					break;
				}
			}

			styles.Add(newStyle);
			TMP_Settings.GetStyleSheet().RefreshStyles();
		}
	}
}
