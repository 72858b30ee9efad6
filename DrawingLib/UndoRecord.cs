/*
 * Holds one undoable step: the strokes it involves and whether they were added or erased. The
 * strokes go into the record's own list, so later changes to a passed collection leave the record
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Ink;

namespace DrawingLib
{
    public class UndoRecord
    {
        public List<Stroke> InkStrokes { get; } = new List<Stroke>();

        public UndoRecord(Stroke inkStroke, UserAction action)
        {
            InkStrokes.Add(inkStroke);
            Action = action;
        }

        public UndoRecord(StrokeCollection inkStrokes, UserAction action)
        {
            InkStrokes.AddRange(inkStrokes.ToList());
            Action = action;
        }

        public UserAction Action { get; }
    }
}
