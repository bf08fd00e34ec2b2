/*
 * Supplies a TimeFrame whose text form is always "Custom".
 */
using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart
{
    class CustomTimeFrame : TimeFrame
    {
        public override string ToString()
        {
            return "Custom";
        }
    }
}
