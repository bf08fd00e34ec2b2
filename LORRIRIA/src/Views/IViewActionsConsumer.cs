/*
 * Hooks a view implements to save and load state, answer closing, and follow parent dragging.
 */
namespace LORRIRIA.Views {
    public interface IViewActionsConsumer {
        void LoadState(object state);
        object SaveState();
        bool OnClosing();
        void OnParentDragging(bool isDragging);
    }
}
