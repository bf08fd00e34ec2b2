/*
 * Event data that carries a preview's open, pending and closed order lists and the trading system
 * that produced them. All four are set once in the constructor and are read-only from outside.
 */
using System;
using System.Collections.Generic;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Auto_Trading_System
{
    public class PreviewATSEventArgs : EventArgs
    {
        public List<AtsOrder> Open { get; private set; }
        public List<AtsOrder> Pending { get; private set; }
        public List<AtsOrder> Close { get; private set; }

        public ATSSystem System { get; private set; }

        public PreviewATSEventArgs(List<AtsOrder> open, List<AtsOrder> pending, List<AtsOrder> close, ATSSystem system)
        {
            Open = open;
            Pending = pending;
            Close = close;
            System = system;
        }
    }

}
