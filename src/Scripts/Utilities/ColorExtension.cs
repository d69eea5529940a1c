/*
 * Parses a hex colour string into a Unity Color, accepting RGB or RGBA digits with or without a
 * leading '#'.
 */
using System;
using UnityEngine;

namespace BraviLor.Scripts.Utilities
{
    public static class ColorExtension
    {
        public static Color ConvertFromHexCode(this string code)
        {
            if (!code.StartsWith("#"))
            {
                code = "#" + code;
            }
            // The length includes the '#': 7 means RRGGBB with alpha forced to 255, 9 means
            // RRGGBBAA. For example, "FF8000" becomes "#FF8000" and yields (255,128,0,255).
            // Non-hex digits make Convert.ToByte throw.
            switch (code.Length)
            {
                case 7:
                {
                    return new Color32(Convert.ToByte(code.Substring(1, 2), 16),
                        Convert.ToByte(code.Substring(3, 2), 16),
                        Convert.ToByte(code.Substring(5, 2), 16), 255);
                }
                case 9:
                {
                    return new Color32(Convert.ToByte(code.Substring(1, 2), 16),
                        Convert.ToByte(code.Substring(3, 2), 16),
                        Convert.ToByte(code.Substring(5, 2), 16),
                        Convert.ToByte(code.Substring(7, 2), 16));
                }
                default:
                    // Any other length returns new Color(), which is all zeros, so the result is
                    // fully transparent black.
                    return new Color();
            }
        }
    }
}
