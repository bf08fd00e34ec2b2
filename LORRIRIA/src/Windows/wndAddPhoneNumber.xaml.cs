/*
 * Lets the user pick a messaging carrier from a grouped drop-down and type a phone number, or pick
 * the entry with no domain and type a whole SMS e-mail address, and from that builds the address
 * messages will be sent to. The constructor loads a hard-coded carrier list into a grouped view.
 * Picking an item sets _customMode, which decides which keystrokes the text box accepts and how
 * GetEmail and GetPhone read its text. On OK, GetEmail validates and composes the address, and a
 * verification dialog is shown modally with the phone part. Only if that dialog returns true is
 * PhoneEmail set and this dialog closed with a true result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Interaction logic for wndAddPhoneNumber.xaml
    /// </summary>
    public partial class wndAddPhoneNumber : Window
    {

        #region -- fields --
        /// <summary>
        /// True when the selected carrier has an empty Domain, so the text box holds a complete
        /// e-mail address; false means it holds digits that GetEmail joins to the carrier's domain
        /// part. Only setMode writes it, and the input filter, GetEmail and GetPhone read it. It
        /// starts false, so phone-number rules apply until a selection change switches it.
        /// </summary>
        private bool _customMode;

        #endregion

        #region -- constructor --
        /// <summary>
        /// Builds the grouped carrier source for the combo box. No carrier is picked here, so the
        /// window opens in phone-number mode with an empty text box.
        /// </summary>
        public wndAddPhoneNumber()
        {
            // Must run first: it creates cbxCarries and the other named controls from the XAML,
            // and they are null until it has run, so the ItemsSource assignment below depends on
            // it.
            InitializeComponent();

            //build a ListCollectionView and create grouping
            ListCollectionView _view = new ListCollectionView(getCarriers());
            // Groups by each CarrierDomain's Category string. With no sort descriptions, groups
            // appear in the order their categories first occur in the list, and items keep list
            // order within each group. The empty Category of the "Not Listed" entry gives it a
            // group of its own, ahead of the others.
            _view.GroupDescriptions.Add(new PropertyGroupDescription("Category"));
            // The combo box is bound to the view rather than to the raw list so that the grouping
            // applies; how items and group headers are drawn comes from the combo box's templates.
            cbxCarries.ItemsSource = _view; 
        }
        #endregion

        #region -- properties --

        /// <summary>
        /// The address the caller reads after ShowDialog returns true. It is assigned in one place,
        /// just before DialogResult is set to true, so after a cancel or a failed verification it
        /// is still null.
        /// </summary>
        public string PhoneEmail { get; private set; }

        #endregion

        #region -- event handlers --
        /// <summary>
        /// Runs validation, then verification, then closes. Any failure returns early and leaves
        /// the dialog open with the text box unchanged, so the user can correct the input and press
        /// OK again.
        /// </summary>
        private void btnOK_OnClick(object sender, RoutedEventArgs e)
        {
            var _email = GetEmail();
           
            // An empty result stops here. Besides the cases GetEmail reports, this also happens
            // without any message in phone mode when no carrier is selected, or when the selected
            // Domain has no "@" after its first character.
            if (string.IsNullOrEmpty(_email)) return;

            //verify sms email address
            var _dlg = new wndVerifyPhone();
            // The verification dialog receives GetPhone(), not the full address. In phone mode
            // that is the typed digits; in e-mail mode it is the text before the first "@".
            _dlg.SetEmail(GetPhone());
            // Setting Owner ties the verification window to this one, keeping it above this window
            // and minimizing it together with it while it is modal.
            _dlg.Owner = this;
            // ShowDialog blocks until the verification window closes and returns that window's
            // DialogResult as a nullable bool.
            var _result = _dlg.ShowDialog();

            // Null (closed without a result) and false both count as not verified. This dialog
            // stays open and PhoneEmail keeps its earlier value.
            if (!_result.HasValue || !_result.Value) return;
      
            // Assigned before DialogResult so that the value is already in place when the caller's
            // ShowDialog returns true.
            PhoneEmail = _email;
            // Setting DialogResult closes this window and becomes the return value of the caller's
            // ShowDialog. WPF throws InvalidOperationException here if the window was opened with
            // Show instead of ShowDialog, so callers must open it modally.
            DialogResult = true;
        }

        /// <summary>
        /// Closes the dialog with a false result without touching PhoneEmail, which therefore stays
        /// null for the caller.
        /// </summary>
        private void btnCancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Closes the window at once; the caller's ShowDialog returns false.
            DialogResult = false;
        }

        /// <summary>
        /// Switches the text box between phone-number mode and e-mail mode to match the picked
        /// carrier. Each handled selection ends in setMode, which empties the text box, so changing
        /// carriers discards what was typed even when the mode stays the same.
        /// </summary>
        private void cbxCarries_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedItem is null when the selection is cleared, and the as-cast also yields null
            // for any item that is not a CarrierDomain. In both cases the mode is left as it was.
            var _cd = cbxCarries.SelectedItem as CarrierDomain; 
            if (_cd != null)
            {
                // An empty or null Domain marks the "Not Listed" kind of entry. With no domain to
                // append, the user has to type the whole SMS e-mail address.
                if (string.IsNullOrEmpty(_cd.Domain))
                {
                    // E-mail mode: the digit filter turns off and GetEmail will use the text as
                    // typed.
                    setMode(true); 
                }
                else
                {
                    // A carrier that has a Domain: the user types digits only, and GetEmail
                    // appends the part of the domain from its "@".
                    setMode(false);
                }
            }
        }

        /// <summary>
        /// Filters typed text before it reaches the text box, and does so only in phone mode.
        /// </summary>
        private void tbxPhoneNumber_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The inner if below is the body of this one. In e-mail mode every character is let
            // through, and checking waits for IsValidEmail when OK is pressed.
            if (!_customMode)
            if (!ContainsDigitsOnly(e.Text))
            {
                // Marking the event handled discards the typed text. ContainsDigitsOnly accepts
                // only ASCII 0 to 9, so letters, spaces, "+" and "-" are all rejected. GetEmail
                // checks the whole text again on OK, which covers text that did not arrive through
                // a typing event.
                e.Handled = true;
            }
        }
        #endregion

        #region -- private methods --

        /// <summary>
        /// Builds a new list on every call; the constructor calls it once. Carrier is the label
        /// shown and Category is the group key. Domain is an address template, and GetEmail uses
        /// only the text from its first "@" onward. The placeholder before the "@" is discarded, so
        /// its wording has no effect.
        /// </summary>
        private List<CarrierDomain> getCarriers()
        {
            // Filled in display order; that order decides both the group order and the item order
            // inside each group.
            List<CarrierDomain> _carriers = new List<CarrierDomain>();
            // Sentinel entry. Its empty Domain is what switches the dialog into e-mail mode in
            // cbxCarries_SelectionChanged, and its empty Category gives it its own first group.
            _carriers.Add(new CarrierDomain() { Carrier = "Not Listed", Domain = "", Category = "" });
            // Category strings act as group keys and must match exactly, character for character,
            // or a new group is started. Entries that share a Carrier label still show as separate
            // items.
            _carriers.Add(new CarrierDomain() {Carrier = "3 River Wireless", Domain = "10digitphonenumber@sms.3rivers.net", Category = "US & Canadian Carriers"});
            _carriers.Add(new CarrierDomain() { Carrier = "3 River Wireless", Domain = "10digitphonenumber@sms.3rivers.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "ACS Wireless", Domain = "10digitphonenumber@paging.acswireless.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Alaska Communications", Domain = "10digitphonenumber@msg.acsalaska.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Allied Wireless", Domain = "10digitphonenumber@sms.alltelwireless.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Alltel", Domain = "10digitphonenumber@message.alltel.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Ameritech", Domain = "10digitphonenumber@paging.acswireless.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Assurance Wireless", Domain = "10digitphonenumber@vmobl.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "AT&T", Domain = "10digitphonenumber@txt.att.net ", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell Canada", Domain = "10digitphonenumber@txt.bellmobility.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell Canada", Domain = "10digitphonenumber@bellmobility.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell Mobility (Canada)", Domain = "10digitphonenumber@txt.bell.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell Mobility", Domain = "10digitphonenumber@txt.bellmobility.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bluesky Communications", Domain = "10digitphonenumber@psms.bluesky.as", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Blue Sky Frog", Domain = "10digitphonenumber@blueskyfrog.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bluegrass Cellular", Domain = "10digitphonenumber@sms.bluecell.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Boost Mobile", Domain = "10digitphonenumber@myboostmobile.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "BPL Mobile", Domain = "10digitphonenumber@bplmobile.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "C Spire Wireless", Domain = "10digitphonenumber@cspire1.com ", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Carolina West Wireless", Domain = "10digit10digitnumber@cwwsms.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellcom", Domain = "10digitphonenumber@cellcom.quiktxt.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One", Domain = "10digitphonenumber@mobile.celloneusa.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular South", Domain = "10digitphonenumber@csouth1.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Centennial Wireless", Domain = "10digitphonenumber@cwemail.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "CenturyTel", Domain = "10digitphonenumber@messaging.centurytel.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Chat Mobility", Domain = "10digitphonenumber@mail.msgsender.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Chariton Valley Wireless", Domain = "10digitphonenumber@sms.cvalley.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cincinnati Bell", Domain = "10digitphonenumber@gocbw.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cingular (Now AT&T)", Domain = "10digitphonenumber@txt.att.net ", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cingular (Postpaid)", Domain = "10digitphonenumber@cingular.com ", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Clearnet", Domain = "10digitphonenumber@msg.clearnet.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cleartalk", Domain = "10digitphonenumber@sms.cleartalk.us", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Comcast", Domain = "10digitphonenumber@comcastpcs.textmsg.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Consumer Cellular", Domain = "10digitphonenumber@cingularme.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Corr Wireless Communications", Domain = "10digitphonenumber@corrwireless.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cricket", Domain = "10digitphonenumber@sms.mycricket.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Dobson", Domain = "10digitphonenumber@mobile.dobson.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "DTC", Domain = "10digitphonenumber@sms.advantagecell.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Edge Wireless", Domain = "10digitphonenumber@sms.edgewireless.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Element Mobile", Domain = "10digitphonenumber@SMS.elementmobile.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Esendex", Domain = "10digitphonenumber@echoemail.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Fido", Domain = "10digitphonenumber@fido.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "General Communications Inc", Domain = "10digitphonenumber@mobile.gci.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Golden State Cellular", Domain = "10digitphonenumber@gscsms.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Golden Telecom", Domain = "10digitphonenumber@sms.goldentele.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Greatcall", Domain = "10digitphonenumber@vtxt.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Hawaiian Telcom Wireless", Domain = "10digitphonenumber@hawaii.sprintpcs.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Helio", Domain = "10digitphonenumber@messaging.sprintpcs.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Houston Cellular", Domain = "10digitphonenumber@text.houstoncellular.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "I-wireless (Sprint PCS)", Domain = "10digitphonenumber@iwirelesshometext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "I wireless (T-Mobile)", Domain = "10digitphonenumber@iwspcs.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Idea Cellular", Domain = "10digitphonenumber@ideacellular.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Illinois Valley Cellular", Domain = "10digitphonenumber@ivctext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Inland Cellular Telephone", Domain = "10digitphonenumber@inlandlink.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Kajeet", Domain = "10digitphonenumber@mobile.kajeet.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "LongLines", Domain = "10digitphonenumber@text.longlines.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "MCI", Domain = "10digitphonenumber@pagemci.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Metrocall", Domain = "10digitpagernumber@page.metrocall.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Metrocall 2-way", Domain = "10digitpagernumber@my2way.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Metro PCS", Domain = "10digitphonenumber@mymetropcs.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Microcell", Domain = "10digitphonenumber@fido.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Midwest Wireless", Domain = "10digitphonenumber@clearlydigital.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobilcomm", Domain = "10digitphonenumber@mobilecomm.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "MTS", Domain = "10digitphonenumber@text.mtsmobility.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Nextech", Domain = "10digitphonenumber@sms.ntwls.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Nextel", Domain = "10digitphonenumber@messaging.nextel.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "OnlineBeep", Domain = "10digitphonenumber@onlinebeep.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Page Plus Cellular (Verizon MVNO)", Domain = "10digitphonenumber@vtext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "PCS One", Domain = "10digitphonenumber@pcsone.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Pioneer Cellular", Domain = "10digitphonenumber@zsend.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Pocket Wireless", Domain = "10digitphonenumber@sms.pocket.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "President's Choice", Domain = "10digitphonenumber@txt.bell.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Public Service Cellular", Domain = "10digitphonenumber@sms.pscel.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Qwest", Domain = "10digitphonenumber@qwestmp.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Qwest Wireless", Domain = "10digitphonenumber@qwestmp.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Rogers AT&T Wireless", Domain = "10digitphonenumber@pcs.rogers.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Rogers Canada", Domain = "10digitphonenumber@pcs.rogers.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Satellink", Domain = "10digitpagernumber.pageme@satellink.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Simple Mobile", Domain = "10digitphonenumber@smtext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "South Central Communications", Domain = "10digitphonenumber@rinasms.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Southernlinc", Domain = "10digitphonenumber@page.southernlinc.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Southwestern Bell", Domain = "10digitphonenumber@email.swbw.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Sprint", Domain = "10digitphonenumber@messaging.sprintpcs.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Sumcom", Domain = "10digitphonenumber@tms.suncom.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Surewest Communicaitons", Domain = "10digitphonenumber@mobile.surewest.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "T-Mobile", Domain = "10digitphonenumber@tmomail.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Telus", Domain = "10digitphonenumber@msg.telus.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Tracfone", Domain = "10digitphonenumber@txt.att.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Triton", Domain = "10digitphonenumber@tms.suncom.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Unicel", Domain = "10digitphonenumber@utext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "US Cellular", Domain = "10digitphonenumber@email.uscc.net ", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Solo Mobile", Domain = "10digitphonenumber@txt.bell.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Sprint", Domain = "10digitphonenumber@messaging.sprintpcs.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Sumcom", Domain = "10digitphonenumber@tms.suncom.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Surewest Communicaitons", Domain = "10digitphonenumber@mobile.surewest.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "T-Mobile", Domain = "10digitphonenumber@tmomail.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Teleflip", Domain = "10digitphonenumber@teleflip.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Telus", Domain = "10digitphonenumber@msg.telus.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Ting", Domain = "10digitphonenumber@message.ting.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Triton", Domain = "10digitphonenumber@tms.suncom.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Unicel", Domain = "10digitphonenumber@utext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Union Wireless", Domain = "10digitphonenumber@union-tel.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "US Cellular", Domain = "10digitphonenumber@email.uscc.net ", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "US West", Domain = "10digitphonenumber@uswestdatamail.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "USA Mobility", Domain = "10digitphonenumber@usamobility.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Verizon", Domain = "10digitphonenumber@vtext.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Viaero", Domain = "10digitphonenumber@viaerosms.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Virgin Mobile", Domain = "10digitphonenumber@vmobl.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Virgin Mobile Canada", Domain = "10digitphonenumber@vmobile.ca", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Voyager Mobile", Domain = "10digitphonenumber@text.voyagermobile.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "West Central Wireless", Domain = "10digitphonenumber@sms.wcc.net", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Western Wireless", Domain = "10digitphonenumber@cellularonewest.com", Category = "US & Canadian Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "XIT Communications", Domain = "10digitphonenumber@sms.xit.net", Category = "US & Canadian Carriers" });
            // First entry of the second category. For these entries GetEmail still puts the typed
            // digits in front of the domain part and adds or removes no country code, so the user
            // must type the number in the form that domain expects.
            _carriers.Add(new CarrierDomain() { Carrier = "Chennai RPG Cellular", Domain = "phonenumber@rpgmail.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Chennai Skycell / Airtel", Domain = "phonenumber@airtelchennai.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Comviq", Domain = "number@sms.comviq.se", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Delhi Aritel", Domain = "phonenumber@airtelmail.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Delhi Hutch", Domain = "phonenumber@delhi.hutch.co.in", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "DT T-Mobile", Domain = "phonenumber@t-mobile-sms.de", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Dutchtone / Orange-NL", Domain = "phonenumber@sms.orange.nl", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "EMT", Domain = "phonenumber@sms.emt.ee", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Escotel", Domain = "phonenumber@escotelmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "German T-Mobile", Domain = "number@t-mobile-sms.de", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Goa BPLMobil", Domain = "phonenumber@bplmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Golden Telecom", Domain = "phonenumber@sms.goldentele.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Gujarat Celforce", Domain = "phonenumber@celforce.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "JSM Tele-Page", Domain = "pinnumber@jsmtel.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Kerala Escotel", Domain = "phonenumber@escotelmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Kolkata Airtel", Domain = "phonenumber@airtelkol.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Kyivstar", Domain = "number@smsmail.lmt.lv", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Lauttamus Communication", Domain = "pagernumber@e-page.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "LMT", Domain = "phonenumber@smsmail.lmt.lv", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Maharashtra BPL Mobile", Domain = "phonenumber@bplmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Maharashtra Idea Cellular", Domain = "phonenumber@ideacellular.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Manitoba Telecom Systems", Domain = "phonenumber@text.mtsmobility.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Meteor", Domain = "phonenumber@mymeteor.ie", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "MiWorld", Domain = "phonenumber@m1.com.sg", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobileone", Domain = "phonenumber@m1.com.sg", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobilfone", Domain = "phonenumber@page.mobilfone.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobility Bermuda", Domain = "phonenumber@ml.bm", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobistar Belgium", Domain = "phonenumber@mobistar.be", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobitel Tanzania", Domain = "phonenumber@sms.co.tz", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobtel Srbija", Domain = "phonenumber@mobtel.co.yu", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Movistar", Domain = "number@correo.movistar.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mumbai BPL Mobile", Domain = "phonenumber@bplmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Netcom", Domain = "phonenumber@sms.netcom.no", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Ntelos", Domain = "number@pcs.ntelos.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "O2", Domain = "name@o2.co.uk", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "O2", Domain = "number@o2imail.co.uk", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "O2 (M-mail)", Domain = "number@mmail.co.uk", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "One Connect Austria", Domain = "phonenumber@onemail.at", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "OnlineBeep", Domain = "10digitphonenumber@onlinebeep.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Optus Mobile", Domain = "phonenumber@optusmobile.com.au", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Orange", Domain = "phonenumber@orange.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Orange Mumbai", Domain = "phonenumber@orangemail.co.in", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Orange  NL / Dutchtone", Domain = "phonenumber@sms.orange.nl", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Oskar", Domain = "phonenumber@mujoskar.cz", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "P&T Luxembourg", Domain = "phonenumber@sms.luxgsm.lu", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Personal Communication", Domain = "sms@pcom.ru (put the number in the subject line)", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Pondicherry BPL Mobile", Domain = "phonenumber@bplmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Primtel", Domain = "phonenumber@sms.primtel.ru", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Safaricom", Domain = "phonenumber@safaricomsms.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Satelindo GSM", Domain = "phonenumber@satelindogsm.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "SCS-900", Domain = "phonenumber@scs-900.ru", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "SFR France", Domain = "phonenumber@sfr.fr", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Simple Freedom", Domain = "phonenumber@text.simplefreedom.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Smart Telecom", Domain = "phonenumber@mysmart.mymobile.ph", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Southern LINC", Domain = "10digitphonenumber@page.southernlinc.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Sunrise Mobile", Domain = "phonenumber@mysunrise.ch", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Sunrise Mobile", Domain = "10digitphonenumber@swmsg.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Surewest Communications", Domain = "phonenumber@freesurf.ch", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Swisscom", Domain = "phonenumber@bluewin.ch", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "T-Mobile Austria", Domain = "phonenumber@sms.t-mobile.at", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "T-Mobile Germany", Domain = "phonenumber@t-d1-sms.de", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "T-Mobile UK", Domain = "phonenumber@t-mobile.uk.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Tamil Nadu BPL Mobile", Domain = "phonenumber@bplmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Tele2 Latvia", Domain = "phonenumber@sms.tele2.lv", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Telefonica Movistar", Domain = "phonenumber@movistar.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Telenor", Domain = "phonenumber@mobilpost.no", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Teletouch", Domain = "10digitpagernumber@pageme.teletouch.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Telia Denmark", Domain = "phonenumber@gsm1800.telia.dk", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "TIM", Domain = "10digitphonenumber@timnet.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "TSR Wireless", Domain = "pagernumber@alphame.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "UMC", Domain = "phonenumber@sms.umc.com.ua", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Uraltel", Domain = "phonenumber@sms.uraltel.ru", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Uttar Pradesh Escotel", Domain = "phonenumber@escotelmobile.com", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Vessotel", Domain = "phonenumber@pager.irkutsk.ru", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Vodafone Italy", Domain = "number@sms.vodafone.it", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Vodafone Japan", Domain = "phonenumber@c.vodafone.ne.jp", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Vodafone Japan", Domain = "phonenumber@h.vodafone.ne.jp", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Vodafone Japan", Domain = "phonenumber@t.vodafone.ne.jp", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Vodafone UK", Domain = "phonenumber@vodafone.net", Category = "International Carriers" });
            _carriers.Add(new CarrierDomain() { Carrier = "Wyndtell", Domain = "number@wyndtell.com", Category = "International Carriers" });
            // First entry of the third and last category. These entries are listed and selectable
            // like all the others, and nothing in this class treats them differently.
            _carriers.Add(new CarrierDomain() { Carrier = "Advantage Communications", Domain = "10digitpagernumber@advantagepaging.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Airtouch Pagers", Domain = "10digitpagernumber@myairmail.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "AlphaNow", Domain = "pin@alphanow.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Ameritech Paging", Domain = "10digitpagernumber@paging.acswireless.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "American Messaging", Domain = "10digitpagernumber@page.americanmessaging.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Ameritech Clearpath", Domain = "10digitpagernumber@clearpath.acswireless.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Arch Pagers (PageNet)", Domain = "10digitpagernumber@archwireless.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "AT&T", Domain = "10digitphonenumber@mobile.att.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "AT&T Free2Go", Domain = "10digitphonenumber@mmode.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "AT&T PCS", Domain = "10digitphonenumber@mobile.att.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "AT&T Pocketnet PCS", Domain = "10digitphonenumber@dpcs.mobile.att.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Beepwear", Domain = "10digitphonenumber@beepwear.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell Atlantic", Domain = "10digitphonenumber@message.bam.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell South", Domain = "10digitphonenumber@wireless.bellsouth.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell South (Blackberry)", Domain = "10digitphonenumber@bellsouthtips.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Bell South Mobility", Domain = "10digitphonenumber@blsdcs.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One (East Coast)", Domain = "10digitphonenumber@phone.cellone.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One (South West)", Domain = "10digitphonenumber@swmsg.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One", Domain = "10digitphonenumber@cellularone.txtmsg.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One", Domain = "10digitphonenumber@cellularone.textmsg.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One", Domain = "10digitphonenumber@cell1.textmsg.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One", Domain = "10digitphonenumber@sbcemail.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cellular One (West)", Domain = "10digitphonenumber@mycellone.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Central Vermont Communications", Domain = "10digitpagernumber@cvcpaging.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cingular", Domain = "10digitphonenumber@cingularme.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Communication Specialists", Domain = "7digitpin@pageme.comspeco.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Cook Paging", Domain = "10digitpagernumber@cookmail.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Corr Wireless Communications", Domain = "10digitphonenumber@corrwireless.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Digi-Page / Page Kansas", Domain = "10digitpagernumber@page.hit.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Galaxy Corporation", Domain = "10digitpagernumber.epage@sendabeep.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "GCS Paging", Domain = "10digitpagernumber@webpager.us", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "GrayLink / Porta-Phone", Domain = "10digitpagernumber@epage.porta-phone.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "GTE", Domain = "10digitphonenumber@airmessage.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "GTE", Domain = "10digitphonenumber@gte.pagegate.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "GTE", Domain = "10digitphonenumber@messagealert.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Infopage Systems", Domain = "pinnumber@page.infopagesystems.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Indiana Paging Co", Domain = "10digitphonenumber@inlandlink.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "MCI", Domain = "10digitphonenumber@pagemci.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Metrocall", Domain = "10digitphonenumber@page.metrocall.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Mobilecom PA", Domain = "10digitphonenumber@page.mobilcom.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Morris Wireless", Domain = "10digitpagernumber@beepone.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Motient", Domain = "10digitphonenumber@isp.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Nextel", Domain = "10digitphonenumber@page.nextel.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Omnipoint", Domain = "10digitphonenumber@omnipointpcs.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Pacific Bell", Domain = "10digitphonenumber@pacbellpcs.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "PageMart", Domain = "7digitpinnumber@pagemart.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "PageMart Canada", Domain = "10digitpagernumber@pmcl.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "PageNet Canada", Domain = "10digitphonenumber@pagegate.pagenet.ca", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "PageOne Northwest", Domain = "10digitphonenumber@page1nw.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "PCS One", Domain = "10digitphonenumber@pcsone.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Powertel", Domain = "10digitphonenumber@voicestream.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Price Communications", Domain = "10digitphonenumber@mobilecell1se.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Primeco", Domain = "10digitphonenumber@email.uscc.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "ProPage", Domain = "7digitpagernumber@page.propage.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Qualcomm", Domain = "name@pager.qualcomm.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "RAM Page", Domain = "number@ram-page.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "SBC Ameritech Paging", Domain = "10digitpagernumber@paging.acswireless.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Skytel Pagers", Domain = "10digitphonenumber@email.skytel.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "ST Paging", Domain = "pin@page.stpaging.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Verizon Pagers", Domain = "10digitpagernumber@myairmail.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "Verizon PCS", Domain = "10digitphonenumber@myvzw.com", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "VoiceStream", Domain = "10digitphonenumber@voicestream.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "WebLink Wireless", Domain = "10digitphonenumber@@airmessage.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "WebLink Wireless", Domain = "10digitphonenumber@pagemart.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });
            _carriers.Add(new CarrierDomain() { Carrier = "West Central Wireless", Domain = "10digitphonenumber@sms.wcc.net", Category = "Old US & Canadian Carriers (Most Not In Use)" });

            // The returned List<T> raises no change notifications, so the view built on it in the
            // constructor would not pick up items added later.
            return _carriers;
        }

        /// <summary>
        /// Returns the address messages go to, or an empty string after telling the user what is
        /// wrong. In e-mail mode the text is returned as typed once MailAddress accepts it. In
        /// phone mode the digits are joined to the selected carrier's domain part.
        /// </summary>
        private string GetEmail()
        {
            // The empty string is the failure value that every early return hands back;
            // btnOK_OnClick tests for it with IsNullOrEmpty.
            string _sms_email = string.Empty;

            // The mode decides which rules apply to the same text box contents.
            if (_customMode)
            {
                // Checked before IsValidEmail so that an empty box gets a prompt to enter an
                // address instead of an invalid-address message.
                if (string.IsNullOrEmpty(tbxPhoneNumber.Text))
                {
                    MessageBox.Show("Please, enter e-mail address", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return _sms_email;
                }
                // Any text that MailAddress can parse passes, including forms with a display name.
                // The raw text, not the parsed address, is what gets returned.
                if (!IsValidEmail(tbxPhoneNumber.Text))
                {
                    MessageBox.Show(this, "Invalid e-mail address", "Validation", MessageBoxButton.OK, MessageBoxImage.Information);
                    return _sms_email;
                }

                // Returned exactly as typed; the carrier list plays no part in e-mail mode.
                _sms_email = tbxPhoneNumber.Text;
            }
            else
            {
                // Same order as in e-mail mode: prompt for empty input before the format check.
                if (string.IsNullOrEmpty(tbxPhoneNumber.Text))
                {
                    MessageBox.Show("Please, enter phone number", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return _sms_email;
                }
                // Checks the whole text again, because the keystroke filter only sees typed input.
                // The empty test above has to come first: ContainsDigitsOnly returns true for an
                // empty string.
                if (!ContainsDigitsOnly(tbxPhoneNumber.Text))
                {
                    MessageBox.Show("Phone number should contain only digits", "Information", MessageBoxButton.OK, MessageBoxImage.Information);
                    return _sms_email;
                }

                // With no selection, _cd is null and the method falls through to return an empty
                // string without showing any message.
                var _cd = cbxCarries.SelectedItem as CarrierDomain;
                if (_cd != null)
                {
                    //get just the '@smsmail.lmt.lv' part out of the email. ('number@smsmail.lmt.lv')
                    int _index = _cd.Domain.IndexOf("@");
                    // IndexOf finds the first "@". A result of 0 (the domain starts with "@") or
                    // -1 (no "@") skips the join, and the result is an empty string with no
                    // message.
                    if (_index > 0)
                    {
                        string _amp_email = _cd.Domain.Substring(_index);
                        _sms_email = tbxPhoneNumber.Text + _amp_email;
                    }
                }
            }
            // Either the composed address or the empty failure value.
            return _sms_email;
        }

        /// <summary>
        /// Returns the part that identifies the phone, which btnOK_OnClick passes to the
        /// verification dialog. It does no validation of its own and relies on GetEmail having
        /// succeeded first, as btnOK_OnClick ensures.
        /// </summary>
        private string GetPhone()
        {
            // Stays empty unless one of the branches below finds a phone part.
            string _phone = string.Empty;
            if (_customMode)
            {
                int _index = tbxPhoneNumber.Text.IndexOf("@");
                // If the text has no "@" or starts with one, _phone stays empty.
                if (_index > 0)
                {
                    _phone = tbxPhoneNumber.Text.Substring(0, _index);
                }
            }
            else
            {
                // In phone mode the text box already holds only the digits, so it is returned as
                // is.
                _phone = tbxPhoneNumber.Text;
            }
            return _phone;

        }

        /// <summary>
        /// Compares each char with the ASCII range '0' to '9', so other Unicode digit characters
        /// that char.IsDigit would accept are rejected. An empty string returns true because the
        /// loop never runs, and a null string throws from foreach.
        /// </summary>
        private bool ContainsDigitsOnly(string str)
        {
            foreach (char c in str)
            {
                // The comparisons use char code order, and the first out-of-range character ends
                // the scan with false.
                if (c < '0' || c > '9')
                    return false;
            }

            // Reached only when every character was an ASCII digit, or when there were no
            // characters at all.
            return true;
        }

        /// <summary>
        /// Uses the MailAddress parser as the format rule. Any exception it throws for null, empty
        /// or malformed input becomes false.
        /// </summary>
        private bool IsValidEmail(string email)
        {
            try
            {
                // Only whether the constructor succeeds matters; the parsed object is not kept.
                MailAddress addr = new MailAddress(email);
                return true;
            }
            catch (Exception)
            {
                // Every exception type is caught, so this method reports failure only through its
                // return value.
                return false;
            }
        }

        /// <summary>
        /// Applies a mode: stores the flag, swaps the header text, empties the input and copies the
        /// mode into Tag. Emptying matters because text valid in one mode fails in the other; for
        /// example, an address left in the box would fail the digits check on OK.
        /// </summary>
        private void setMode(bool custom)
        {
            // Set first, so the keystroke filter, GetEmail and GetPhone all see the new mode for
            // any later input.
            _customMode = custom;

            if (custom)
            {
                // Header for e-mail mode, where the text box must hold a whole address.
                tbPhoneNumberHeader.Text = "SMS Email Address";
                // Setting Text from code does not raise PreviewTextInput, so the digit filter
                // never blocks this clear.
                tbxPhoneNumber.Text = "";
                // Tag carries the mode as a string, "1" for e-mail mode and "0" for phone mode,
                // for anything that reads it from the control.
                tbxPhoneNumber.Tag = "1";  //regular email
            }
            else
            {
                // Header for phone mode. The box is emptied the same way, so leftover address text
                // cannot reach the digits check.
                tbPhoneNumberHeader.Text = "Enter your phone number";
                tbxPhoneNumber.Text = "";
                // Phone-mode value of the Tag flag, the counterpart of "1" above.
                tbxPhoneNumber.Tag = "0";
            }
        }

        #endregion

    }
}
