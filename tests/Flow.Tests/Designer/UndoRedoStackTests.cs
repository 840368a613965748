/*
 * Exercises UndoRedoStack<string>. Top is null before any push. Undo and Redo return false at
 * either end and leave Top where it is. A push made after an undo discards the snapshot that was
 * undone.
 */
using Flow.Designer.Lib.Collections;
using Xunit;

namespace Flow.Tests.Designer
{
    /// <summary>
    /// The designer's undo and redo (Ctrl+Z, Ctrl+Y) walk the stack of layout snapshots.
    /// </summary>
    public class UndoRedoStackTests
    {
        [Fact]
        public void UndoAndRedoWalkTheSnapshotsAndANewSnapshotDropsWhatWasUndone()
        {
            var history = new UndoRedoStack<string>();
            Assert.Null(history.Top);
            history.Push("empty");
            history.Push("text added");
            history.Push("text moved");

            Assert.True(history.Undo());
            Assert.Equal("text added", history.Top);
            Assert.True(history.Undo());
            Assert.Equal("empty", history.Top);
            // At the first snapshot there is nothing left to undo: Undo returns false and Top
            // stays "empty".
            Assert.False(history.Undo());
            Assert.Equal("empty", history.Top);

            Assert.True(history.Redo());
            Assert.Equal("text added", history.Top);

            // "text moved" had been undone, so this push drops it: Redo finds nothing, and Undo
            // steps back to "text added".
            history.Push("image added");
            Assert.False(history.Redo());
            Assert.True(history.Undo());
            Assert.Equal("text added", history.Top);
        }
    }
}
