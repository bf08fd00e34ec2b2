using LORRIRIA.Views;

namespace LORRIRIA.MwiWindows
{
    /// <summary>
    /// Content of an MwiChild. Besides the state and closing calls of IViewActionsConsumer it knows
    /// the child window that hosts it.
    /// </summary>
    public interface IMwiChildContent : IViewActionsConsumer
    {
        MwiChild ParentWindow { get; set; }
    }
}
