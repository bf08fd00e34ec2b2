using LORRIRIA.Interfaces;

namespace LORRIRIA.Chart
{
    class CustomTimeFrame : ITimeFrame
    {
        public int Interval { get; set; }
        public EPeriodicity Periodicity { get; set; }

        /// <summary>
        /// This label is shown for any user-defined interval and periodicity.
        /// </summary>
        public override string ToString()
        {
            return "Custom";
        }
    }
}
