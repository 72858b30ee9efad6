using System.Collections.Generic;
using System.Windows.Ink;

namespace DrawingLib
{
    public class UndoManager
    {
        /// <summary>
        /// Undo and redo history are separate stacks, the most recent on top.
        /// </summary>
        private Stack<UndoRecord> records = new Stack<UndoRecord>();
        private Stack<UndoRecord> redoRecords = new Stack<UndoRecord>();

        /// <summary>
        /// A new action (newAction true) starts a new history, so what was undone can't be redone.
        /// </summary>
        public void RecordUndo(StrokeCollection strokes, bool newAction = true)
        {
            if (newAction) redoRecords.Clear();
            // Every record is stored as an Add, whatever the caller did with the strokes.
            records.Push(new UndoRecord(strokes, UserAction.Add));
        }

        public void RecordRedo(StrokeCollection strokes)
        {
            redoRecords.Push(new UndoRecord(strokes, UserAction.Add));
        }

        /// <summary>
        /// Returns null when nothing is left to undo; the caller must check.
        /// </summary>
        public UndoRecord Undo()
        {
            if (records.Count > 0)
            {
                return records.Pop();
            }
            return null;
        }

        /// <summary>
        /// Returns null when nothing is left to redo.
        /// </summary>
        public UndoRecord Redo()
        {
            if (redoRecords.Count > 0)
            {
                return redoRecords.Pop();
            }
            return null;
        }
    }
}
