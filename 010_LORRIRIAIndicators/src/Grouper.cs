using System;
using System.Collections.Generic;
using System.Linq;
using ModulusFE;
using ModulusFE.Indicators;
using LORRIRIA.Interfaces;
using LORRIRIA.Helpers;

namespace LORRIRIA.Indicators
{
    public class Grouper 
    {
        private TimeZoneInfo userTimeZone;
        private RestoreData rd;


         public Grouper()
        { }

        public System.TimeZoneInfo MainTimeZone
        {
            get { return TimeZoneInfo.FindSystemTimeZoneById("UTC"); }
        }


        public TimeZoneInfo UserTimeZone
        {
            get { return this.userTimeZone; }
            
            set
            {
                userTimeZone = value;
            }
        }

        /// <summary>
        /// Estimates bar spacing as the smallest gap between consecutive dates among the first ten
        /// bars. With fewer than ten bars it returns zero. Example: bars at 9:00, 9:01 and 9:03
        /// give one minute.
        /// </summary>
        TimeSpan GetInterval(List<BarData> bars)
        {
            List<long> tickList = bars.Take(10)
              .Select(b => (long)b.Date.Ticks).ToList();
            long mostPossibleDifference = 0;
            if (tickList != null && tickList.Count >= 10)
            {
                long prevDate;
                mostPossibleDifference = long.MaxValue;
                prevDate = (long)tickList[0];
                for (int i = 1; i < 10; i++)
                {
                    if ((long)tickList[i] - prevDate < mostPossibleDifference)
                        mostPossibleDifference = (long)tickList[i] - prevDate;

                    prevDate = (long)tickList[i];   

                }
                            
            }
            TimeSpan mostProbableInterval = TimeSpan.FromTicks(mostPossibleDifference);
            return mostProbableInterval;
        }


        /// <summary>
        /// Rewrites the dates of the given bars in place, from the user zone to UTC. With no user
        /// zone set, the dates stay as they are.
        /// </summary>
        void ChainMainTimeZone(List<BarData> bars)
        {
            if(UserTimeZone != null && MainTimeZone !=UserTimeZone)
            {
                // chaining to main time zone
                foreach (BarData b in bars)
                {
                    b.Date = TimeZoneInfo.ConvertTime(b.Date, UserTimeZone,MainTimeZone);
                }
            }

        }

        /// <summary>
        /// Reverses ChainMainTimeZone, but only for the bars in the list it is given.
        /// </summary>
        void UnChainMainTimeZone(List<BarData> bars)
        {
            if (UserTimeZone != null && MainTimeZone != UserTimeZone)
            {
                // unchaining to main time zone
                foreach (BarData b in bars)
                {
                    b.Date = TimeZoneInfo.ConvertTime(b.Date,  MainTimeZone,UserTimeZone);
                }
            }

        }

        /// <summary>
        /// Spacing is measured before any dates shift. The bars are copied first, so the
        /// caller's bars keep their dates and prices; the copies are grouped in UTC and the
        /// grouped bars converted back.
        /// </summary>
        public List<BarData> Group(List<BarData> bars,int group,TimeZoneInfo userTimeZone)
        {
            TimeSpan mpdi = GetInterval(bars);
            UserTimeZone  = userTimeZone;
            bars = bars.Select(b => new BarData { Date = b.Date, Open = b.Open, High = b.High, Low = b.Low, Close = b.Close, Volume = b.Volume, IsPostMarketData = b.IsPostMarketData }).ToList();
            ChainMainTimeZone(bars);
            // rd keeps the group start positions that UnGroup uses, so UnGroup maps back against
            // the most recent Group call.
            rd = new RestoreData(bars);
            rd.Chained(mpdi,group);
            bars = rd.Chained();
            UnChainMainTimeZone(bars);
            return bars;
        }

        /// <summary>
        /// Maps one value per grouped bar back to one value per bar of the last Group call. If
        /// Group has not run, the result comes back unchanged.
        /// </summary>
        public double?[] UnGroup(double?[] result,bool continuously=false)
        {
            if (rd != null && rd.UnChain())
            {
                return rd.Unchained(result,continuously);
            }
            return result;
        }


       class RestoreData
        {
            private List<BarData> unchained;
            private List<int> index = new List<int>();
            int len;
            private bool changed = false;
            public RestoreData(List<BarData> bars)
            {
                unchained = bars;
                if(bars != null)
                     len = bars.Count;

            }

            public void Chained(TimeSpan spreed,int group)
            {
                for (int i = 0; i < unchained.Count; i++)
                {
                    // A group's window ends group minus one intervals after its first bar.
                    // Example: one-minute bars with group 5 starting at 10:00 end at 10:04.
                    DateTime date = unchained[i].Date.Add(TimeSpan.FromTicks(spreed.Ticks * group - spreed.Ticks));
                    // Records the position where each group starts.
                    index.Add(i);
                    while (i + 1 < unchained.Count && unchained[i + 1].Date <= date)
                        i++;
                }
                changed = true;
            }

            public bool UnChain()
            {
                return changed;
            }

            /// <summary>
            /// End (exclusive) of group g: the next group's first bar, or the end of the bars.
            /// </summary>
            int End(int g)
            {
                return g + 1 < index.Count ? index[g + 1] : len;
            }

            public List<BarData> Chained()
            {
                // Each group's first bar becomes the group bar: it keeps its date and open and
                // takes the group's highest High, lowest Low, last Close and total Volume.
                List<BarData> result= new List<BarData>(index.Count);
                for (int g = 0; g < index.Count; g++)
                {
                    var bar = unchained[index[g]];
                    for (int j = index[g] + 1; j < End(g); j++)
                    {
                        if (bar.High < unchained[j].High)
                            bar.High = unchained[j].High;
                        if (bar.Low > unchained[j].Low)
                            bar.Low = unchained[j].Low;
                        bar.Close = unchained[j].Close;
                        bar.Volume += unchained[j].Volume;
                    }
                    result.Add(bar);
                }
                return result;
            }

            public double?[] Unchained(double?[] chained,bool continuously=false)
            {
                // Every bar of a group gets the group's value. Continuously, only a group's first
                // bar does (the last group keeps it to the end), and the pass below draws straight
                // lines between them.
                var unchainedValues = new double?[len];
                for (int g = 0; g < index.Count && g < chained.Length; g++)
                {
                    int end = continuously && g + 1 < index.Count ? index[g] + 1 : End(g);
                    for (int j = index[g]; j < end; j++)
                        unchainedValues[j] = chained[g];
                }
                chained = unchainedValues;
                // This pass always runs and fills the positions that are still null in the per-bar
                // series.
                if (true)
                {
                    Stack<int> previons = new Stack<int>();
                    // If the series starts with nulls, the first non-null value is copied into
                    // slot 0 so gap filling has a start. An all-null series is left as it is.
                    if(chained.Length != 0 && chained[0] == null)
                    {
                        int i;
                        for (i = 0; i < chained.Length; i++)
                        {
                            if (chained[i] != null)
                                break;

                        }
                        if (i < chained.Length)
                        {
                            chained[0] = chained[i];
                        }

                    }
                    // Null positions are pushed onto a stack. The first non-null value after them
                    // triggers Fillbetween from the most recently pushed null up to its own
                    // position, which fills the whole gap, and empties the stack.
                    for (int k = 1; k < chained.Length; k++)
                    {
                        if (chained[k] == null)
                        {
                            previons.Push(k);
                        }
                        else
                        {
                            if(previons.Count != 0)
                            {
                                Helpers.Helpers.Fillbetween(chained, previons.Pop(), k);
                                previons.Clear();
                            }
                        }
                    }
                }
                return chained;
            }

        }
    }
}
