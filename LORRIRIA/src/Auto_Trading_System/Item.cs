/*
 * Pairs a trade-script object with the category text that the pickers group it under.
 */
namespace LORRIRIA.Auto_Trading_System
{
    using LORRIRIA.Classes;

    public class Item
    {
        public TradeScriptObjectBase Obj { get; set; }

        public string Category { get; set; }

        public Item()
        {
        }
    }
}
