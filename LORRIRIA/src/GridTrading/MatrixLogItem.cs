/*
 * One timestamped text entry of a grid-trading log.
 */
using System;

namespace LORRIRIA.GridTrading
{
    public class MatrixLogItem
    {
        public DateTime Time { get; set; }
        public String Description { get; set; }
    }
}
