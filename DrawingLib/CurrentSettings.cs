/*
 * Holds process-wide drawing defaults as mutable static fields that any caller may read or
 * overwrite, with their first values set once by the static constructor. Two index lookups turn a
 * palette position into a pen or highlighter colour. SetTransparent puts the background opacity
 * back to its starting value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DrawingLib
{
    public static class CurrentSettings
    {
        public static Color PenColor;
        public static Color HighlighterColor;
        public static Color ShapeColor;
        public static Size EraserStartSize { get; set; }
        public static double PenSize;
        public static int HighlighterSizeWidth;
        public static int HighlighterSizeHeight;
        public static int ShapeSize;
        /// <summary>
        /// The float literal widens to a double close to, but not exactly, 0.01; SetTransparent
        /// writes the same value.
        /// </summary>
        public static double BackgroundOpacity = 0.01f;
        public static ShapeType Shape = ShapeType.Rectangle;
        public static InkCanvasEditingMode EraserType = InkCanvasEditingMode.EraseByPoint;
        
        private static readonly Color AnnotateBlue = Color.FromRgb(0, 176, 240);

        static CurrentSettings()
        {
            PenColor = Colors.Red;
            PenSize = 2;
            HighlighterSizeWidth = 10;
            HighlighterSizeHeight = 30;
            HighlighterColor = Colors.Yellow;
            ShapeColor = Colors.Red;
            EraserStartSize = new Size(5,5);
            ShapeSize = 3;
        }

        /// <summary>
        /// Palette positions start at 1; 0, negatives and anything above 6 give red, the same as
        /// position 1.
        /// </summary>
        public static Color GetPenColorFromIndex(int idx)
        {
            switch (idx)
            {
                case 1:
                    return Colors.Red;
                case 2:
                    return AnnotateBlue;
                case 3:
                    return Colors.Violet;
                case 4:
                    return Colors.Green;
                case 5:
                    return Colors.Black;
                case 6:
                    return Colors.White;
                default:
                    return Colors.Red;
            }
        }

        /// <summary>
        /// Only positions 1 to 4 exist here; any other index, including 0, gives yellow.
        /// </summary>
        public static Color GetHlColorFromIndex(int idx)
        {
            switch (idx)
            {
                case 1:
                    return Colors.Yellow;
                case 2:
                    return AnnotateBlue;
                case 3:
                    return Colors.Violet;
                case 4:
                    return Colors.Green;
                default:
                    return Colors.Yellow;
            }
        }

        public static void SetTransparent()
        {
            BackgroundOpacity = 0.01f;
        }
    }
}
