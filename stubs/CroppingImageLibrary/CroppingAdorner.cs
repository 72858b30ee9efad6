// Stand-in for the CroppingImageLibrary package, which is not served here: a selection rectangle
// over an element, dragged with the mouse, giving the selected part as a BitmapFrame.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CroppingImageLibrary
{
    /// <summary>
    /// Only the outline of the selection is drawn, so a press elsewhere reaches the element's own
    /// handler, which starts a new selection through MouseLeftButtonDownEventHandler after capturing
    /// the mouse for this adorner.
    /// </summary>
    public class CroppingAdorner : Adorner
    {
        private readonly Pen _pen = new Pen(Brushes.White, 2) { DashStyle = DashStyles.Dash };
        private Point _start;
        private Rect _selection = Rect.Empty;

        public CroppingAdorner(UIElement adornedElement) : base(adornedElement)
        {
            MouseMove += (s, e) =>
            {
                if (!IsMouseCaptured) return;
                _selection = new Rect(_start, e.GetPosition(AdornedElement));
                InvalidateVisual();
            };
            MouseLeftButtonUp += (s, e) => ReleaseMouseCapture();
        }

        public void MouseLeftButtonDownEventHandler(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(AdornedElement);
            _selection = new Rect(_start, _start);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            if (!_selection.IsEmpty) dc.DrawRectangle(null, _pen, _selection);
        }

        /// <summary>
        /// The selected part of the element as drawn, in the element's own coordinates (not shifted by
        /// its place in the window); the whole element when nothing is selected.
        /// </summary>
        public BitmapFrame GetCroppedBitmapFrame()
        {
            var size = AdornedElement.RenderSize;
            var render = new RenderTargetBitmap((int)size.Width, (int)size.Height, 96, 96, PixelFormats.Pbgra32);
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
                dc.DrawRectangle(new VisualBrush(AdornedElement) { ViewboxUnits = BrushMappingMode.Absolute, Viewbox = new Rect(size) }, null, new Rect(size));
            render.Render(visual);
            var area = Rect.Intersect(_selection.IsEmpty || _selection.Width < 1 || _selection.Height < 1 ? new Rect(size) : _selection, new Rect(size));
            return BitmapFrame.Create(new CroppedBitmap(render, new Int32Rect((int)area.X, (int)area.Y, Math.Max(1, (int)area.Width), Math.Max(1, (int)area.Height))));
        }
    }
}
