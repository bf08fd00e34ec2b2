/*
 * Registers an ICreateUndoRedo entry with the undo manager as either a creation or a deletion.
 * TrackCreateChange passes Create and then Delete to TrackChange, and TrackDeleteChange passes
 * them in reverse order, so the same entry serves both kinds of change.
 */
using JetBrains.Annotations;

namespace LORRIRIA.Chart.UndoRedo
{
    static class UndoRedoManagerEx
    {
        public static void TrackCreateChange([NotNull] this UndoRedoManager manager, [NotNull] ICreateUndoRedo createUndo)
        {
            manager.TrackChange(createUndo.Create, createUndo.Delete);
        }

        public static void TrackDeleteChange([NotNull] this UndoRedoManager manager, [NotNull] ICreateUndoRedo createUndo)
        {
            manager.TrackChange(createUndo.Delete, createUndo.Create);
        }
    }
}
