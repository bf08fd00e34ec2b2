using System;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// This class for serialize the drawings on save theme.
    /// </summary>
    [Serializable]
    public class DrawingSaveItem
    {
        /// <summary>
        /// The constructor sets an empty array so a default item never holds null.
        /// </summary>
        public byte[] Buffer { get; set; }

        public DrawingSaveItem()
        {
            this.Buffer = new byte[0];
        }
    }
}
