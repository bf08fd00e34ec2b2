/*
 * Keeps a set of trading-account figures and reports each change through INotifyPropertyChanged.
 * One constructor takes only a name and ID and starts from fixed defaults: balance 500000, every
 * other figure zero. The other copies the figures from an IBrokerClient, each rounded to five
 * decimals. After that, InvalidateData re-reads the same figures from the client and
 * RefreshToDefault puts the defaults back. Only the seven numeric properties raise
 * PropertyChanged, and only when the stored value really changes. Name, ID and AllowedSymbols
 * change silently.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using JetBrains.Annotations;
using LORRIRIA.Interfaces;

namespace LORRIRIA.Broker
{
    public class AccountInfo : IAccountInfo, INotifyPropertyChanged
    {
        private double _balance;
        private double _credit;
        private double _equity;
        private double _freeMargin;
        private double _leverage;
        private double _margin;
        private double _profit;

        public double Balance
        {
            get { return _balance; }
            set
            {
                // The comparison is exact. Because callers round to five decimals first, raw
                // values 100.123454 and 100.123451 both become 100.12345, so the second assignment
                // raises no event.
                if (value != _balance)
                {
                    _balance = value;
                    OnPropertyChanged("Balance");
                }
            }
        }

        public double Credit
        {
            get { return _credit; }
            set
            {
                if (value != _credit)
                {
                    _credit = value;
                    OnPropertyChanged("Credit");
                }
            }
        }

        public double Equity
        {
            get { return _equity; }
            set
            {
                if (value != _equity)
                {
                    _equity = value;
                    OnPropertyChanged("Equity");
                }
            }
        }

        public double FreeMargin
        {
            get { return _freeMargin; }
            set
            {
                if (value != _freeMargin)
                {
                    _freeMargin = value;
                    OnPropertyChanged("FreeMargin");
                }
            }
        }

        public double Leverage
        {
            get { return _leverage; }
            set
            {
                if (value != _leverage)
                {
                    _leverage = value;
                    OnPropertyChanged("Leverage");
                }
            }
        }

        public double Margin
        {
            get { return _margin; }
            set
            {
                if (value != _margin)
                {
                    _margin = value;
                    OnPropertyChanged("Margin");
                }
            }
        }

        /// <summary>
        /// Has no change check and raises no PropertyChanged, so views bound to Name do not see
        /// updates.
        /// </summary>
        public string Name { get { return _name; } set { _name = value; } }

        public double Profit
        {
            get { return _profit; }
            set
            {
                if (value != _profit)
                {
                    _profit = value;
                    OnPropertyChanged("Profit");
                }
            }
        }

        /// <summary>
        /// The setter stores the given list itself and raises no event.
        /// </summary>
        public List<string> AllowedSymbols { get { return _allowedSymbols; } set { _allowedSymbols = value; } }

        /// <summary>
        /// Leaves _client null, so a later InvalidateData call throws NoNullAllowedException. It
        /// also leaves AllowedSymbols null.
        /// </summary>
        public AccountInfo(string name, string id)
        {
            ID = id;
            // Passing through the setters raises PropertyChanged for Balance, since 500000 differs
            // from the initial 0. Zero values match the field defaults and raise nothing. No
            // handler can be attached yet at this point anyway.
            Balance = Math.Round(500000d, 5);
            Credit = Math.Round(0d, 5);
            Equity = Math.Round(0d, 5);
            FreeMargin = Math.Round(0d, 5);
            Leverage = Math.Round(0d, 5);
            Margin = Math.Round(0d, 5);
            Profit = Math.Round(0d, 5);
            Name = name;
        }

        public AccountInfo(IBrokerClient client)
        {
            _client = client;

            // Both the field assignment and this check come before any client member is read, so a
            // null client fails here with a clear message.
            if (_client == null)
                throw new NoNullAllowedException(@"Client cannot be null.");

            // ID can be set only from inside the class, so it stays fixed for the object's life.
            ID = _client.User.ToString();
            Balance = Math.Round(_client.AccountBalance, 5);
            Credit = Math.Round(_client.AccountCredit, 5);
            Equity = Math.Round(_client.AccountEquity, 5);
            FreeMargin = Math.Round(_client.AccountFreeMargin, 5);
            Leverage = Math.Round((double)_client.AccountLeverage, 5);
            Margin = Math.Round(_client.AccountMargin, 5);
            Profit = Math.Round(_client.AccountProfit, 5);
            Name = _client.AccountName;
            // Copies the symbols into a new list, so later changes to the client's collection do
            // not show up here.
            AllowedSymbols = new List<string>(client.Symbols);
        }

        public string ID
        {
            get { return _id; }
            private set { _id = value; }
        }

        /// <summary>
        /// Brings the seven numeric figures back in line with the client. ID, Name and
        /// AllowedSymbols keep their construction-time values. Each setter raises PropertyChanged
        /// only for figures whose rounded value moved.
        /// </summary>
        public void InvalidateData()
        {
            if (_client == null)
                throw new NoNullAllowedException(@"Client cannot be null.");

            Balance = Math.Round(_client.AccountBalance, 5);
            Credit = Math.Round(_client.AccountCredit, 5);
            Equity = Math.Round(_client.AccountEquity, 5);
            FreeMargin = Math.Round(_client.AccountFreeMargin, 5);
            Leverage = Math.Round((double)_client.AccountLeverage, 5);
            Margin = Math.Round(_client.AccountMargin, 5);
            Profit = Math.Round(_client.AccountProfit, 5);
        }

        /// <summary>
        /// Resets only the numeric figures to the constructor defaults and leaves ID, Name and
        /// AllowedSymbols as they are. It does not need a client, so it also works on name-only
        /// instances.
        /// </summary>
        public void RefreshToDefault()
        {
            Balance = Math.Round(500000d, 5);
            Credit = Math.Round(0d, 5);
            Equity = Math.Round(0d, 5);
            FreeMargin = Math.Round(0d, 5);
            Leverage = Math.Round(0d, 5);
            Margin = Math.Round(0d, 5);
            Profit = Math.Round(0d, 5);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        #region Private members

        /// <summary>
        /// Set only by the client constructor and never replaced. InvalidateData depends on it.
        /// </summary>
        private readonly IBrokerClient _client;
        private List<string> _allowedSymbols;
        private string _id;
        private string _name;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged(string propertyName)
        {
            // Reads the delegate into a local first, so a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
