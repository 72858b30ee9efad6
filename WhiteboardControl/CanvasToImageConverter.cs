/*
 * Turns the ink on an InkCanvas into a PNG-backed BitmapImage. The whole canvas is rendered at its
 * current size. Unless it holds no strokes, the image is then cropped to the strokes' bounds plus
 * a margin, and that margin also pads small drawings toward a minimum size. The stroke bounds are
 * taken once in the constructor, so strokes added later can fall outside the crop.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace WhiteboardControl
{
    internal class CanvasToImageConverter
    {
        private readonly InkCanvas _canvas;

        private readonly Rect _boundingRect;

        public CanvasToImageConverter(InkCanvas whiteboard)
        {
            _canvas = whiteboard;
            _boundingRect = whiteboard.Strokes.GetBounds();
        }

        /// <summary>
        /// Example: strokes 300 wide and 1000 high give mx = max(275, 50) = 275 and my = max(-75,
        /// 50) = 50, so the crop grows to 850 by 1100 before clamping to the canvas.
        /// </summary>
        private Int32Rect RectWithMargin(int margin = 50, int minsize = 850)
        {
            var rect = new Int32Rect((int)_boundingRect.Left, (int)_boundingRect.Top, (int)_boundingRect.Width, (int)_boundingRect.Height);

            var minx = rect.Width < (minsize);
            // A width under the minimum alone also puts the height under the minimum-size rule, so
            // both axes pad together.
            var miny = rect.Height < (minsize) || minx;

            int mx = miny ? System.Math.Max((minsize - rect.Width)/2, margin) : margin;
            int my = miny ? System.Math.Max((minsize - rect.Height)/2, margin) : margin;

            rect.X -= mx;
            if (rect.X < 0) rect.X = 0;

            rect.Y -= my;
            if (rect.Y < 0) rect.Y = 0;

            rect.Width += mx*2;

            // Keeps the crop inside the rendered bitmap, which CroppedBitmap needs.
            if (rect.X + rect.Width > (int)_canvas.RenderSize.Width) rect.Width = (int)_canvas.RenderSize.Width - rect.X;

            rect.Height += my*2;
            if (rect.Y + rect.Height > (int)_canvas.RenderSize.Height) rect.Height = (int)_canvas.RenderSize.Height - rect.Y;

            return rect;
        }

        public BitmapImage Convert()
        {
            var b = RenderCanvas();
            if (_boundingRect.IsEmpty)
            {
                // nothing drawn - return full screen image
                return SourceToImage(b);
            }

            Int32Rect rect = RectWithMargin();
            CroppedBitmap cb = new CroppedBitmap(b, rect);
            return SourceToImage(cb);
        }

        private BitmapImage SourceToImage(BitmapSource src)
        {
            var encoder = new PngBitmapEncoder();
            var stream = new MemoryStream();
            var b = new BitmapImage();

            encoder.Frames.Add(BitmapFrame.Create(src));
            encoder.Save(stream);
            // Rewinds after Save, so BitmapImage decodes from the start of the PNG rather than
            // from its end.
            stream.Position = 0;
            b.BeginInit();
            b.StreamSource = stream;
            b.EndInit();
            return b;
        }

        private RenderTargetBitmap RenderCanvas()
        {
            // At 96 dpi one pixel equals one device-independent unit, so stroke bounds serve
            // directly as pixel crop coordinates.
            var result = new RenderTargetBitmap((int)_canvas.RenderSize.Width, (int)_canvas.RenderSize.Height, 96d, 96d, PixelFormats.Pbgra32);

            // Lays the canvas out at the origin with its current size just before rendering, so
            // the bitmap captures it from its own top-left corner.
            _canvas.Measure(_canvas.RenderSize);
            _canvas.Arrange(new Rect(_canvas.RenderSize));
            result.Render(_canvas);

            return result;
        }
    }

}
