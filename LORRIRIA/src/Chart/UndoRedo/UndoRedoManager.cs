/*
 * Keeps a bounded linear history of undoable changes, each change being a pair of redo and undo
 * actions. _currentUndoIndex points at the last applied change, or is NonIndex when none is
 * applied. Undo runs the action at that index and moves back by one. Redo moves forward by one and
 * runs the next action. TrackChange discards anything that could still be redone, drops the oldest
 * entries to stay within MaxHistory, and appends the new change. Changes are ignored while an undo
 * or redo is running, so actions that replay edits do not record themselves.
 */
using System;
using System.Collections.Generic;

namespace LORRIRIA.Chart.UndoRedo
{
    public class UndoRedoManager
    {
        /// <summary>
        /// A sentinel meaning "nothing applied". CanRedo relies on NonIndex + 1 still being
        /// negative.
        /// </summary>
        private const int NonIndex = int.MinValue;
        
        public int MaxHistory { get; set; }

        private readonly List<UndoHolder> _undoActions = new List<UndoHolder>();
        private int _currentUndoIndex = NonIndex;
        private bool _isUndoAction;

        public UndoRedoManager()
        {
            MaxHistory = 5;
        }

        public bool CanUndo()
        {
            return (_currentUndoIndex != NonIndex);
        }

        public bool CanRedo()
        {
            if (_currentUndoIndex == NonIndex && _undoActions.Count == 0)
            {
                return false;
            }

            // At NonIndex this is true whenever any entries exist, because redo then starts from
            // entry 0.
            return ((_currentUndoIndex + 1) < _undoActions.Count);
        }

        public void Undo()
        {
            if (!CanUndo())
            {
                return;
            }

            var item = _undoActions[_currentUndoIndex];
            DecrementCurrentIndex();
            _isUndoAction = true;
            try
            {
                item.UndoAction.Invoke();
            }
            finally
            {
                _isUndoAction = false;
            }
        }

        public void Redo()
        {
            if (!CanRedo())
            {
                return;
            }

            var item = _undoActions[_currentUndoIndex == NonIndex ? 0 : _currentUndoIndex + 1];
            IncrementCurrentIndex();
            _isUndoAction = true;
            try
            {
                item.RedoAction.Invoke();
            }
            finally
            {
                _isUndoAction = false;
            }
        }

        /// <summary>
        /// Only records the change; the caller is expected to have already performed the action.
        /// </summary>
        public void TrackChange(Action action, Action undoAction)
        {
            if (_isUndoAction)
            {
                return;
            }

            ClearPreviousRedoHistory();

            // With the default MaxHistory of 5, five entries at index 4 and a new change remove
            // entry 0 (index 3), then append (index 4), keeping five entries.
            while (_undoActions.Count >= MaxHistory)
            {
                _undoActions.RemoveAt(0);
                DecrementCurrentIndex();
            }

            _undoActions.Add(new UndoHolder(action, undoAction));
            IncrementCurrentIndex();
        }

        /// <summary>
        /// With entries 0 to 2 and two undos, the index is 0. Entries 2 and then 1 are removed, so
        /// the new change lands at index 1. If everything was undone, the whole list is cleared.
        /// </summary>
        private void ClearPreviousRedoHistory()
        {
            if ((_currentUndoIndex == NonIndex) && (_undoActions.Count > 0))
            {
                _undoActions.Clear();
            }
            while ((_currentUndoIndex != (_undoActions.Count - 1)) && (_currentUndoIndex != NonIndex))
            {
                _undoActions.RemoveAt(_currentUndoIndex + 1);
            }
        }
        
        private void IncrementCurrentIndex()
        {
            if (_currentUndoIndex == NonIndex)
            {
                _currentUndoIndex = 0;
            }
            else
            {
                _currentUndoIndex += 1;
            }
        }

        /// <summary>
        /// Stepping back from 0 gives NonIndex rather than -1, which keeps the sentinel checks
        /// valid.
        /// </summary>
        private void DecrementCurrentIndex()
        {
            if (_currentUndoIndex <= 0)
            {
                _currentUndoIndex = NonIndex;
            }
            else
            {
                _currentUndoIndex -= 1;
            }
        }

        public void Clear()
        {
            _undoActions.Clear();
            _currentUndoIndex = NonIndex;
        }
    }

    /// <summary>
    /// Pairs the action that reapplies a change with the action that reverts it.
    /// </summary>
    public class UndoHolder
    {
        public Action RedoAction { get; private set; }
        public Action UndoAction { get; private set; }

        public UndoHolder(Action redoAction, Action undoAction)
        {
            this.RedoAction = redoAction;
            this.UndoAction = undoAction;
        }
    }
} 
