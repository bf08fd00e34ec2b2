using LORRIRIA.MwiWindows;

namespace LORRIRIA.Custom_Controls.ucOrders
{
    /// <summary>
    /// One tab of the grouped orders window: its header, which also names the view, and the view.
    /// </summary>
    public class OrderTabItem
    {
        public string Header { get; set; }

        public IMwiChildContent Content { get; set; }
    }
}
