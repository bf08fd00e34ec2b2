/*
 * Edits the high and low limits of a manual trade setting in one of three modes: absolute values,
 * a percent of the consensus, or a percent of the previous figure. The constructor copies the
 * given settings into bindable properties, or starts from a new settings object when given null.
 * It then derives the unit display text and recomputes the percent-based limits. Each percent
 * property recomputes its limit as base + base * percent, so the percent is a fraction. OKCommand
 * validates only the selected mode, writes the result back into the same settings object, and then
 * calls CloseAction.
 */
namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel 
{
   public class ManualSettingsVM : ViewModelBase 
   {
      private Interfaces.EconomicCalendar.ECEventTradeManualSettings _settings;

      /// <summary>
      /// Backing fields for the display properties; assigning them directly skips change
      /// notification.
      /// </summary>
      public string _displayConsensus;
      public string _displayPrevious;
      public string _unitPrefix;
      public string _unitSuffix;

      private Interfaces.EconomicCalendar.ECManualTradeOn _selectedManualTradeOn;

      /// <summary>
      /// Each Entered field holds the text as typed, and the double beside it holds the value of
      /// the last text that parsed.
      /// </summary>
      private string _manualHighEntered;
      private double _manualHigh;

      private string _manualLowEntered;
      private double _manualLow;

      /// <summary>
      /// Percent fields are fractions applied to the consensus or previous base; the matching limit
      /// fields hold the results.
      /// </summary>
      private double _consensusPercentHigh;
      private double _consensusHigh;

      private double _consensusPercentLow;
      private double _consensusLow;

      private double _previousPercentHigh;
      private double _previousHigh;

      private double _previousPercentLow;
      private double _previousLow;

      private System.Windows.Input.ICommand _OKCommand;

      public ManualSettingsVM(Interfaces.EconomicCalendar.ECEventTradeManualSettings settings) 
      {
         _settings = settings;

         // With no settings a fresh object is used and the mode fields keep their defaults;
         // otherwise SetSettings copies the stored mode and limits first.
         if (_settings == null) 
         {
            _settings = new Interfaces.EconomicCalendar.ECEventTradeManualSettings();
         }
         else 
         {
            SetSettings();
         }

         DisplayConsensus = _settings.ConsensusDisplay;
         DisplayPrevious = _settings.PreviousDisplay;

         // An empty DisplayPot puts DisplayUnit after the number with no prefix; otherwise
         // DisplayUnit becomes the prefix and DisplayPot the suffix.
         if (string.IsNullOrEmpty(_settings.DisplayPot)) 
         {
            UnitPrefix = string.Empty;
            UnitSuffix = _settings.DisplayUnit;
         }
         else 
         {
            UnitPrefix = _settings.DisplayUnit;
            UnitSuffix = _settings.DisplayPot;
         }

         // Recomputing here replaces any loaded limit whenever the base exists: with consensus 2.0
         // and a stored percent of 0, ConsensusHigh becomes 2.0 even if GeneralHigh held something
         // else. Limits for modes that were not loaded start at the base itself.
         UpdateConsensusHigh();
         UpdateConsensusLow();

         UpdatePreviousHigh();
         UpdatePreviousLow();

         // The single-argument constructor leaves OK always enabled; validation happens inside
         // okCommand.
         OKCommand = new Command.DelegateCommand(okCommand);
      }

      public Interfaces.EconomicCalendar.ECEventTradeManualSettings ManualSettings 
      {
         get { return _settings; }
      }

      /// <summary>
      /// Must be set before OK can succeed, since okCommand invokes it without a null check.
      /// </summary>
      public System.Action CloseAction { get; set; }

      public string DisplayConsensus
      {
         get
         {
            return _displayConsensus;
         }
         set
         {
            if (_displayConsensus != value)
            {
               _displayConsensus = value;
               OnPropertyChanged("DisplayConsensus");
            }
         }
      }

      public string DisplayPrevious
      {
         get
         {
            return _displayPrevious;
         }
         set
         {
            if (_displayPrevious != value)
            {
               _displayPrevious = value;
               OnPropertyChanged("DisplayPrevious");
            }
         }
      }

      public string UnitPrefix 
      {
         get { return _unitPrefix; }
         set
         {
            if (_unitPrefix != value)
            {
               _unitPrefix = value;
               OnPropertyChanged("UnitPrefix");
            }
         }
      }

      public string UnitSuffix 
      {
         get { return _unitSuffix; }
         set
         {
            if (_unitSuffix != value)
            {
               _unitSuffix = value;
               OnPropertyChanged("UnitSuffix");
            }
         }
      }

      /// <summary>
      /// Chooses which pair of limits isValid checks and SaveSettings writes.
      /// </summary>
      public Interfaces.EconomicCalendar.ECManualTradeOn SelectedManualTradeOn 
      {
         get { return _selectedManualTradeOn; }
         set
         {
            if (_selectedManualTradeOn != value)
            {
               _selectedManualTradeOn = value;
               OnPropertyChanged("SelectedManualTradeOn");
            }
         }
      }

      /// <summary>
      /// Text that fails to parse is still stored and shown, but ManualHigh keeps its last parsed
      /// value, and isValid later rejects the text. Parsing uses the current culture.
      /// </summary>
      public string ManualHighEntered
      {
         get
         {
            return _manualHighEntered;
         }
         set
         {
            if (_manualHighEntered != value)
            {
               _manualHighEntered = value;

               double checkingValue = 0;

               if (double.TryParse(value, out checkingValue))
               {
                  ManualHigh = checkingValue;
               }

               OnPropertyChanged("ManualHighEntered");
            }
         }
      }

      /// <summary>
      /// Kept in step with ManualHighEntered; Value mode saves this number.
      /// </summary>
      public double ManualHigh
      {
         get
         {
            return _manualHigh;
         }
         set
         {
            if (_manualHigh != value)
            {
               _manualHigh = value;
               OnPropertyChanged("ManualHigh");
            }
         }
      }

      /// <summary>
      /// Same handling as ManualHighEntered, for the low limit.
      /// </summary>
      public string ManualLowEntered
      {
         get
         {
            return _manualLowEntered;
         }
         set
         {
            if (_manualLowEntered != value)
            {
               _manualLowEntered = value;

               double checkingValue = 0;

               if (double.TryParse(value, out checkingValue))
               {
                  ManualLow = checkingValue;
               }

               OnPropertyChanged("ManualLowEntered");
            }
         }
      }

      public double ManualLow
      {
         get
         {
            return _manualLow;
         }
         set
         {
            if (_manualLow != value)
            {
               _manualLow = value;
               OnPropertyChanged("ManualLow");
            }
         }
      }

      /// <summary>
      /// Changing the percent recomputes ConsensusHigh: consensus 200 and 0.05 give 210.
      /// </summary>
      public double ConsensusPercentHigh
      {
         get
         {
            return _consensusPercentHigh;
         }
         set
         {
            if (_consensusPercentHigh != value)
            {
               _consensusPercentHigh = value;

               UpdateConsensusHigh();

               OnPropertyChanged("ConsensusPercentHigh");
            }
         }
      }

      /// <summary>
      /// Setting this directly does not update the percent, so the next percent change or recompute
      /// overwrites it.
      /// </summary>
      public double ConsensusHigh
      {
         get
         {
            return _consensusHigh;
         }
         set
         {
            if (_consensusHigh != value)
            {
               _consensusHigh = value;

               OnPropertyChanged("ConsensusHigh");
            }
         }
      }

      /// <summary>
      /// Recomputes ConsensusLow: consensus 200 and -0.05 give 190.
      /// </summary>
      public double ConsensusPercentLow
      {
         get
         {
            return _consensusPercentLow;
         }
         set
         {
            if (_consensusPercentLow != value)
            {
               _consensusPercentLow = value;

               UpdateConsensusLow();

               OnPropertyChanged("ConsensusPercentLow");
            }
         }
      }

      public double ConsensusLow
      {
         get
         {
            return _consensusLow;
         }
         set
         {
            if (_consensusLow != value)
            {
               _consensusLow = value;

               OnPropertyChanged("ConsensusLow");
            }
         }
      }

      /// <summary>
      /// Changing the percent recomputes PreviousHigh from the previous figure in the same way.
      /// </summary>
      public double PreviousPercentHigh
      {
         get
         {
            return _previousPercentHigh;
         }
         set
         {
            if (_previousPercentHigh != value)
            {
               _previousPercentHigh = value;

               UpdatePreviousHigh();

               OnPropertyChanged("PreviousPercentHigh");
            }
         }
      }

      public double PreviousHigh
      {
         get
         {
            return _previousHigh;
         }
         set
         {
            if (_previousHigh != value)
            {
               _previousHigh = value;

               OnPropertyChanged("PreviousHigh");
            }
         }
      }

      public double PreviousPercentLow
      {
         get
         {
            return _previousPercentLow;
         }
         set
         {
            if (_previousPercentLow != value)
            {
               _previousPercentLow = value;

               UpdatePreviousLow();

               OnPropertyChanged("PreviousPercentLow");
            }
         }
      }

      public double PreviousLow
      {
         get
         {
            return _previousLow;
         }
         set
         {
            if (_previousLow != value)
            {
               _previousLow = value;

               OnPropertyChanged("PreviousLow");
            }
         }
      }

      public System.Windows.Input.ICommand OKCommand
      {
         get { return _OKCommand; }
         set
         {
            // Equals on the command object avoids a notification when the same instance is
            // assigned again.
            if (Equals(value, _OKCommand)) 
               return;

            _OKCommand = value;

            OnPropertyChanged("OKCommand");
         }
      }

      /// <summary>
      /// Settings are written and the view closed only when the current mode validates; otherwise
      /// the user has already seen a warning.
      /// </summary>
      void okCommand(object o) 
      {
         if (isValid()) 
         {
            SaveSettings();
            CloseAction.Invoke();
         }
      }


      /// <summary>
      /// Returns false after showing a modal warning. Value mode needs both texts to parse and high
      /// strictly above low, so equal limits are rejected. Percent modes only compare the derived
      /// limits, and any other mode passes.
      /// </summary>
      bool isValid() 
      {
         if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.Value) 
         {
            double tmpDouble = 0;

            // The texts are parsed again because ManualHigh and ManualLow may still hold older
            // values while the text is invalid.
            if (!double.TryParse(ManualHighEntered, out tmpDouble) ||
                !double.TryParse(ManualLowEntered, out tmpDouble)) 
            {

               System.Windows.MessageBox.Show("Incorrect values", "Warning", System.Windows.MessageBoxButton.OK);
               return false;
            }
            if (ManualHigh <= ManualLow) 
            {
               System.Windows.MessageBox.Show("Values shouldn't be reversed", "Warning", System.Windows.MessageBoxButton.OK);
               return false;
            }
        
         } 
         else if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.PercentOfConsensus)
         {
            if (ConsensusHigh <= ConsensusLow) 
            {
               System.Windows.MessageBox.Show("Values shouldn't be reversed", "Warning", System.Windows.MessageBoxButton.OK);
               return false;
            }
         } 
         else if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.PercentOfPrevious)
         {
            if (PreviousHigh <= PreviousLow)
            {
               System.Windows.MessageBox.Show("Values shouldn't be reversed", "Warning", System.Windows.MessageBoxButton.OK);
               return false;
            }
         }


         return true;
      }

      /// <summary>
      /// Without a consensus the limit is left as loaded. The percent scales with the base's sign:
      /// consensus -2 and 0.1 give -2.2, below the base.
      /// </summary>
      private void UpdateConsensusHigh()
      {
         if (!_settings.Consensus.HasValue)
            return;

         double consensus = _settings.Consensus.Value;

         ConsensusHigh = consensus + (consensus*ConsensusPercentHigh);
      }

      private void UpdateConsensusLow()
      {
         if (!_settings.Consensus.HasValue)
            return;

         double consensus = _settings.Consensus.Value;

         ConsensusLow = consensus + (consensus * ConsensusPercentLow);
      }

      /// <summary>
      /// Same rule for the previous figure: previous 50 and 0.2 give 60; without a previous figure
      /// the limit is left as loaded.
      /// </summary>
      private void UpdatePreviousHigh()
      {
         if (!_settings.Previous.HasValue)
            return;

         double previous = _settings.Previous.Value;

         PreviousHigh = previous + (previous * PreviousPercentHigh);
      }


      private void UpdatePreviousLow() 
      {
         if (!_settings.Previous.HasValue)
            return;

         double previous = _settings.Previous.Value;

         PreviousLow = previous + (previous * PreviousPercentLow);
      }


      /// <summary>
      /// Called only from the constructor, with non-null settings. Each limit is assigned before
      /// its percent, so a percent other than 0 recomputes the limit when the base exists and
      /// replaces the stored value. Missing percents load as 0.
      /// </summary>
      void SetSettings() 
      {
         SelectedManualTradeOn = _settings.ManualTradeType;

         if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.Value)
         {
            ManualHigh = _settings.GeneralHigh;
            ManualLow = _settings.GeneralLow;

            ManualHighEntered = _settings.GeneralHigh.ToString();
            ManualLowEntered = _settings.GeneralLow.ToString();
         }
         else if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.PercentOfConsensus)
         {
            ConsensusHigh = _settings.GeneralHigh;
            ConsensusPercentHigh = _settings.PercentHigh.HasValue ? _settings.PercentHigh.Value : 0;
            ConsensusLow = _settings.GeneralLow;
            ConsensusPercentLow = _settings.PercentLow.HasValue ? _settings.PercentLow.Value : 0;
         }
         else if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.PercentOfPrevious)
         {
            PreviousHigh = _settings.GeneralHigh;
            PreviousPercentHigh = _settings.PercentHigh.HasValue ? _settings.PercentHigh.Value : 0;
            PreviousLow = _settings.GeneralLow;
            PreviousPercentLow = _settings.PercentLow.HasValue ? _settings.PercentLow.Value : 0;
         }
      }

      /// <summary>
      /// GeneralHigh and GeneralLow hold the absolute limits in every mode. In Value mode,
      /// PercentHigh and PercentLow are left as they were.
      /// </summary>
      void SaveSettings() 
      {
         // Writes into the object passed to the constructor, which ManualSettings also returns;
         // limits entered for modes not selected are dropped.
         _settings.ManualTradeType = SelectedManualTradeOn;

         if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.Value)
         {
            _settings.GeneralHigh = ManualHigh;
            _settings.GeneralLow = ManualLow;
         }
         else if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.PercentOfConsensus)
         {
            _settings.GeneralHigh = ConsensusHigh;
            _settings.PercentHigh = ConsensusPercentHigh;
            _settings.GeneralLow = ConsensusLow;
            _settings.PercentLow = ConsensusPercentLow;
         }
         else if (SelectedManualTradeOn == Interfaces.EconomicCalendar.ECManualTradeOn.PercentOfPrevious)
         {
            _settings.GeneralHigh = PreviousHigh;
            _settings.PercentHigh = PreviousPercentHigh;
            _settings.GeneralLow = PreviousLow;
            _settings.PercentLow = PreviousPercentLow;
         }
      }
   }
}
