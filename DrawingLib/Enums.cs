/*
 * Enumerations for a stroke's shape, the drawing tool in use, and whether a recorded action added
 * or erased strokes.
 */
namespace DrawingLib
{

    public enum ShapeType
    {
        None,
        Line,
        Arrow,
        Rectangle,
        Ellipse
    }

    public enum DrawingTool
    {
        Pen,
        Eraser,
        Highlighter,
        Shape,
        None
    }

    public enum UserAction
    {
        Add,
        Erase
    }

}
