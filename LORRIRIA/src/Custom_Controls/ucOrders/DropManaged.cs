/*
 * Says where a drop is handled; members start at 1, so default zero names none.
 */
namespace LORRIRIA.Custom_Controls.ucOrders
{
    public enum DropManaged
    {
        NoOne = 1,
        Header,
        TabControl
    }
}
