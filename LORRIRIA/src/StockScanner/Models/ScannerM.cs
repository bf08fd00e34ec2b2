using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRIRIA.StockScanner.Models
{
    /// <summary>
    /// A saved scanner: its general script, the bars it asks for and its symbols. Two scanners
    /// are equal when all of these are, so an edited copy can be told from the saved one.
    /// </summary>
    [Serializable]
    public class ScannerM
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Script { get; set; }
        public SelectionM Selection { get; set; }
        public List<ScannerItemM> Items { get; set; }

        public ScannerM()
        {
            Selection = new SelectionM();
            Items = new List<ScannerItemM>();
        }

        public override bool Equals(object obj)
        {
            var other = obj as ScannerM;
            return other != null && Id == other.Id && Name == other.Name && Script == other.Script &&
                   Equals(Selection, other.Selection) && Items.SequenceEqual(other.Items);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
