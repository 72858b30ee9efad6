/*
 * Wires an InkCanvas to pen, highlighter, shape and eraser tools and keeps stroke undo history in
 * a static UndoManager shared with ShapeDrawing. SetInkCanvas must run before anything else, since
 * the other members use the canvas and shape helper it sets. Each press clones the canvas strokes
 * into a snapshot, which becomes the undo state when a stroke is collected or an erase ends. A
 * right press or the stylus eraser end switches to the eraser for a while, and the release
 * restores the earlier tool. While erasing by point, the eraser and its cursor grow with pointer
 * speed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace DrawingLib
{
    public class DrawingManager
    {
        public bool IsDrawingWithPen
        {
            get { return CurrentDrawingTool == DrawingTool.Pen || CurrentDrawingTool == DrawingTool.Shape; }
        }

        private ShapeDrawing _shapeDrawing;
        private ShapeType _shapeSetting;
        private int _shapeSize;
        private InkCanvas _inkCanvas;

        private InkCanvasEditingMode _previousMode;

        /// <summary>
        /// Static, so every DrawingManager and every ShapeDrawing share one undo and redo history.
        /// </summary>
        public static UndoManager _undoManager = new UndoManager();

        /// <summary>
        /// Snapshot of the canvas strokes taken on each press, recorded as the undo state once that
        /// press changes the ink.
        /// </summary>
        private StrokeCollection _currentStrokes;
        public DrawingTool PreviousDrawingTool { get; set; }

        /// <summary>
        /// Lets a release record an undo entry only when the press actually erased something.
        /// </summary>
        private bool _strokesErased;

        private System.Windows.Forms.Screen _currentScreen;

        /// <summary>
        /// Monitor DPI read at the pointer while erasing, used to scale the generated eraser
        /// cursor.
        /// </summary>
        private double _currentDpiX;
        private double _currentDpiY;

        /// <summary>
        /// Must be called before any other member. The eraser starts as an ellipse of
        /// CurrentSettings.EraserStartSize, 5 by 5 unless it was changed before this call.
        /// </summary>
        public void SetInkCanvas(InkCanvas canvas)
        {
            _currentStrokes = new StrokeCollection();
            _inkCanvas = canvas;
            _shapeDrawing = new ShapeDrawing(_inkCanvas);
            _inkCanvas.StrokeErased += InkCanvasStrokeErased;
            _inkCanvas.StrokesReplaced += _inkCanvas_StrokesReplaced;
            _inkCanvas.StrokeErasing += _inkCanvas_StrokeErasing;
            _inkCanvas.StrokeCollected += _inkCanvas_StrokeCollected;
            _inkCanvas.PreviewMouseDown += _inkCanvas_PreviewMouseDown;
            _inkCanvas.PreviewMouseMove += _inkCanvas_PreviewMouseMove;
            _inkCanvas.PreviewStylusDown += _inkCanvas_PreviewStylusDown;
            _inkCanvas.PreviewStylusButtonDown += _inkCanvas_PreviewStylusButtonDown;
            _inkCanvas.PreviewStylusButtonUp += _inkCanvas_PreviewStylusButtonUp;
            _inkCanvas.PreviewMouseRightButtonDown += _inkCanvas_PreviewMouseRightButtonDown;

            _inkCanvas.PreviewMouseLeftButtonDown += _inkCanvas_PreviewMouseLeftButtonDown;

            _inkCanvas.PreviewMouseRightButtonUp += _inkCanvas_PreviewMouseRightButtonUp;
            _inkCanvas.PreviewMouseLeftButtonUp += _inkCanvas_PreviewMouseLeftButtonUp;

            _inkCanvas.EraserShape = new EllipseStylusShape(CurrentSettings.EraserStartSize.Width,
                CurrentSettings.EraserStartSize.Height);
        }

        private void _inkCanvas_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                foreach (var b in e.StylusDevice.StylusButtons)
                {
                }
            }
        }

        /// <summary>
        /// Ends a left-button erase by making the press snapshot the undo entry, only if strokes
        /// were erased; a plain ink stroke was already recorded by StrokeCollected.
        /// </summary>
        private void _inkCanvas_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_strokesErased)
            {
                _undoManager.RecordUndo(_currentStrokes);
                _strokesErased = false;
            }
        }
        
        /// <summary>
        /// The snapshot is taken before any ink changes, so undo can return to it.
        /// </summary>
        private void _inkCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SaveCurrentStrokes();
        }

        /// <summary>
        /// Simulates RIGHT buttons to call _onDeviceUp and undo StrokeCollected event that
        /// was incorrectly called by the code.
        /// There is another thing happening in StrokeCollected that is CommitLasso
        /// If we call _onDeviceUp with the right button, StrokeCollected fires and erases all the elements on the board.
        /// </summary>
        private void _inkCanvas_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Only a release in the configured eraser mode is handled; in any other mode the event
            // goes on unchanged.
            if (_inkCanvas.EditingMode == CurrentSettings.EraserType)
            {
                // cast the sender device to be a leftMouseButton
                var overrideRightButton = new MouseButtonEventArgs((MouseDevice) e.Device, e.Timestamp,
                    MouseButton.Left)
                {
                    RoutedEvent = e.RoutedEvent
                };
                // The method is static, so the canvas is passed as its first argument and the
                // target given to Invoke is not used.
                var onDeviceUpMethod = typeof(InkCanvas).GetMethod("_OnDeviceUp", BindingFlags.NonPublic | BindingFlags.Static);
                var realOnDeviceUpMethod = onDeviceUpMethod.MakeGenericMethod(typeof(System.Windows.Input.MouseButtonEventArgs));
                realOnDeviceUpMethod.Invoke(_inkCanvas, new object[]{_inkCanvas, overrideRightButton});
                // The earlier tool comes back before the undo check; the erase snapshot was taken
                // in the right-button press handler.
                SetToPreviousMode();

                if (_strokesErased)
                {
                    _undoManager.RecordUndo(_currentStrokes);
                    _strokesErased = false;
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Simulates left clicks to override Right buttons and load up the Strokes undo stack and enable Eraser mode.
        /// </summary>
        private void _inkCanvas_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The snapshot is taken even when the canvas is already erasing, so the entry recorded
            // on release is the ink as it was at this press.
            SaveCurrentStrokes();
            if (_inkCanvas.EditingMode != CurrentSettings.EraserType)
            {
                SetEraserOn(CurrentSettings.EraserType);
                var overrideRightButton =
                    new MouseButtonEventArgs((MouseDevice) e.Device, e.Timestamp, MouseButton.Left)
                    {
                        RoutedEvent = e.RoutedEvent,
                        Source = e.Source
                    };
                //_OnDeviceDown HACK!!!
                var onDeviceDownMethod = typeof(InkCanvas).GetMethod("_OnDeviceDown", BindingFlags.NonPublic | BindingFlags.Static);
                // Same reflection pattern as the release handler: the static generic _OnDeviceDown
                // receives the canvas and a left-button copy of the event, which starts an erase
                // at this point.
                var realOnDeviceDownMethod = onDeviceDownMethod.MakeGenericMethod(typeof(MouseButtonEventArgs));
                realOnDeviceDownMethod.Invoke(_inkCanvas, new object[] {_inkCanvas, overrideRightButton});
                e.Handled = true;
            }
        }

        /// <summary>
        /// Restores the tool used before a temporary erase; every tool but the shape tool,
        /// highlighter included, comes back in plain ink mode.
        /// </summary>
        private void SetToPreviousMode()
        {
            _inkCanvas.UseCustomCursor = false;
            _inkCanvas.Cursor = Cursors.None;
            //Try to keep the drawing tool
            if (PreviousDrawingTool == DrawingTool.Shape)
            {
                CurrentDrawingTool = DrawingTool.Shape;
                // Enable also sets EditingMode to None, which ends the eraser mode for the shape
                // tool.
                _shapeDrawing.Enable();
            }
            else
            {
                // DefaultDrawingAttributes are left alone, so ink keeps the colour and size that
                // the pen or highlighter last set.
                CurrentDrawingTool = PreviousDrawingTool;
                _inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
                _inkCanvas.Cursor = Cursors.Pen;
                _inkCanvas.UseCustomCursor = false;
            }
        }

        private void _inkCanvas_PreviewStylusButtonUp(object sender, StylusButtonEventArgs e)
        {
            //Pen button pressed
            if (e.StylusButton.Guid == StylusPointProperties.TipButton.Id)
                return;
            // Releasing the secondary tip or the barrel button while in the eraser mode restores
            // the earlier tool.
            if (_inkCanvas.EditingMode == CurrentSettings.EraserType)
            {
                if (e.StylusButton.Guid == StylusPointProperties.SecondaryTipButton.Id ||
                    e.StylusButton.Guid == StylusPointProperties.BarrelButton.Id)
                {
                    SetToPreviousMode();
                }
            }
        }

        private void _inkCanvas_PreviewStylusButtonDown(object sender, StylusButtonEventArgs e)
        {
        }

        /// <summary>
        /// Saving current strokes to calculate the difference after stroke events fire. Performance is not a concern.
        /// </summary>
        private void SaveCurrentStrokes()
        {
            // Clone copies the strokes, so later canvas edits don't alter the snapshot.
            _currentStrokes = _inkCanvas.Strokes.Clone();
        }


        private void _inkCanvas_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            // Inverted means the stylus eraser end touched down; capturing the stylus keeps its
            // following moves on this canvas while it erases.
            SaveCurrentStrokes();
            if (e.Inverted)
            {
                e.StylusDevice.Capture(_inkCanvas);
                SetEraserOn(CurrentSettings.EraserType);
            }
        }

        private void _inkCanvas_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Only the erase-by-point eraser resizes with speed; erasing whole strokes keeps its
            // shape.
            if (_inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                var mousePos = e.GetPosition(_inkCanvas);
                SetCurrentDpi(_inkCanvas.PointToScreen(mousePos));
                AddPoint(mousePos);
            }
        }

        private void SetCurrentDpi(Point pt)
        {
            _currentScreen = ScreenExtensions.GetScreenAt(pt);
            uint dpix, dpiy;
            // Angular DPI is read rather than effective DPI, and CreateCursor scales it from a 96
            // DPI baseline.
            ScreenExtensions.GetDpi(_currentScreen, DpiType.Angular,out dpix,out dpiy);
            _currentDpiX = dpix;
            _currentDpiY = dpiy;
        }

        private void _inkCanvas_StrokeCollected(object sender, InkCanvasStrokeCollectedEventArgs e)
        {
           // Records the snapshot taken at the press, so undo removes the new stroke that is
           // already on the canvas.
           _undoManager.RecordUndo(_currentStrokes);
        }

        /// <summary>
        /// Cleared again when the release records the erase's undo entry.
        /// </summary>
        private void _inkCanvas_StrokeErasing(object sender, InkCanvasStrokeErasingEventArgs e)
        {
            _strokesErased = true;
        }

        private void _inkCanvas_StrokesReplaced(object sender, InkCanvasStrokesReplacedEventArgs e)
        {
        }

        private void InkCanvasStrokeErased(object sender, RoutedEventArgs e)
        {
        }

        public void HideCursor()
        {
            _inkCanvas.UseCustomCursor = true;
            _inkCanvas.Cursor = null;
        }

        public void ShowCursor()
        {
            _inkCanvas.UseCustomCursor = false;
        }

        public void DisableShapeDrawing()
        {
            _shapeDrawing.Disable();
        }

        /// <summary>
        /// Enable sets the canvas EditingMode to None, so ink is not collected while ShapeDrawing
        /// draws from mouse events.
        /// </summary>
        public void SetShapeDrawing(ShapeType type, int shapeSize, Color shapeColor)
        {
            CurrentDrawingTool = DrawingTool.Shape;
            _inkCanvas.IsManipulationEnabled = false;
            _inkCanvas.UseCustomCursor = false;
            _inkCanvas.Cursor = Cursors.None;
            _shapeSetting = type;
            _shapeSize = shapeSize;
            _shapeDrawing.Shape = _shapeSetting;
            _shapeDrawing.PenColor = shapeColor;
            _shapeDrawing.PenSize = _shapeSize;
            _shapeDrawing.Enable();
        }

        /// <summary>
        /// Leaving shape mode first unsubscribes ShapeDrawing's mouse handlers, so drags no longer
        /// add shapes.
        /// </summary>
        public void SetPenAttributes(Color color, double size)
        {
            if (_shapeDrawing.IsEnabled)
                _shapeDrawing.Disable();

            CurrentDrawingTool = DrawingTool.Pen;
            _inkCanvas.UseCustomCursor = false;
            _inkCanvas.Cursor = Cursors.None;
            _inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            // A new DrawingAttributes replaces the old one, so nothing from a previous highlighter
            // (IsHighlighter, FitToCurve, height) carries over.
            _inkCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = color,
                StylusTip = StylusTip.Rectangle,
                Height = size,
                Width = size,
                IgnorePressure = false,
                FitToCurve = false,
                IsHighlighter = false
            };
        }

        /// <summary>
        /// Width and height are set separately, giving a rectangular tip: 10 by 30 when the
        /// CurrentSettings defaults are passed in.
        /// </summary>
        public void SetHighlighterAttributes(Color color, int size, int highlighterSizeH)
        {
            CurrentDrawingTool = DrawingTool.Highlighter;
            _inkCanvas.UseCustomCursor = false;
            _inkCanvas.IsManipulationEnabled = false;
            _inkCanvas.UseCustomCursor = false;
            _inkCanvas.Cursor = Cursors.None;
            if (_shapeDrawing.IsEnabled)
                _shapeDrawing.Disable();

            // Pauses the stopwatch that SetEraserOn starts; Stop does not reset it, so elapsed
            // time adds up over eraser sessions.
            sw.Stop();

             _inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
            _inkCanvas.DefaultDrawingAttributes = new DrawingAttributes
            {
                Color = color,
                Height = highlighterSizeH,
                Width = size,
                StylusTip = StylusTip.Rectangle,
                IgnorePressure = false,
                FitToCurve = true,
                IsHighlighter = true
            };
        }

        /// <summary>
        /// Stores the tool in use so SetToPreviousMode can return to it, then starts the stopwatch
        /// that timestamps points for speed-based eraser sizing.
        /// </summary>
        public void SetEraserOn(InkCanvasEditingMode eraserType)
        {
            PreviousDrawingTool = CurrentDrawingTool;
            CurrentDrawingTool = DrawingTool.Eraser;
            _previousMode = _inkCanvas.EditingMode;
            _inkCanvas.IsManipulationEnabled = false;
            _inkCanvas.EditingMode = eraserType;
            _inkCanvas.UseCustomCursor = true;
            sw.Start();
        }

        public void EraseAll()
        {
            _undoManager.RecordUndo(_inkCanvas.Strokes);
            _inkCanvas.Strokes.Clear();
        }

        /// <summary>
        /// The current state is pushed on the undo stack before the redone strokes replace it,
        /// keeping the rest of the redo history.
        /// </summary>
        public void Redo()
        {
            // A null record means there is nothing to redo, and the canvas is left as it is.
            var record = _undoManager.Redo();
            if (record == null)
                return;
            _undoManager.RecordUndo(_inkCanvas.Strokes.Clone(), false);
            _inkCanvas.Strokes.Clear();
            foreach (var stroke in record.InkStrokes)
            {
                _inkCanvas.Strokes.Add(stroke);
            }
        }

        public void Undo()
        {
            // Null means the undo history is empty; otherwise the current strokes are cloned onto
            // the redo stack before the restored ones replace them.
            var record = _undoManager.Undo();
            if (record == null)
                return;
            _undoManager.RecordRedo(_inkCanvas.Strokes.Clone());
            _inkCanvas.Strokes.Clear();
            foreach (var stroke in record.InkStrokes)
            {
                // Clones keep the record's strokes apart from the canvas, so later edits don't
                // change the stored state.
                _inkCanvas.Strokes.Add(stroke.Clone());
            }
        }
        
        /// <summary>
        /// Recent eraser positions with stopwatch times; at most 39 are kept, since the oldest is
        /// dropped when the count reaches 40.
        /// </summary>
        private Queue<TimePoint> timePoints = new Queue<TimePoint>();
        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Speed is the straight distance between the oldest and newest queued points over their
        /// time gap, in units per millisecond. For example, 120 units in 60 ms gives 2; times 10 is
        /// 20, plus 40 is a 60-unit eraser.
        /// </summary>
        private void AddPoint(Point pos)
        {
            timePoints.Enqueue(new TimePoint(pos, sw.ElapsedMilliseconds));
            if (timePoints.Count == 40)
                timePoints.Dequeue();
            var pts = timePoints.ToArray();
            var point2 = pts[pts.Length - 1];
            var point1 = pts[0];
            var dX = (long)(point2.point.X - point1.point.X);
            var dY = (long)(point2.point.Y - point1.point.Y);
            var dXY = dX * dX + dY * dY;
            var dTime = point2.time - point1.time;
            // With a single point, or two points in the same millisecond, dTime is 0: 0/0 gives
            // NaN and a positive distance over 0 gives infinity, and both are skipped below.
            var dXYt = (Math.Sqrt(dXY)) / dTime;

            if (double.IsNaN(dXYt))
                return;
            if (double.IsInfinity(dXYt))
                return;

            var absDXYt = Math.Abs((dXYt * 10));

            if (_inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
            {
                // 40 is the smallest size, reached when the pointer stands still; the value is
                // both the cursor and the eraser diameter.
                absDXYt = absDXYt + 40;
                // WPF applies a new EraserShape to the canvas only when the editing mode next
                // changes, hence the switch to GestureOnly and back.
                _inkCanvas.EditingMode = InkCanvasEditingMode.GestureOnly;
                _inkCanvas.Cursor = CreateCursor(absDXYt, absDXYt);
                _inkCanvas.EraserShape = new EllipseStylusShape(absDXYt, absDXYt);
                _inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
            }
        }

        /// <summary>
        /// Shared outline and half-transparent white fill for every generated eraser cursor.
        /// </summary>
        private Pen blackPen = new Pen(Brushes.Black, 1);
        private SolidColorBrush brsh = new SolidColorBrush(Colors.White){Opacity = .5};

        /// <summary>
        /// Draws the eraser circle at the monitor's DPI, encodes it as PNG and wraps it in a
        /// single-image .cur header for the Cursor(Stream) constructor. For example, width 60 at
        /// 144 DPI gives 90 pixels, a 95-pixel bitmap and a hotspot at 45.
        /// </summary>
        private System.Windows.Input.Cursor CreateCursor(double width, double height)
        {
            var w = (width * _currentDpiX) / 96.0;
            var h = (height * _currentDpiY) / 96.0;
            DrawingVisual drawingVisual = new DrawingVisual();
            using (DrawingContext context = drawingVisual.RenderOpen())
            {
                Point center = new Point(w / 2, h / 2);
                context.DrawEllipse(brsh, blackPen, center, center.X, center.Y);
                context.Close();
            }
            // The bitmap is 5 pixels larger than the ellipse each way and rendered at 96 DPI, so
            // one unit maps to one pixel.
            RenderTargetBitmap rtb = new RenderTargetBitmap((int)w+5, (int)h+5, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(drawingVisual);
            using (var ms = new MemoryStream())
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder
                {
                    Frames = { BitmapFrame.Create(rtb) }
                };
                encoder.Save(ms);
                var data = ms.ToArray();
                int fileSize = data.GetLength(0);
                using (var cur = new MemoryStream())
                {
                    // ICONDIR fields
                    cur.Write(BitConverter.GetBytes((short)0), 0, 2); // Reserved; must be 0    
                    cur.Write(BitConverter.GetBytes((short)2), 0, 2); // Image type; 1 for icons (.ICO) and 2 for cursors (.CUR)    
                    cur.Write(BitConverter.GetBytes((short)1), 0, 2); // Number of images in the file

                    // ICONDIRENTRY fields:    
                    cur.WriteByte(32); // width = 32    
                    cur.WriteByte(32); // height = 32    
                    cur.WriteByte(0);  // color = 0;    
                    cur.WriteByte(0);  // Reserved; must be 0    
                    // The hotspot uses the scaled size, so it sits on the drawn centre.
                    cur.Write(BitConverter.GetBytes((short)(w/2)), 0, 2); // Hotspot coords    
                    cur.Write(BitConverter.GetBytes((short)(h/2)), 0, 2); // Hotspot coords    
                    cur.Write(BitConverter.GetBytes(fileSize), 0, 4);    
                    // Offset 22 is where the PNG data starts: 6 bytes of ICONDIR plus one 16-byte
                    // ICONDIRENTRY.
                    cur.Write(BitConverter.GetBytes(22), 0, 4);    

                    cur.Write(data, 0, fileSize);

                     cur.Seek(0, SeekOrigin.Begin);
                    return new Cursor(cur);
                }
            }
        }

        public Rect GetInkBounds()
        {
            return _inkCanvas.Strokes.GetBounds();
        }

        /// <summary>
        /// Leaves every tool: touch manipulation is enabled again and the canvas stops collecting
        /// or erasing ink.
        /// </summary>
        public void CancelInput()
        {
            _inkCanvas.IsManipulationEnabled = true;
            _inkCanvas.EditingMode = InkCanvasEditingMode.None;
            CurrentDrawingTool = DrawingTool.None;
            
        }

        public DrawingTool CurrentDrawingTool { get; set; } = DrawingTool.None;
    }
    /// <summary>
    /// A pointer position paired with the stopwatch milliseconds at which it was sampled.
    /// </summary>
    public class TimePoint
    {
        public Point point;
        public long time;

        public TimePoint(Point pt, long ms)
        {
            point = pt;
            time = ms;
        }
    }
}
