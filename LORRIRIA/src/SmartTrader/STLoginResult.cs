/*
 * Outcomes of a login attempt; AllIsOk marks success, the rest name why it stopped.
 */
using LORRIRIA.Interfaces;

namespace LORRIRIA.SmartTrader {
    internal enum STLoginResult{
        Canceled,
        WrongCredentials,
        ConnectionIssue,
        NeedUpgrade,
        AllIsOk
    }
}
