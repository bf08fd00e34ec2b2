/*
 * Keeps one lot quantity per symbol in a static list, loaded from an XML file on the first
 * GInstance access and written back only when Save is called. Entries are matched by
 * CurrencyHelper.AreSymbolsEqual, not by plain string equality. Lookups fall back to 0.1 lots.
 * Load and Save errors are logged, not thrown.
 */
using LORRIRIA.Helpers;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.Classes
{
    public class SymbolLotsQuantityKeeper
    {
        private static SymbolLotsQuantityKeeper _instance;
        /// <summary>
        /// Lazy singleton with no lock. It resets the static list to empty before Load, so Load
        /// starts from a clean list the first time.
        /// </summary>
        public static SymbolLotsQuantityKeeper GInstance
        {
            get
            {
                if (_instance==null )
                {
                    _instance = new SymbolLotsQuantityKeeper();
                    DefaultSymbolLotsQtt = new List<SymbolLotsQuantity>();
                    _instance.Load();
                }

                return _instance;
            }

        }

        string symbolsLotsQuantity = "SymbolLotsQuantity.slc";
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        static List<SymbolLotsQuantity> DefaultSymbolLotsQtt = new List<SymbolLotsQuantity>();
        private object locker = new object();


        /// <summary>
        /// If the file holds a non-empty list, that list replaces the current one. If the file is
        /// missing, or its list is null or empty, one 0.1 entry is added for each symbol the
        /// current broker allows. On an exception, the list keeps whatever was built before the
        /// failure.
        /// </summary>
        void Load()
        {
            try
            {
                string path = System.IO.Path.Combine(Core.SymbolLotsQuantityDirectory, symbolsLotsQuantity);

                if (System.IO.File.Exists(path))
                {
                    object obj = Core.XmlDeserialize(typeof(List<SymbolLotsQuantity>), path, new Type[0]);

                    var lotsQuantity = obj as List<SymbolLotsQuantity>;
                    if (lotsQuantity != null)
                    {
                        DefaultSymbolLotsQtt = lotsQuantity;
                        foreach (SymbolLotsQuantity ct in DefaultSymbolLotsQtt)
                        {
                            // The decimal cast turns values below decimal's smallest step into
                            // zero, so a stored 1e-30 also becomes 0.1.
                            if ((decimal)ct.Quantity == decimal.Zero)
                            {
                                ct.Quantity = 0.1;
                            }
                        }
                    }
                    if (lotsQuantity == null || lotsQuantity.Count == 0)
                    {
                        foreach (var symbol in Core.GlobalCore.Broker.CurrentBroker.AllowedSymbols)
                        {
                            DefaultSymbolLotsQtt.Add(new SymbolLotsQuantity() {Quantity = 0.1, Symbol = symbol});
                        }
                    }

                }
                else
                {
                    foreach (var symbol in Core.GlobalCore.Broker.CurrentBroker.AllowedSymbols)
                    {
                        DefaultSymbolLotsQtt.Add( new SymbolLotsQuantity() {Quantity = 0.1, Symbol = symbol});
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Load order quantity: failed to load: " + e);
            }
        }

        /// <summary>
        /// Writes the whole list over the file each time; a failure is only logged, and the
        /// in-memory list is left as it is.
        /// </summary>
        public void Save()
        {
            try
            {
                string path = System.IO.Path.Combine(Core.SymbolLotsQuantityDirectory,symbolsLotsQuantity);
                Core.XmlSerialize(typeof(List<SymbolLotsQuantity>), path, DefaultSymbolLotsQtt, new Type[0]);
            }
            catch (Exception e)
            {
                Logger.Error("Save order quantity: failed to save: " + e);
            }

        }

        /// <summary>
        /// A missing symbol and a zero quantity both return 0.1. For example, a stored 0 for a
        /// symbol gives 0.1, not 0.
        /// </summary>
        public double GetSavedQty(string str)
        {
            var item = DefaultSymbolLotsQtt.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(str, p.Symbol));

            if (item != null && (decimal) item.Quantity != decimal.Zero)
            {
                return item.Quantity;
            }
            
            return 0.1;
        }

        /// <summary>
        /// Changes an existing entry in place or appends a new one. It does not save, so the change
        /// is lost unless Save runs later.
        /// </summary>
        public void UpdateItem(double qty, string symbol)
        {
            var item = DefaultSymbolLotsQtt.FirstOrDefault(p => CurrencyHelper.AreSymbolsEqual(symbol, p.Symbol));
            if (item != null)
            {
                item.Quantity = qty;
            }
            else
            {
                DefaultSymbolLotsQtt.Add(new SymbolLotsQuantity() {Symbol = symbol,  Quantity = qty});
            }
        }
    }
}
