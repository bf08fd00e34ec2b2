/*
 * Pairs an economic-calendar event trade order with an Order and raises PropertyChanged when
 * either reference is replaced, so bound views can refresh.
 */
using System.ComponentModel;
using JetBrains.Annotations;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.Custom_Controls {
    public class EventOrderBindItem : INotifyPropertyChanged {

        private ECEconomicEventTradeOrder _eventTradeOrder;

        public ECEconomicEventTradeOrder EventTradeOrder {
            get { return _eventTradeOrder; }
            set {
                // Static object.Equals tolerates nulls and uses the type's Equals override, so an
                // equal value raises no event.
                if (Equals(value, _eventTradeOrder)) return;
                _eventTradeOrder = value;
                OnPropertyChanged("EventTradeOrder");
            }
        }
        private Order _realOrder;

        public Order RealOrder {
            get { return _realOrder; }
            set {
                if (Equals(value, _realOrder)) return;
                _realOrder = value;
                OnPropertyChanged("RealOrder");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            // Copying the delegate first keeps a handler that unsubscribes mid-call from causing a
            // null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
