/*
 * Classifies strings by file extension or URL scheme, and formats byte counts and digits for
 * display.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using System.IO;

namespace BraviLor.Scripts.Utilities
{
    public static class StringExtensions
    {
        /// <summary>
        /// Path.GetExtension includes the dot and ToLower makes the check case-insensitive, so
        /// "PHOTO.JPG" counts; a string with no extension gives "" and matches nothing.
        /// </summary>
        public static bool IsImage(this string url) =>
            new[] {".jpg", ".png", ".jpeg", ".bmp", ".jfif"}.Contains(Path.GetExtension(url).ToLower());

        public static bool IsMovie(this string url) =>
            new[] {".mov", ".avi", ".mp4", ".m4v", ".wmv"}.Contains(Path.GetExtension(url).ToLower());

        public static bool IsPdf(this string url) => new[]{".pdf"}.Contains(Path.GetExtension(url).ToLower());

        public static bool IsWebSite (this string url)
        {
            var urlExtension = Path.GetExtension(url).ToLower();
            
            var websiteExtensions = new[]{".html", ".htm", ".php", ".aspx", ".asp"};
            
            // Only absolute URIs with an http or https scheme qualify; relative paths and other
            // schemes return false.
            bool isWebSchema = System.Uri.TryCreate(url, System.UriKind.Absolute, out var uri)  // regular URL?
                && (uri.Scheme == "http"  ||  uri.Scheme == "https"); // uses "http" or "https"?
            if (isWebSchema)
                return !Path.HasExtension(url) || websiteExtensions.Contains(urlExtension);                  // hasn't a file extension OR has a web page extension -> could be a web page.
            
            return false;
        }

        /// <summary>
        /// Binary thresholds (1024, 1048576 = 1024², 1073741824 = 1024³) choose the unit, with 0
        /// decimals for B and KB, 1 for MB and 2 for GB. For example, 2621440 gives "2.5MB" and 500
        /// gives "500B".
        /// </summary>
        public static string BytesToString(this long bytes)
        {
            float valueBytes = bytes;
            var unit = "B";
            // mb
            var decimalPoints = 0;
            if (bytes >= 1048576)
            {
                // gb
                if (bytes >= 1073741824)
                {
                    valueBytes /= 1073741824;
                    unit = "GB";
                    decimalPoints = 2;
                }
                else
                {
                    valueBytes /= 1048576;
                    decimalPoints = 1;
                    unit = "MB";
                }
            }
            else if (bytes >= 1024)
            {
                valueBytes /= 1024;
                unit = "KB";
            }
            // The N format uses the current culture's group and decimal separators.
            return valueBytes.ToString($"N{decimalPoints}") + unit;
        }
        
        public static string MonospaceNumbers(this string str, float monospaceSize = 20f) {
            string openTag = $"<mspace={monospaceSize}>";
            // Wraps each run of digits in TextMeshPro mspace tags, so "Plot 12" becomes "Plot
            // <mspace=20>12</mspace>".
            return new Regex(@"\d+").Replace(str, match => openTag + match.Value + "</mspace>");
        }
    }
}
