/*
 * Bundles several undo/redo entries so that one tracked change creates or deletes all of them,
 * calling Create or Delete on each in list order.
 */
using System.Collections.Generic;

namespace LORRIRIA.Chart.UndoRedo
{
    internal class GroupCreateUndoRedo : ICreateUndoRedo
    {
        public GroupCreateUndoRedo(IList<ICreateUndoRedo> undoRedoItems)
        {
            // The list is held by reference, so changes made to it after construction affect later
            // Create and Delete calls.
            _undoRedoItems = undoRedoItems;
        }

        #region Implementation of ICreateUndoRedo

        public void Create()
        {
            foreach (var item in _undoRedoItems)
            {
                item.Create();
            }
        }

        public void Delete()
        {
            foreach (var item in _undoRedoItems)
            {
                item.Delete();
            }
        }

        #endregion

        #region private data
        private readonly IList<ICreateUndoRedo> _undoRedoItems;
        #endregion
    }
}
