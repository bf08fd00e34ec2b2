using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIRIA.Broker;
using LORRIRIA.Controls;
using LORRIRIA.Interfaces;
using LORRIRIA.MVVM;
using LORRIRIA.Properties;

namespace LORRIRIA.BrokerTemplate.Views
{
    public class BrokerTemplateViewModel : ViewModelBase
    {
        private readonly Core _core;

        public BrokerInterface Broker
        {
            get;
            private set;
        }

        public string Name
        {
            get
            {
                // Broker is set once in the constructor; if a null broker is passed, reading Name
                // throws.
                return Broker.Name;
            }
        }

        public ICommand AutomationCommand
        {
            get;
            private set;
        }

        public string AutomationButtonText
        {
            get
            {
                // The flag is read on every get, so the label stays correct only because the
                // constructor raises a change notification whenever the flag changes: true shows
                // Stop, false shows Start.
                return Core.GlobalCore.GlobalSettings.ForceRetailAutomation ? Resources.Stop : Resources.Start;
            }
        }

        public string CopyrightMessage
        {
            // The end of the year range comes from DateTime.Now on every read, so it moves forward
            // without a rebuild; the company name comes from the core's settings.
            get { return string.Format(String.Format("Copyright (c) 2013-{0} {1}. All rights reserved.", DateTime.Now.Year,  _core.GlobalSettings.CompanyName)); }
        }

        public string PendingOrdersHintMessage
        {
            get { return string.Format(String.Format("* After installing the template, ensure that when sending new orders, both the Take Profit and Stop-Loss values are sent for every trade in order for this feature to work.")); }
        }

        public ICommand SettingsCommand
        {
            get;
            private set;
        }

        public BrokerTemplateViewModel(Core core, BrokerInterface broker, ucBrokerUI wpfBrowserFormBrokerInterface)
        {
            _core = core;
            Broker = broker;
            AutomationCommand = new DelegateCommand(o => Core.GlobalCore.GlobalSettings.ForceRetailAutomation = !Core.GlobalCore.GlobalSettings.ForceRetailAutomation);

            // The settings object holds this lambda and so keeps the view model alive. Without
            // this subscription, the button text would stay stale after AutomationCommand toggles
            // the flag.
            _core.GlobalSettings.ForceRetailAutomationChanged += (o, args) => OnPropertyChanged("AutomationButtonText");

            SettingsCommand = new DelegateCommand(o => GlobalSettings.ShowWindow(GlobalSettings.EWindow.Retail));
        }
    }
}
