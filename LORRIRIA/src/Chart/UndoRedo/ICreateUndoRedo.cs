namespace LORRIRIA.Chart.UndoRedo {
    /// <summary>
    /// Lets an object register itself with undo/redo when it is added and when it is deleted.
    /// </summary>
    public interface ICreateUndoRedo {
        void Create(); //call in event add or create
        void Delete(); //call in event delete
    }
}
