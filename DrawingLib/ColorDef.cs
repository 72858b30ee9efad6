/*
 * Maps lower-case drawing colour names to WPF colours, built once in the static constructor;
 * unknown names fall back to blue, as does a hex string that converts to nothing.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace DrawingLib
{
    public static class ColorDef
    {
        private static readonly Dictionary<string, Color> DrawingColors;

        static ColorDef()
        {
            DrawingColors = new Dictionary<string, Color>
            {
                {"black", Colors.Black},
                {"white", Colors.White},
                {"red", Colors.Red},
                {"orange", FromHex("#FF9933")},
                {"green", FromHex("#FF50B000")},
                {"hlgreen", FromHex("#FF00FF00")},
                {"pink", FromHex("#FF66FF")},
                {"hlpink", FromHex("#FF66FF")},
                {"blue", FromHex("#004DE6")},
                {"hlblue", FromHex("#00FFFF")},
                {"yellow", FromHex("#FFFF00")},
                {"hlyellow", FromHex("#FFFF00")}
            };
        }

        public static Color Get(string name)
        {
            // Lookup is case-sensitive, so "Red" misses and returns the blue fallback; a null name
            // makes ContainsKey throw.
            if (DrawingColors.ContainsKey(name))
                return DrawingColors[name];
            return Colors.Blue;
        }

        private static Color FromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
                return Colors.Blue;
            // ColorConverter accepts both #RRGGBB and #AARRGGBB strings, and a six-digit string
            // gets full opacity.
            var converter = ColorConverter.ConvertFromString(hex);
            return converter != null ? (Color) converter : Colors.Blue;
        }
    }
}
