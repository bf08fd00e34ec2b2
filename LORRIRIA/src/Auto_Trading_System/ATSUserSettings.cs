using System;

namespace LORRIRIA.Auto_Trading_System
{
    /// <summary>
    /// How the user runs a trading system: on which account and how its signals are executed.
    /// </summary>
    [Serializable]
    public class ATSUserSettings
    {
        /// <summary>
        /// The account the system trades on; empty for the broker's default account.
        /// </summary>
        public string TradableAccount { get; set; }

        public EExecutionType ExecutionType { get; set; }

        public ATSUserSettings()
        {
            TradableAccount = string.Empty;
            ExecutionType = EExecutionType.Auto;
        }
    }
}
