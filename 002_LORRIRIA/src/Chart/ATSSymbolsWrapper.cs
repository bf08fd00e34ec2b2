using System;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Element of a chart template's list of automated trading system symbols. The template
    /// writes the list with this type as an extra XML type; nothing is stored in it yet.
    /// </summary>
    [Serializable]
    public class ATSSymbolsWrapper
    {
    }
}
