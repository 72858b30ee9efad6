/*
 * Draws one shape at a time on an InkCanvas from mouse drags while enabled. A press records the
 * start point, and each move replaces a preview CustomStroke that spans from the start to the
 * pointer. The release records the earlier strokes in DrawingManager's shared undo history, then
 * swaps the preview for a standard stroke. Enable and Disable add and remove the event handlers,
 * guarded by IsEnabled so that repeat calls do nothing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace DrawingLib
{
    public class ShapeDrawing
    {
        public ShapeType Shape { get; set; } = ShapeType.Ellipse;
        public Color PenColor { get; set; } = Colors.Black;
        public bool IsEnabled { get; set; }
        private readonly InkCanvas _inkCanvas;
        private Point _currentPoint;
        private Point _mouseLeftDownPoint;

        public int PenSize { get; set; }
        private bool _isDrawing;

        public ShapeDrawing(InkCanvas inkCanvas)
        {
            _inkCanvas = inkCanvas;
        }

        public void Enable()
        {
            // Editing mode None is forced on every call, even when already enabled, so ink is not
            // collected under the shapes.
            if (_inkCanvas.EditingMode != InkCanvasEditingMode.None)
                _inkCanvas.EditingMode = InkCanvasEditingMode.None;
            if (IsEnabled) return;
            IsEnabled = true;
            _inkCanvas.MouseDown += InkCanvas_MouseDown;
            _inkCanvas.MouseMove += InkCanvas_MouseMove;
            _inkCanvas.MouseUp += InkCanvas_MouseUp;
            _inkCanvas.TouchUp += _inkCanvas_TouchUp;
            _inkCanvas.StylusUp += _inkCanvas_StylusUp;
        }

        /// <summary>
        /// Touch and stylus releases only end the drag; the preview is converted only by
        /// InkCanvas_MouseUp.
        /// </summary>
        private void _inkCanvas_StylusUp(object sender, StylusEventArgs e)
        {
            _isDrawing = false;
        }

        private void _inkCanvas_TouchUp(object sender, TouchEventArgs e)
        {
            _isDrawing = false;
        }

        public void Disable()
        {
            if (!IsEnabled) return;
            IsEnabled = false;
            _inkCanvas.MouseDown -= InkCanvas_MouseDown;
            _inkCanvas.MouseMove -= InkCanvas_MouseMove;
            _inkCanvas.MouseUp -= InkCanvas_MouseUp;
            _inkCanvas.TouchUp -= _inkCanvas_TouchUp;
            _inkCanvas.StylusUp -= _inkCanvas_StylusUp;
        }

        private void InkCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _isDrawing = true;
            _mouseLeftDownPoint = e.GetPosition(sender as UIElement);
        }

        /// <summary>
        /// The preview stroke for the current drag, or null between drags.
        /// </summary>
        private CustomStroke _st = null;

        private void InkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (!_isDrawing) return;
            _currentPoint = e.GetPosition(sender as UIElement);
            var points = new StylusPointCollection
            {
                new StylusPoint(_mouseLeftDownPoint.X, _mouseLeftDownPoint.Y),
                new StylusPoint(_currentPoint.X, _currentPoint.Y)
            };
            // Removing the last preview first keeps a single shape on the canvas during the drag.
            if (_st != null)
                _inkCanvas.Strokes.Remove(_st);
            _st = new CustomStroke(points, Shape, PenSize, PenColor)
            {
                DrawingAttributes = {Color = PenColor}
            };
            _inkCanvas.Strokes.Add(_st);
        }

        private void InkCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_st != null)
            {
                _inkCanvas.Strokes.Remove(_st);
                var realStroke = _st.AsStandardStroke();
                // Strokes are cloned after the preview is removed and before the real stroke is
                // added, so undo returns to the canvas without this shape.
                DrawingManager._undoManager.RecordUndo(_inkCanvas.Strokes.Clone());
                _inkCanvas.Strokes.Add(realStroke);
                _st = null;
            }

            _isDrawing = false;
        }
    }
}
