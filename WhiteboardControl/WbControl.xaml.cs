/*
 * A WPF whiteboard control that hosts an ink canvas (Whiteboard) inside a container
 * (CanvasContainer) and turns string-keyed toolbar events into tool, colour, size, undo, zoom,
 * background and save actions. The DrawingManager is bound to the ink canvas in the constructor,
 * and UpdatePenSettings pushes the CurrentSettings values for the active tool into it. When the
 * manager's tool is None, mouse drags pan the board and the wheel zooms it, and touch manipulation
 * can also scale and move it, all by editing the board's MatrixTransform render transform. Before
 * each such change the previous matrix is kept in lastMatrixTransform and put back if the board
 * would no longer cover the container or would shrink below minScale. Saving copies the strokes
 * onto HiddenCanvas, renders that to a bitmap and raises OnImageSaved with it.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DrawingLib;
using Brushes = System.Windows.Media.Brushes;
using Cursors = System.Windows.Input.Cursors;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using System.Windows.Markup;
using WhiteboardControl.Properties;
using Image = System.Windows.Controls.Image;

namespace WhiteboardControl
{
    /// <summary>
    ///     Interaction logic for WbControl.xaml
    /// </summary>
    public partial class WbControl : UserControl
    {
        /// <summary>
        /// Signature of OnImageSaved handlers; they receive the bitmap rendered from HiddenCanvas.
        /// </summary>
        public delegate void ImageSavedDelegate(BitmapSource image);

        /// <summary>
        /// Raised by DoSaveImage only when the board holds at least one stroke.
        /// </summary>
        public event ImageSavedDelegate OnImageSaved;

        /// <summary>
        /// InitializeComponent must run first so that Whiteboard exists before it is handed to the
        /// drawing manager; UpdatePenSettings then applies CurrentSettings to whatever tool the
        /// manager starts with.
        /// </summary>
        public WbControl()
        {
            InitializeComponent();

            _drawingManager.SetInkCanvas(Whiteboard);
            UpdatePenSettings();
        }

        /// <summary>
        /// Holds the background key, such as "bg1", last passed on by the toolbar or SetBackground.
        /// </summary>
        public string WhiteboardBackground { get; set; }

        /// <summary>
        /// A copy of the board matrix taken just before the latest pan or zoom step; KeepInBounds
        /// and the mouse-move handler reinstall it to undo a step that breaks the bounds rules.
        /// </summary>
        private MatrixTransform lastMatrixTransform;
        /// <summary>
        /// The tool the colour setters restore when the manager's tool is None, so picking a colour
        /// after panning brings back the last drawing tool.
        /// </summary>
        private DrawingTool _lastSelectedDrawingTool = DrawingTool.Pen;
        private readonly DrawingManager _drawingManager = new DrawingManager();
        
        /// <summary>
        /// Last mouse position in CanvasContainer coordinates; each mouse move while panning is
        /// measured from it.
        /// </summary>
        private Point _lastPoint;
        private bool _isPanning = false;
        /// <summary>
        /// Last applied (or skipped) pan step, compared against the next step to spot an exact
        /// reversal.
        /// </summary>
        private double _lastDx = 0;
        private double _lastDy = 0;
        /// <summary>
        /// Offsets that centre the board in the container; they are negative when the board is
        /// larger than the container.
        /// </summary>
        private Point _canvasLimit = new Point();

        private void CenterCanvas()
        {
            // Recompute first so the offsets reflect the container's current ActualWidth and
            // ActualHeight.
            CalculateCanvasLimit();
            Canvas.SetLeft(Whiteboard, _canvasLimit.X);
            Canvas.SetTop(Whiteboard, _canvasLimit.Y);
        }

        /// <summary>
        /// Uses the board's explicit Width and Height against the container's ActualWidth and
        /// ActualHeight: a 2000x1500 board in an 800x600 container gives offsets (-600, -450).
        /// </summary>
        private void CalculateCanvasLimit()
        {
            double innerWidth = Whiteboard.Width;
            double innerHeight = Whiteboard.Height;
            double containerWidth = CanvasContainer.ActualWidth;
            double containerHeight = CanvasContainer.ActualHeight;

            double xOffset = (containerWidth - innerWidth) / 2;
            double yOffset = (containerHeight - innerHeight) / 2;
            _canvasLimit.X = xOffset;
            _canvasLimit.Y = yOffset;
        }

        /// <summary>
        /// Only Pen, Shape and Highlighter are configured here; any other tool, such as the eraser,
        /// keeps the settings the manager already has.
        /// </summary>
        private void UpdatePenSettings()
        {
            if (_drawingManager.CurrentDrawingTool == DrawingTool.Pen) {
                _drawingManager.SetPenAttributes(CurrentSettings.PenColor, CurrentSettings.PenSize);
            } else if (_drawingManager.CurrentDrawingTool == DrawingTool.Shape) {
                _drawingManager.SetShapeDrawing(
                    CurrentSettings.Shape,
                    CurrentSettings.ShapeSize,
                    CurrentSettings.ShapeColor);
            } else if (_drawingManager.CurrentDrawingTool == DrawingTool.Highlighter) {
                _drawingManager.SetHighlighterAttributes(
                    CurrentSettings.HighlighterColor,
                    CurrentSettings.HighlighterSizeWidth,
                    CurrentSettings.HighlighterSizeHeight);
            }

            // With a drawing tool active, touch input must draw rather than pan or zoom the board,
            // so manipulation is switched off.
            if (_drawingManager.CurrentDrawingTool != DrawingTool.None) {
                Whiteboard.IsManipulationEnabled = false;
            }
        }

        /// <summary>
        /// ColorDef.Get turns the toolbar's colour name into a colour; if the manager's tool is
        /// None, the last drawing tool is restored so the new colour is applied to it at once.
        /// </summary>
        private void SetShapeColor(string c)
        {
            CurrentSettings.ShapeColor = ColorDef.Get(c);
            if (_drawingManager.CurrentDrawingTool == DrawingTool.None) {
                _drawingManager.CurrentDrawingTool = _lastSelectedDrawingTool;
            }
            UpdatePenSettings();

        }

        /// <summary>
        /// Same pattern as SetShapeColor, but for the pen colour.
        /// </summary>
        private void SetPenColor(string c)
        {
            CurrentSettings.PenColor = ColorDef.Get(c);
            if (_drawingManager.CurrentDrawingTool == DrawingTool.None) {
                _drawingManager.CurrentDrawingTool = _lastSelectedDrawingTool;
            }
            UpdatePenSettings();

        }

        /// <summary>
        /// Same pattern as SetShapeColor, but for the highlighter colour.
        /// </summary>
        private void SetHlColor(string c)
        {
            CurrentSettings.HighlighterColor = ColorDef.Get(c);
            if (_drawingManager.CurrentDrawingTool == DrawingTool.None) {
                _drawingManager.CurrentDrawingTool = _lastSelectedDrawingTool;
            }
            UpdatePenSettings();
        }

        /// <summary>
        /// Makes the control fill its parent and asks WPF to measure it again.
        /// </summary>
        private void FixDisplay()
        {
            VerticalAlignment = VerticalAlignment.Stretch;
            HorizontalAlignment = HorizontalAlignment.Stretch;

            InvalidateMeasure();
        }

        /// <summary>
        /// Records the highlighter as the tool to restore and hands its colour and size straight to
        /// the manager, without assigning CurrentDrawingTool here.
        /// </summary>
        private void SelectHighlighter()
        {
            _lastSelectedDrawingTool = DrawingTool.Highlighter;
            _drawingManager.SetHighlighterAttributes(CurrentSettings.HighlighterColor,
                CurrentSettings.HighlighterSizeWidth,
                CurrentSettings.HighlighterSizeHeight);
        }

        /// <summary>
        /// The eraser is not recorded in _lastSelectedDrawingTool, so a later colour pick restores
        /// the previous drawing tool, not the eraser.
        /// </summary>
        private void SelectEraser()
        {
            _drawingManager.SetEraserOn(CurrentSettings.EraserType);
        }

        private void DoUndo()
        {
            _drawingManager.Undo();
        }

        private void DoRedo()
        {
            _drawingManager.Redo();
        }

        /// <summary>
        /// Stores the size and reapplies the settings; it only reaches the manager while the pen is
        /// the active tool.
        /// </summary>
        private void SetPenSize(int penSize)
        {
            CurrentSettings.PenSize = penSize;
            UpdatePenSettings();
        }

        /// <summary>
        /// Stops shape drawing and cancels any input the manager has in progress.
        /// </summary>
        private void SelectTouchMode()
        {
            _drawingManager.DisableShapeDrawing();
            _drawingManager.CancelInput();

        }

        /// <summary>
        /// The event source's RenderTransform is assumed to be a MatrixTransform; the cast throws
        /// otherwise.
        /// </summary>
        private void Whiteboard_OnManipulationDelta(object sender, ManipulationDeltaEventArgs e)
        {
            // Get the border that was manipulated
            var border = e.Source as FrameworkElement;
            if (border != null)
            {
                // Get the drag vector
                ManipulationDelta delta = e.DeltaManipulation;

                // Get the render transform matrix and apply the changes
                System.Windows.Media.Matrix matrix = ((MatrixTransform)border.RenderTransform).Matrix;
                // Snapshot of the matrix before this delta, so KeepInBounds can undo the step.
                lastMatrixTransform = new MatrixTransform(matrix);
                
                // The manipulation origin is mapped into board coordinates and then through the
                // current matrix, giving the point in transformed space that the scale is centred
                // on.
                Point canvasOrigin =
                    ((FrameworkElement)e.ManipulationContainer)
                    .TranslatePoint(e.ManipulationOrigin, Whiteboard);           
                Point point = matrix.Transform(canvasOrigin);

                // Apply the changes to the render transform
                matrix.ScaleAt(delta.Scale.X, delta.Scale.Y, point.X, point.Y);
                // Translation is applied after scaling, so the pan in this delta is not scaled
                // itself.
                matrix.Translate(e.DeltaManipulation.Translation.X, e.DeltaManipulation.Translation.Y);

                ((MatrixTransform)border.RenderTransform).Matrix = matrix;

                // The new matrix is assigned first and then checked; if it breaks the rules, the
                // snapshot is put back.
                KeepInBounds(matrix);

                // Mark the event as handled
                e.Handled = true;
            }
        }

        /// <summary>
        /// Lowest vertical scale the board may reach; CalcMinScale replaces this starting value.
        /// </summary>
        private double minScale = .5;

        /// <summary>
        /// Two rules: the transformed board must cover the container, and M22 (the vertical scale
        /// when there is no rotation) must not drop below minScale. A breach reinstalls
        /// lastMatrixTransform, so the caller must have saved it first.
        /// </summary>
        private void KeepInBounds(System.Windows.Media.Matrix matrix)
        {
            if (!IsWithinBounds(Whiteboard, CanvasContainer))
            {
                Whiteboard.RenderTransform = lastMatrixTransform;
                return;

            }

            if (matrix.M22 < minScale)
            {
                Whiteboard.RenderTransform = lastMatrixTransform;
            }
        }

        /// <summary>
        /// An empty board raises no OnImageSaved. The strokes are cloned onto HiddenCanvas, which has
        /// no render transform, so the image covers the whole board regardless of pan or zoom.
        /// </summary>
        private void DoSaveImage()
        {
            // Cloning gives HiddenCanvas its own collection, so the board's strokes are never
            // shared with it.
            var strokes = Whiteboard.Strokes.Clone();
            if (strokes.Count == 0)
            {
                return;
            }
            // HiddenCanvas takes the board's current background so the saved image matches it.
            HiddenCanvas.Background = Whiteboard.Background;
            // HiddenCanvas is shown only while it is converted, then hidden again.
            HiddenCanvas.Visibility = Visibility.Visible;
            // Asks for a redraw of the container now that HiddenCanvas is visible.
            CanvasContainer.InvalidateVisual();
            HiddenCanvas.Strokes = strokes;

            // The converter renders HiddenCanvas as it stands; hiding it again comes only after
            // Convert returns.
            var converter = new CanvasToImageConverter(HiddenCanvas);
            var image = converter.Convert();
            HiddenCanvas.Visibility = Visibility.Hidden;
            // With no subscribers, the rendered image is dropped.
            OnImageSaved?.Invoke(image);
        }

        private void DoClearAll()
        {
            _drawingManager.EraseAll();
        }

        private void SelectPen()
        {
            _drawingManager.CurrentDrawingTool = DrawingTool.Pen;
            _lastSelectedDrawingTool = DrawingTool.Pen;
            UpdatePenSettings();

        }

        /// <summary>
        /// Both canvases get the same brush so a saved image matches the board; any key other than
        /// "bg1" to "bg4" leaves both backgrounds unchanged.
        /// </summary>
        private void DoBackgroundChange(string bg)
        {
            switch (bg)
            {
                case "bg1":
                    Whiteboard.Background = this.FindResource( "ImageBrushBg1") as ImageBrush;
                    HiddenCanvas.Background = this.FindResource( "ImageBrushBg1") as ImageBrush;
                    return;
                case "bg2":
                    Whiteboard.Background = this.FindResource( "ImageBrushBg2") as ImageBrush;
                    HiddenCanvas.Background = this.FindResource( "ImageBrushBg2") as ImageBrush;
                    return;
                case "bg3":
                    Whiteboard.Background = this.FindResource( "ImageBrushBg3") as ImageBrush;
                    HiddenCanvas.Background = this.FindResource( "ImageBrushBg3") as ImageBrush;
                    return;
                case "bg4":
                    Whiteboard.Background = this.FindResource( "ImageBrushBg4") as ImageBrush;
                    HiddenCanvas.Background = this.FindResource( "ImageBrushBg4") as ImageBrush;
                    return;
            }
        }

        /// <summary>
        /// Turns off touch manipulation and records Shape as the tool to restore; an unknown name
        /// keeps the previous CurrentSettings.Shape, but shape drawing is still switched on with
        /// it.
        /// </summary>
        private void SelectShape(string name)
        {
            _lastSelectedDrawingTool = DrawingTool.Shape;
            Whiteboard.IsManipulationEnabled = false;
            switch (name)
            {
                case "arrow":
                    CurrentSettings.Shape = ShapeType.Arrow;
                    break;
                case "line":
                    CurrentSettings.Shape = ShapeType.Line;
                    break;
                case "ellipse":
                    CurrentSettings.Shape = ShapeType.Ellipse;
                    break;
                case "rectangle":
                    CurrentSettings.Shape = ShapeType.Rectangle;
                    break;
                default:
                    break;
            }

            _drawingManager.SetShapeDrawing(
                CurrentSettings.Shape,
                CurrentSettings.ShapeSize,
                CurrentSettings.ShapeColor);

        }

        /// <summary>
        /// Maps the element's rectangle through its transforms into container coordinates and
        /// returns true only when that rectangle fully covers the container. For example, if the
        /// board's left edge lands at x = 10, the container's left edge at 0 is uncovered and the
        /// result is false.
        /// </summary>
        private bool IsWithinBounds(FrameworkElement element, FrameworkElement container)
        {
            Rect elementBounds = element.TransformToVisual(container).TransformBounds(
                new Rect(new Point(0, 0), element.RenderSize));
            Rect containerBounds = new Rect(0, 0, container.ActualWidth, container.ActualHeight);

            if (containerBounds.Left < elementBounds.Left ||
                containerBounds.Right > elementBounds.Right ||
                containerBounds.Top < elementBounds.Top ||
                containerBounds.Bottom > elementBounds.Bottom)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Does nothing when there is no ink; otherwise it resets the zoom, moves the centre of the
        /// ink to the centre of the board and scales around it.
        /// </summary>
        private void FitInkToView()
        {
            var bounds = _drawingManager.GetInkBounds();
            if (bounds.IsEmpty)
            {
                return;
            }
            // ZoomReset below installs yet another fresh transform; m, a copy of this identity
            // matrix, is written into that newer transform at the end.
            Whiteboard.RenderTransform = new MatrixTransform();
            var m = ((MatrixTransform)Whiteboard.RenderTransform).Matrix;
            var windowRect = new Rect(0, 0, CanvasContainer.ActualWidth, CanvasContainer.ActualHeight);
            // Centre of the board in its own coordinates, the target for the centre of the ink.
            var containerCenter = new Point(Whiteboard.Width / 2, Whiteboard.Height / 2);

            var drawingCenter = new Point(bounds.Left + bounds.Width / 2, bounds.Top + bounds.Height / 2);
            ZoomReset();
            m.Translate(containerCenter.X - drawingCenter.X, containerCenter.Y - drawingCenter.Y);
            // Zoom that would fit the ink into the container, scaled by 0.9 for a margin and
            // clamped to [minScale, 1]. For ink 400x200 in an 800x600 container: min(2, 3) = 2,
            // then 1.8, then clamped to 1, so the view never zooms in past 1.
            var xZoom = windowRect.Width / bounds.Width;
            var yZoom = windowRect.Height / bounds.Height;

            var targetZoom = Math.Min(xZoom, yZoom);
            targetZoom = targetZoom * .9;

            var scale = Math.Max(minScale, Math.Min(1, targetZoom));

            // Works out to the same value as scale.
            var xcenter1 = 1 - (1 - scale);
            m.Transform(drawingCenter);
            // Prepending applies the scale in board space about the ink centre before the
            // translation.
            m.ScaleAtPrepend(xcenter1, xcenter1, drawingCenter.X, drawingCenter.Y);
            ((MatrixTransform)Whiteboard.RenderTransform).Matrix = m;

        }

        /// <summary>
        /// Computes a horizontal shift that brings OffsetX to |_canvasLimit.X|; both branches give
        /// the same shift, and shiftY stays 0, so only the horizontal offset changes.
        /// </summary>
        private void ShiftBackToPosition()
        {
            var bounds = Whiteboard.TransformToVisual(CanvasContainer).TransformBounds(
                new Rect(new Point(0, 0), Whiteboard.RenderSize));
            var m = ((MatrixTransform)Whiteboard.RenderTransform).Matrix;
            var newRect = new Rect(bounds.X + m.OffsetX, bounds.Y + m.OffsetY, bounds.Width, bounds.Height); 
            double shiftX = 0;
            double shiftY = 0;
            if (m.OffsetX > Math.Abs(_canvasLimit.X))
            {
                shiftX = -(m.OffsetX - Math.Abs(_canvasLimit.X));
            }
            else if (m.OffsetX < Math.Abs(_canvasLimit.X))
            {
                shiftX = -(m.OffsetX - Math.Abs(_canvasLimit.X));
            }

            if (shiftX != 0 || shiftY != 0)
            {
                m.Translate(shiftX, shiftY);
                ((MatrixTransform)Whiteboard.RenderTransform).Matrix = m;
            }

        }

        /// <summary>
        /// Manipulation origins and translations are reported relative to CanvasContainer, which
        /// the delta handler relies on when mapping the origin.
        /// </summary>
        private void Whiteboard_OnManipulationStarting(object sender, ManipulationStartingEventArgs e)
        {
            e.ManipulationContainer = CanvasContainer;

        }

        /// <summary>
        /// Drops any pan or zoom and places the board back at the centred offsets.
        /// </summary>
        private void ZoomReset()
        {
            Whiteboard.RenderTransform = new MatrixTransform();
            CenterCanvas();

        }

        private void ButtonZoomFit_OnClick(object sender, RoutedEventArgs e)
        {
            FitInkToView();
        }

        /// <summary>
        /// HiddenCanvas must not be visible or take up layout until a save needs it.
        /// </summary>
        private void WbControl_OnLoaded(object sender, RoutedEventArgs e)
        {
            CenterCanvas();
            // HiddenCanvas stays collapsed until a save needs it.
            HiddenCanvas.Visibility = Visibility.Collapsed;

        }

        /// <summary>
        /// Ratio of container to board on each axis; the larger one is kept so the scaled board
        /// still covers the container on both axes. A 1000x500 container and a 2000x2000 board give
        /// 0.5 and 0.25, so minScale becomes 0.5.
        /// </summary>
        private void CalcMinScale()
        {
            var scaleHeight = CanvasContainer.ActualWidth / Whiteboard.Width;
            var scaleWidth = CanvasContainer.ActualHeight / Whiteboard.Height;

            minScale = Math.Max(scaleHeight, scaleWidth);

        }

        /// <summary>
        /// Refreshes the centring offsets and the minimum scale, but does not move the board or
        /// change its current transform.
        /// </summary>
        private void WbControl_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateCanvasLimit();
            CalcMinScale();
        }

        /// <summary>
        /// Order matters: minScale is set before the transform is reset and the board is centred,
        /// then the pen becomes active with its stored settings.
        /// </summary>
        private void Whiteboard_OnLoaded(object sender, RoutedEventArgs e)
        {
            CalcMinScale();
            ZoomReset();
            _drawingManager.CurrentDrawingTool = DrawingTool.Pen;

            UpdatePenSettings();
        }

        /// <summary>
        /// Wheel zoom works only when no drawing tool is active. Each notch scales by 1.2 in or 0.8
        /// out, prepended about the cursor's board-space point so that point stays under the
        /// cursor.
        /// </summary>
        private void Whiteboard_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (_drawingManager.CurrentDrawingTool != DrawingTool.None)
            {
                return;
            }
            // Get mouse position relative to the canvas
            var zoomFactor = e.Delta > 0 ? 1.2 : 0.8;
            var m = ((MatrixTransform)Whiteboard.RenderTransform).Matrix;
            lastMatrixTransform = new MatrixTransform(m);

            var pnt = e.GetPosition(Whiteboard);

            m.ScaleAtPrepend(zoomFactor, zoomFactor, pnt.X, pnt.Y);
            ((MatrixTransform)Whiteboard.RenderTransform).Matrix = m;

            // Reverts the zoom if the board no longer covers the container or falls below
            // minScale.
            KeepInBounds(m);

            return;
                 
        }

        private void Whiteboard_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {

        }

        /// <summary>
        /// The toolbar is told of every press on the canvas; panning starts only when no drawing
        /// tool is active.
        /// </summary>
        private void Whiteboard_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            WhiteBoardToolBar.MousePressedOnCanvas();
            if (_drawingManager.CurrentDrawingTool == DrawingTool.None)
            {
                _lastPoint = e.GetPosition(this.CanvasContainer);
                _isPanning = true;
            }
        }

        /// <summary>
        /// Moves the board by the mouse movement since the last event, then reverts if the board
        /// stops covering the container.
        /// </summary>
        private void Whiteboard_OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isPanning)
            {
                var currentPoint = e.GetPosition(this.CanvasContainer);
                var dx = currentPoint.X - _lastPoint.X;
                var dy = currentPoint.Y - _lastPoint.Y;

                // A step that exactly reverses the previous one, such as (+3, -2) after (-3, +2),
                // is not applied, but it is still recorded as the latest step.
                if (dx * -1 == this._lastDx && dy * -1 == this._lastDy)
                {
                    _lastDx = dx;
                    _lastDy = dy;
                    _lastPoint = currentPoint;
                    return;
                }
                var m = ((MatrixTransform)Whiteboard.RenderTransform).Matrix;
                lastMatrixTransform = new MatrixTransform(m);

                m.Translate(dx, dy);

                ((MatrixTransform)Whiteboard.RenderTransform).Matrix = m;

                _lastDx = dx;
                _lastDy = dy;
                // _lastPoint moves on even when the step is reverted below, so the next step is
                // measured from the current mouse position.
                _lastPoint = currentPoint;

                if (!IsWithinBounds(Whiteboard, CanvasContainer))
                {
                    Whiteboard.RenderTransform = lastMatrixTransform;
                }
            }
        }

        /// <summary>
        /// Any mouse button released over the canvas ends panning.
        /// </summary>
        private void Whiteboard_OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            _isPanning = false;

        }

        /// <summary>
        /// Unknown tool names are ignored.
        /// </summary>
        private void WbToolBar_OnOnToolSelected(string tool)
        {
            switch (tool)
            {
                case "pen":
                    SelectPen();
                    break;
                case "highlighter":
                    SelectHighlighter();
                    break;
                case "line":
                case "arrow":
                case "ellipse":
                case "rectangle":
                    SelectShape(tool);
                    break;
                case "eraser":
                    SelectEraser();
                    break;
                case "clear":
                    DoClearAll();
                    break;
            }
        }

        private void WbToolBar_OnOnPenColorSelected(string name)
        {
            SetPenColor(name);
        }
        private void WhiteBoardToolBar_OnOnShapeColorSelected(string action)
        {
            SetShapeColor(action);
        }

        private void WbToolBar_OnOnHlColorSelected(string name)
        {
            SetHlColor(name);
        }

        /// <summary>
        /// Only "undo" and "redo" are acted on.
        /// </summary>
        private void WbToolBar_OnOnUndoSelected(string undo)
        {
            if (undo == "undo")
            {
                DoUndo();
            }
            else if (undo == "redo")
            {
                DoRedo();
            }
        }

        /// <summary>
        /// Maps toolbar sizes "1", "2" and "3" to 3, 6 and 9; any other value keeps the current
        /// size and only reapplies the settings.
        /// </summary>
        private void WbToolBar_OnOnPenSizeSelected(string sz)
        {
            if (sz == "1")
            {
                CurrentSettings.PenSize = 3;
            }
            else if (sz == "2")
            {
                CurrentSettings.PenSize = 6;
            }
            else if (sz == "3")
            {
                CurrentSettings.PenSize = 9;
            }
            UpdatePenSettings();
        }
        /// <summary>
        /// Uses the same 1/2/3 to 3/6/9 mapping for shapes.
        /// </summary>
        private void WhiteBoardToolBar_OnOnShapeSizeSelected(string sz)
        {
            if (sz == "1")
            {
                CurrentSettings.ShapeSize = 3;
            }
            else if (sz == "2")
            {
                CurrentSettings.ShapeSize = 6;
            }
            else if (sz == "3")
            {
                CurrentSettings.ShapeSize = 9;
            }
            UpdatePenSettings();

        }
        /// <summary>
        /// The key is stored before the brushes change; unknown keys are stored but change nothing
        /// on screen.
        /// </summary>
        private void WbToolBar_OnOnBackgroundSelected(string bg)
        {
            WhiteboardBackground = bg;       
            DoBackgroundChange(bg);
        }

        /// <summary>
        /// Unknown names are ignored.
        /// </summary>
        private void WbToolBar_OnOnTouchZoomSelected(string name)
        {
            switch (name)
            {
                case "zoom_fit":
                    FitInkToView();
                    return;
                case "reset_zoom":
                    ZoomReset();
                    return;
                case "zoom_mode":
                    SelectTouchMode();
                    return;
            }
        }

        /// <summary>
        /// The save button is disabled while DoSaveImage runs synchronously and enabled again after
        /// it returns.
        /// </summary>
        private void WhiteBoardToolBar_OnOnSaveAsSlide(string action)
        {
            WhiteBoardToolBar.EnableSaveAsSlide(false);
            DoSaveImage();
            WhiteBoardToolBar.EnableSaveAsSlide(true);

        }

        /// <summary>
        /// Returns the board's own collection, so changes made through it show on the board.
        /// </summary>
        public StrokeCollection GetInk()
        {
            return Whiteboard.Strokes;
        }

        public void SetButtonSize(int h, int w)
        {
            WhiteBoardToolBar.SetButtonSize(h, w);
        }

        /// <summary>
        /// Stores a clone, so later changes to the caller's collection do not reach the board; a
        /// null argument throws.
        /// </summary>
        public void SetInk(StrokeCollection currentStrokes)
        {
            Whiteboard.Strokes = currentStrokes.Clone();
        }

        /// <summary>
        /// Same effect as picking a background on the toolbar.
        /// </summary>
        public void SetBackground(string background)
        {
            WhiteboardBackground = background;
            DoBackgroundChange(background);
        }
    }
}
