/*
 * A serializable scanner item that is compared by value on all four of its properties.
 */
using System;

namespace LORRIRIA.StockScanner.Models
{
    /// <summary>
    /// A symbol of a scanner, with its own script used while IsLocked.
    /// </summary>
    [Serializable]
    public class ScannerItemM
    {
        public string Symbol { get; set; }
        public string ScriptCustom { get; set; }
        public bool IsLocked { get; set; }
        public bool IsPaused { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ScannerItemM;
            return other != null && Symbol == other.Symbol && ScriptCustom == other.ScriptCustom && IsLocked == other.IsLocked && IsPaused == other.IsPaused;
        }

        public override int GetHashCode()
        {
            // Only Symbol is hashed, and Equals compares it too, so equal items always get equal
            // hashes. Items that differ only in script or flags share a hash.
            return Symbol == null ? 0 : Symbol.GetHashCode();
        }
    }
}
