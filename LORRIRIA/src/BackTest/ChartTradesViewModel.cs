/*
 * Builds a chart trade history for each symbol that has bars, and exposes the one for the
 * requested symbol to a bound view. Open orders become up or down arrows at their open time. Each
 * closed order becomes a rectangle marker at its close time, and each ticket also gets one arrow
 * at its open time carrying the summed size of its closes. Records are then sorted by date. Both
 * properties raise PropertyChanged only when the new value differs under Equals.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;
using ModulusFE;
using LORRIRIA.Auto_Trading_System;
using LORRIRIA.Interfaces;

namespace LORRIRIA.BackTest {
    public class ChartTradesViewModel : INotifyPropertyChanged {
        private List<string> _symbolList;
        private TradeHistory _tradeHistories;

        public List<string> SymbolList {
            get { return _symbolList; }
            set {
                if (Equals(value, _symbolList))
                    return;
                _symbolList = value;
                OnPropertyChanged("SymbolList");
            }
        }

        public TradeHistory TradeHistories {
            get { return _tradeHistories; }
            set {
                if (Equals(value, _tradeHistories))
                    return;
                _tradeHistories = value;
                OnPropertyChanged("TradeHistories");
            }
        }


        public ChartTradesViewModel(ChartTradesInputParams input, string origSymbol) {
            this.SymbolList = input.Symbol2Bars.Keys.ToList();
            var tradeHistories = new List<TradeHistory>();
            foreach (var symbol in input.Symbol2Bars.Keys) {
                //add a trade history for this symbol
                double pipSize = 0.0001;
                // On a miss, TryGetValue overwrites pipSize with 0, so the fallback restores
                // 0.0001.
                if (!input.Symbol2PipSize.TryGetValue(symbol, out pipSize))
                    pipSize = 0.0001;
                var tradeHistory = new TradeHistory { Symbol = symbol, Bars = input.Symbol2Bars[symbol], MainSymbol2Indicators = input.MainSymbol2Indicators, PipSize = pipSize};
                
                //open orders
                foreach (var order in input.OpenOrders.Where(order => order.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase))) {
                    var arrowType = order.Side == EOrderSide.Buy ? ArtToolType.ARROWUP01 : ArtToolType.ARROWDOWN01;
                    tradeHistory.TradeRecords.Add(new TradeDescription {ArtTool = arrowType, Date = order.OpenTime, Desc = ATSSystem.GetOrderDesc(order, true)});
                }


                //close orders
                var tradeOrders =  input.CloseOrders.Where(order => order.Symbol.Equals(symbol, StringComparison.OrdinalIgnoreCase));
                foreach (var order in tradeOrders) {
                    tradeHistory.TradeRecords.Add(new TradeDescription { ArtTool = ArtToolType.ARROWRECTANGLE, Date = order.CloseTime, Desc = ATSSystem.GetOrderDesc(order, false) });
                }

                // Several close records can share a ticket, as with partial closes, so grouping
                // yields one opening arrow per position rather than one per close. tradeOrders is
                // a deferred query, rerun over CloseOrders on each enumeration.
                var tradeTickets = tradeOrders.Select(p => p.Ticket).Distinct().ToList(); 
                foreach (var ticket in tradeTickets) {
                    var relatedOrders =
                        tradeOrders.Where(p => p.Ticket == ticket).ToList();
                    if (!relatedOrders.Any()) continue;
                    // The first record of the ticket supplies side, open time and the other
                    // description fields, and its Size is replaced by the total.
                    var firstOrder = relatedOrders.First().Clone();
                    // Summing as decimal avoids binary drift: sizes 0.1 and 0.2 give exactly 0.3,
                    // where double addition gives 0.30000000000000004.
                    firstOrder.Size = (double)relatedOrders.Sum(p => (decimal)p.Size);
                    var arrowType = firstOrder.Side == EOrderSide.Buy ? ArtToolType.ARROWUP01 : ArtToolType.ARROWDOWN01;
                    tradeHistory.TradeRecords.Add(new TradeDescription { ArtTool = arrowType, Date = firstOrder.OpenTime, Desc = ATSSystem.GetOrderDesc(firstOrder, true)});

                }

                // OrderBy is stable, so records with equal dates keep insertion order: open
                // arrows, then close rectangles, then ticket arrows.
                tradeHistory.TradeRecords = tradeHistory.TradeRecords.OrderBy(pair => pair.Date).ToList();
                tradeHistories.Add(tradeHistory);
            }
            
            // Yields null when origSymbol matches no symbol that has bars.
            this.TradeHistories = tradeHistories.FirstOrDefault(p => p.Symbol.Equals(origSymbol, StringComparison.InvariantCultureIgnoreCase));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            // Copying the handler to a local keeps a subscriber that detaches after the null check
            // from causing a null call.
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
