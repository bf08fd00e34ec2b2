/*
 * Wraps an account for a selectable list. The class derives from AccountParams, copies each listed
 * property of the given account into itself, and adds an IsSelected flag that raises change
 * notification.
 */
namespace LORRIRIA.EconomicCalendar.Presentation.ViewModel {
   public class SelectableBrokerVM : Interfaces.AccountParams {

      /// <summary>
      /// The copy is taken once, so later changes to accParams are not seen; a null accParams
      /// throws NullReferenceException.
      /// </summary>
      public SelectableBrokerVM(Interfaces.AccountParams accParams) {
         base.AccountID = accParams.AccountID;
         base.AccountInfo = accParams.AccountInfo;
         base.Balance = accParams.Balance;
         base.BrokerName = accParams.BrokerName;
         base.ConfigFilePath = accParams.ConfigFilePath;
         base.Host = accParams.Host;
         base.IsActive = accParams.IsActive;
         base.IsConnected = accParams.IsConnected;
         base.IsDefault = accParams.IsDefault;
         base.IsDemo = accParams.IsDemo;
         base.IsManually = accParams.IsManually;
         base.Name = accParams.Name;
         base.Password = accParams.Password;
         base.Port = accParams.Port;
         base.ServerName = accParams.ServerName;
         base.UseCurrentAPIImplementation = accParams.UseCurrentAPIImplementation;
         base.User = accParams.User;
         base.UserName = accParams.UserName;
      }

      private bool _isSelected;
      public bool IsSelected {
         get { return _isSelected; }
         set {
            // Notification is raised only when the value actually changes.
            if (_isSelected != value) {
               _isSelected = value;
               OnPropertyChanged("IsSelected");
            }
         }
      }
      
   }
} 
