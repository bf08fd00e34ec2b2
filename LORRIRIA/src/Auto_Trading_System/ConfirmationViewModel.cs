using System;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// A trading action of a manually confirmed system waiting for the user.
    /// </summary>
    public class ConfirmationViewModel
    {
        public AutoTradingAlert Alert { get; set; }

        public TradingActionBase Action { get; set; }

        public DateTime DateTime { get; set; }

        public string ActionDescription { get; set; }
    }
}
