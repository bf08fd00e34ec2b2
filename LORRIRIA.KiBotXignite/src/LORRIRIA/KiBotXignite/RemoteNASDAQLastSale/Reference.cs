namespace LORRIRIA.KiBotXignite.RemoteNASDAQLastSale {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class Header : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string usernameField;
        
        private string passwordField;
        
        private string tracerField;
        
        private System.Xml.XmlAttribute[] anyAttrField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Tracer {
            get {
                return this.tracerField;
            }
            set {
                this.tracerField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlAnyAttributeAttribute()]
        public System.Xml.XmlAttribute[] AnyAttr {
            get {
                return this.anyAttrField;
            }
            set {
                this.anyAttrField = value;
                this.RaisePropertyChanged(null);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class LastSaleQuote : Common, System.IEquatable<LastSaleQuote> {
        
        private string symbolField;
        
        private string companyNameField;
        
        private string dateField;
        
        private string timeField;
        
        private double openField;
        
        private double closeField;
        
        private double highField;
        
        private double lowField;
        
        private double lastField;
        
        private double volumeField;
        
        private double previousCloseField;
        
        private string previousCloseDateField;
        
        private double changeField;
        
        private double percentChangeField;
        
        private bool tradingHaltedField;

		public LastSaleQuote() {
		}
		public bool Equals(LastSaleQuote other) {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return string.Equals(this.symbolField, other.symbolField) && string.Equals(this.companyNameField, other.companyNameField) && string.Equals(this.dateField, other.dateField) && string.Equals(this.timeField, other.timeField) && this.openField.Equals(other.openField) && this.closeField.Equals(other.closeField) && this.highField.Equals(other.highField) && this.lowField.Equals(other.lowField) && this.lastField.Equals(other.lastField) && this.volumeField.Equals(other.volumeField) && this.previousCloseField.Equals(other.previousCloseField) && string.Equals(this.previousCloseDateField, other.previousCloseDateField) && this.changeField.Equals(other.changeField) && this.tradingHaltedField.Equals(other.tradingHaltedField) && this.percentChangeField.Equals(other.percentChangeField);
        }
			
		public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((LastSaleQuote) obj);
        }
			
		public override int GetHashCode() {
            unchecked {
                int hashCode = (this.symbolField != null ? this.symbolField.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (this.companyNameField != null ? this.companyNameField.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (this.dateField != null ? this.dateField.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (this.timeField != null ? this.timeField.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ this.openField.GetHashCode();
                hashCode = (hashCode*397) ^ this.closeField.GetHashCode();
                hashCode = (hashCode*397) ^ this.highField.GetHashCode();
                hashCode = (hashCode*397) ^ this.lowField.GetHashCode();
                hashCode = (hashCode*397) ^ this.lastField.GetHashCode();
                hashCode = (hashCode*397) ^ this.volumeField.GetHashCode();
                hashCode = (hashCode*397) ^ this.previousCloseField.GetHashCode();
                hashCode = (hashCode*397) ^ (this.previousCloseDateField != null ? this.previousCloseDateField.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ this.changeField.GetHashCode();
                hashCode = (hashCode*397) ^ this.tradingHaltedField.GetHashCode();
                hashCode = (hashCode*397) ^ this.percentChangeField.GetHashCode();
                return hashCode;
            }
        }
			
		public static bool operator ==(LastSaleQuote left, LastSaleQuote right) {
            return object.Equals(left, right);
        }
			
		public static bool operator !=(LastSaleQuote left, LastSaleQuote right) {
            return !object.Equals(left, right);
        }
			
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Symbol {
            get {
                return this.symbolField;
            }
            set {
                this.symbolField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string CompanyName {
            get {
                return this.companyNameField;
            }
            set {
                this.companyNameField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Date {
            get {
                return this.dateField;
            }
            set {
                this.dateField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string Time {
            get {
                return this.timeField;
            }
            set {
                this.timeField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public double Open {
            get {
                return this.openField;
            }
            set {
                this.openField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public double Close {
            get {
                return this.closeField;
            }
            set {
                this.closeField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public double High {
            get {
                return this.highField;
            }
            set {
                this.highField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public double Low {
            get {
                return this.lowField;
            }
            set {
                this.lowField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public double Last {
            get {
                return this.lastField;
            }
            set {
                this.lastField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public double Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public double PreviousClose {
            get {
                return this.previousCloseField;
            }
            set {
                this.previousCloseField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string PreviousCloseDate {
            get {
                return this.previousCloseDateField;
            }
            set {
                this.previousCloseDateField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public double Change {
            get {
                return this.changeField;
            }
            set {
                this.changeField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=13)]
        public double PercentChange {
            get {
                return this.percentChangeField;
            }
            set {
                this.percentChangeField = value;
                this.RaisePropertyChanged(null);
            }
        }
		
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public bool TradingHalted {
            get {
                return this.tradingHaltedField;
            }
            set {
                this.tradingHaltedField = value;
                this.RaisePropertyChanged(null);
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class Security : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string cIKField;
        
        private string cUSIPField;
        
        private string symbolField;
        
        private string iSINField;
        
        private string valorenField;
        
        private string nameField;
        
        private string marketField;
        
        private string marketIdentificationCodeField;
        
        private bool mostLiquidExchangeField;
        
        private string categoryOrIndustryField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string CIK {
            get {
                return this.cIKField;
            }
            set {
                this.cIKField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string CUSIP {
            get {
                return this.cUSIPField;
            }
            set {
                this.cUSIPField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Symbol {
            get {
                return this.symbolField;
            }
            set {
                this.symbolField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ISIN {
            get {
                return this.iSINField;
            }
            set {
                this.iSINField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string Valoren {
            get {
                return this.valorenField;
            }
            set {
                this.valorenField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string Market {
            get {
                return this.marketField;
            }
            set {
                this.marketField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string MarketIdentificationCode {
            get {
                return this.marketIdentificationCodeField;
            }
            set {
                this.marketIdentificationCodeField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public bool MostLiquidExchange {
            get {
                return this.mostLiquidExchangeField;
            }
            set {
                this.mostLiquidExchangeField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string CategoryOrIndustry {
            get {
                return this.categoryOrIndustryField;
            }
            set {
                this.categoryOrIndustryField = value;
                this.RaisePropertyChanged(null);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class SecurityDescription : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string symbolField;
        
        private string currencyField;
        
        private string nameField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Symbol {
            get {
                return this.symbolField;
            }
            set {
                this.symbolField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Currency {
            get {
                return this.currencyField;
            }
            set {
                this.currencyField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
                this.RaisePropertyChanged(null);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public enum OutcomeTypes {
        
        Success,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public enum TickPrecisions {
        
        Minutes,
    }
    
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(GlobalBars))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SymbolList))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(LastSaleQuote))]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class Common : object, System.ComponentModel.INotifyPropertyChanged {
        
        private OutcomeTypes outcomeField;
        
        private string messageField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public OutcomeTypes Outcome {
            get {
                return this.outcomeField;
            }
            set {
                this.outcomeField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Message {
            get {
                return this.messageField;
            }
            set {
                this.messageField = value;
                this.RaisePropertyChanged(null);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class SymbolList : Common {
        
        private SecurityDescription[] securityDescriptionsField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public SecurityDescription[] SecurityDescriptions {
            get {
                return this.securityDescriptionsField;
            }
            set {
                this.securityDescriptionsField = value;
                this.RaisePropertyChanged(null);
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class GlobalBars : Common {
        
        private Bar[] barsField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public Bar[] Bars {
            get {
                return this.barsField;
            }
            set {
                this.barsField = value;
                this.RaisePropertyChanged(null);
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.17929")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.xignite.com/services/")]
    public class Bar : object, System.ComponentModel.INotifyPropertyChanged {
        
        private string startDateField;
        
        private string startTimeField;
        
        private double uTCOffsetField;
        
        private double openField;
        
        private double highField;
        
        private double lowField;
        
        private double closeField;
        
        private double volumeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string StartDate {
            get {
                return this.startDateField;
            }
            set {
                this.startDateField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string StartTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public double UTCOffset {
            get {
                return this.uTCOffsetField;
            }
            set {
                this.uTCOffsetField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public double Open {
            get {
                return this.openField;
            }
            set {
                this.openField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public double High {
            get {
                return this.highField;
            }
            set {
                this.highField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public double Low {
            get {
                return this.lowField;
            }
            set {
                this.lowField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public double Close {
            get {
                return this.closeField;
            }
            set {
                this.closeField = value;
                this.RaisePropertyChanged(null);
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public double Volume {
            get {
                return this.volumeField;
            }
            set {
                this.volumeField = value;
                this.RaisePropertyChanged(null);
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.xignite.com/services/", ConfigurationName="RemoteNASDAQLastSale.XigniteNASDAQLastSaleSoap")]
    public interface XigniteNASDAQLastSaleSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.xignite.com/services/ListTradedSymbols", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Common))]
        ListTradedSymbolsResponse ListTradedSymbols(ListTradedSymbolsRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.xignite.com/services/GetLastSales", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Common))]
        GetLastSalesResponse GetLastSales(GetLastSalesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.xignite.com/services/GetBars", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(Common))]
        GetBarsResponse GetBars(GetBarsRequest request);
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ListTradedSymbols", WrapperNamespace="http://www.xignite.com/services/", IsWrapped=true)]
    public class ListTradedSymbolsRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.xignite.com/services/")]
        public Header Header;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=0)]
        public int Count;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=1)]
        public string Authentication;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=2)]
        public string Key;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="ListTradedSymbolsResponse", WrapperNamespace="http://www.xignite.com/services/", IsWrapped=true)]
    public class ListTradedSymbolsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=0)]
        public SymbolList ListTradedSymbolsResult;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLastSales", WrapperNamespace="http://www.xignite.com/services/", IsWrapped=true)]
    public class GetLastSalesRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.xignite.com/services/")]
        public Header Header;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=0)]
        public string Symbols;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLastSalesResponse", WrapperNamespace="http://www.xignite.com/services/", IsWrapped=true)]
    public class GetLastSalesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=0)]
        public LastSaleQuote[] GetLastSalesResult;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetBars", WrapperNamespace="http://www.xignite.com/services/", IsWrapped=true)]
    public class GetBarsRequest {
        
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://www.xignite.com/services/")]
        public Header Header;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=0)]
        public string Symbol;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=1)]
        public string StartDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=2)]
        public string EndDate;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=3)]
        public TickPrecisions Precision;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=4)]
        public int Period;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetBarsResponse", WrapperNamespace="http://www.xignite.com/services/", IsWrapped=true)]
    public class GetBarsResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.xignite.com/services/", Order=0)]
        public GlobalBars GetBarsResult;
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class XigniteNASDAQLastSaleSoapClient : System.ServiceModel.ClientBase<XigniteNASDAQLastSaleSoap>, XigniteNASDAQLastSaleSoap {
        
        public XigniteNASDAQLastSaleSoapClient() {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ListTradedSymbolsResponse XigniteNASDAQLastSaleSoap.ListTradedSymbols(ListTradedSymbolsRequest request) {
            return base.Channel.ListTradedSymbols(request);
        }
        
        public SymbolList ListTradedSymbols(Header Header, int Count, string Authentication, string Key) {
            ListTradedSymbolsRequest inValue = new ListTradedSymbolsRequest();
            inValue.Header = Header;
            inValue.Count = Count;
            inValue.Authentication = Authentication;
            inValue.Key = Key;
            ListTradedSymbolsResponse retVal = ((XigniteNASDAQLastSaleSoap)(this)).ListTradedSymbols(inValue);
            return retVal.ListTradedSymbolsResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetLastSalesResponse XigniteNASDAQLastSaleSoap.GetLastSales(GetLastSalesRequest request) {
            return base.Channel.GetLastSales(request);
        }
        
        public LastSaleQuote[] GetLastSales(Header Header, string Symbols) {
            GetLastSalesRequest inValue = new GetLastSalesRequest();
            inValue.Header = Header;
            inValue.Symbols = Symbols;
            GetLastSalesResponse retVal = ((XigniteNASDAQLastSaleSoap)(this)).GetLastSales(inValue);
            return retVal.GetLastSalesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        GetBarsResponse XigniteNASDAQLastSaleSoap.GetBars(GetBarsRequest request) {
            return base.Channel.GetBars(request);
        }
        
        public GlobalBars GetBars(Header Header, string Symbol, string StartDate, string EndDate, TickPrecisions Precision, int Period) {
            GetBarsRequest inValue = new GetBarsRequest();
            inValue.Header = Header;
            inValue.Symbol = Symbol;
            inValue.StartDate = StartDate;
            inValue.EndDate = EndDate;
            inValue.Precision = Precision;
            inValue.Period = Period;
            GetBarsResponse retVal = ((XigniteNASDAQLastSaleSoap)(this)).GetBars(inValue);
            return retVal.GetBarsResult;
        }
    }
}
