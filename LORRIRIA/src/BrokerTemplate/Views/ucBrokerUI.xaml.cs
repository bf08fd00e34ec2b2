/*
 * Hosts a broker's template page. The constructor finds the broker by name in the global core and
 * makes a BrokerTemplateViewModel the DataContext. On Loaded it wires the embedded browser's
 * wave-animation commands and its context-action event. The pending-order help button opens a help
 * page in the same browser. The browser is disposed only when the application exits. Context
 * actions from three sources start a wave animation on the browser's element, and the call is
 * marshalled onto the browser's dispatcher thread when the event arrives on another thread.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using LORRIRIA.Broker;
using LORRIRIA.Controls;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;

namespace LORRIRIA.BrokerTemplate.Views
{
    public partial class ucBrokerUI : UserControl
    {
        public ucBrokerUI(string brokerName)
        {
            InitializeComponent();

            // Trace.Assert only reports through the trace listeners. Depending on those listeners,
            // the constructor may carry on, and a missing broker then shows up later when the view
            // model reads Broker.Name.
            Trace.Assert(Core.GlobalCore != null);
            Core globalCore = Core.GlobalCore;
            BrokerInterface broker = globalCore.FindBroker(brokerName);

            Trace.Assert(broker != null);

            DataContext = new BrokerTemplateViewModel(globalCore, broker, this);

            Loaded += (sender, args) =>
                {
                    _webBrowser.OnWaveAnimationCommand = new DelegateCommand(o => Core.GlobalCore.WaveAnimationManager.Animate(CommandSource.WaveEtherMessage));
                    _webBrowser.OnWaveAnimationReturnCommand = new DelegateCommand(o => Core.GlobalCore.WaveAnimationManager.Return());
                
                    _webBrowser.ContextActionCalled += WebBrowserOnContextActionCalled;
                };                
                    
                _pendingOrderHelpButton.Command = new DelegateCommand(o => _webBrowser.Navigate(@"http://www.help.example/knowledge-base/how-to-send-entry-and-exit-pending-orders-with-every-trade"));




            // Disposal is tied to application exit, not to Unloaded, so the browser stays alive
            // while the control leaves and re-enters the visual tree.
            Application.Current.Exit += (sender, args) =>
                {
                    _webBrowser.Dispose();
                }; 
        }

        private void WebBrowserOnContextActionCalled(object sender, ContextActionCalledEventArgs args)
        {
            // Only these three sources animate; every other action falls through the switch and is
            // ignored.
            switch (args.Action)
            {
                case CommandSource.Transactions:
                case CommandSource.Retail_Links_Immediate_Order:
                case CommandSource.Retail_Links_Pending_Order:
                        
                    // CheckAccess is true on the browser's UI thread. Otherwise Invoke blocks the
                    // raising thread until the animation call has run there.
                    if (_webBrowser.Dispatcher.CheckAccess())
                    {
                        Core.GlobalCore.WaveAnimationManager.Animate(args.Action, _webBrowser.WaveAnimationElement);
                    }
                    else
                    {
                        _webBrowser.Dispatcher.Invoke((Action) (() => Core.GlobalCore.WaveAnimationManager.Animate(args.Action, _webBrowser.WaveAnimationElement)));
                    }
                    break;
            }
        }
    }
}
