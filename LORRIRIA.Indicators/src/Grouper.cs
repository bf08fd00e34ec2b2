/*
 * Merges consecutive price bars into larger bars, and later spreads values computed on the merged
 * bars back out. Group estimates the bar interval, shifts bar dates from UserTimeZone to UTC, has
 * the nested RestoreData pick group start positions and build the merged list, then shifts the
 * dates back. The RestoreData from the latest Group call is kept in rd, so UnGroup must follow
 * Group on the same instance. Before any Group call, or when no group start was found, UnGroup
 * returns its input unchanged.
 */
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
        /// Takes the smallest gap between neighbouring dates among the first ten bars, so one
        /// missing bar does not double the interval: dates at 09:00, 09:01, 09:03, 09:04 give one
        /// minute. With fewer than ten bars the result is TimeSpan.Zero, and each bar then starts a
        /// group of its own.
        /// </summary>
        TimeSpan GetInterval(List<BarData> bars)
        {
            List<long> tickList = bars.Take(10)
              .Select(b => b.Date.Ticks).ToList();
            long mostPossibleDifference = 0;
            if (tickList != null && tickList.Count >= 10)
            {
                long prevDate;
                mostPossibleDifference = long.MaxValue;
                prevDate = tickList[0];
                for (int i = 1; i < 10; i++)
                {
                    if (tickList[i] - prevDate < mostPossibleDifference)
                        mostPossibleDifference = tickList[i] - prevDate;

                    prevDate = tickList[i];   

                }
                            
            }
            TimeSpan mostProbableInterval = TimeSpan.FromTicks(mostPossibleDifference);
            return mostProbableInterval;
        }


        /// <summary>
        /// Rewrites each bar's Date in place from the user zone to UTC, so grouping windows are
        /// measured on one clock; nothing changes when no user zone is set.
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
        /// The interval is measured before the zone shift. The input bars are changed in place:
        /// their dates are shifted, and the returned list holds input bar objects whose High and
        /// Low have been adjusted.
        /// </summary>
        public List<BarData> Group(List<BarData> bars,int group,TimeZoneInfo userTimeZone)
        {
            TimeSpan mpdi = GetInterval(bars);
            UserTimeZone  = userTimeZone;
            ChainMainTimeZone(bars);
            rd = new RestoreData(bars);
            rd.Chained(mpdi,group);
            bars = rd.Chained();
            UnChainMainTimeZone(bars);
            return bars;
        }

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
            /// <summary>
            /// Group start positions; after normalization the first is 0 and each later one is one
            /// less than its start bar's position.
            /// </summary>
            private List<int> index = new List<int>();
            int len;
            private bool changed = false;
            public RestoreData(List<BarData> bars)
            {
                unchained = bars;
                if(bars != null)
                     len = bars.Count;

            }

            /// <summary>
            /// Each window runs from a start bar's date to that date plus (group - 1) intervals,
            /// inclusive. Example with one-minute bars at minutes 0 to 11 and group 5: the windows
            /// end at 4 and 9, the starts are 0, 5 and 10, and normalization turns them into 0, 4
            /// and 9. The last bar never starts a group, because the scan stops at Count - 1.
            /// </summary>
            public void Chained(TimeSpan spreed,int group)
            {
                int i = 0; 

                for(i =  0; i < unchained.Count - 1;)
                { 
                    DateTime date = unchained[i].Date.Add(TimeSpan.FromTicks(spreed.Ticks * group - spreed.Ticks));
                    index.Add(i);
                    while(unchained[i].Date < date && unchained[i+1].Date <= date)
                    {
                        i++;
                        if (i >= unchained.Count-1)
                            break;
                    }
                    if(i >= unchained.Count-1)
                        break;
                    // The scan above leaves bar i inside the window, so this never steps back and
                    // the next group starts at the bar after it.
                    if (i<unchained.Count - 1)
                        while (unchained[i].Date > date)
                            i--;
                   
                    i++;
                   if (i>=unchained.Count - 1)
                        break;
                    
                }
                // A list of one bar or none starts no group: nothing is normalized, and UnGroup
                // gives the values back unchanged.
                if (index.Count == 0)
                    return;
                //normalizing index
                index = index.Select(k => k - 1).ToList();
                index[0] = 0;
                changed = true;
            }

            /// <summary>
            /// True only after Chained found at least one group start; UnGroup checks it before
            /// using index.
            /// </summary>
            public bool UnChain()
            {
                return changed;
            }

            /// <summary>
            /// Returns at most index.Count - 1 entries. Each entry is an input bar object whose
            /// High and Low are changed in place while the inner loop walks past earlier bars, so
            /// the input list sees the same changes.
            /// </summary>
            public List<BarData> Chained()
            {
                List<BarData> result= new List<BarData>(index.Count);
                int cnt = index.Count;
                int i;
                int j;
               
                for(i = 0,j = 0; i < cnt - 1 && j<len-2; i++,j++)
                {
                    result.Add(unchained[j + 1]);
                    while (j <len -2 &&  unchained[j+1].Date <= unchained[i + 1].Date)
                    {
                        if (result.Last().High < unchained[j].High)
                            result.Last().High = unchained[j].High;
                        if (result.Last().Low > unchained[j].Low)
                            result.Last().Low = unchained[j].Low;
                        j++;

                    }

                    if (result.Last().High > unchained[j].High)
                        result.Last().High = unchained[j].High;
                    if (result.Last().Low < unchained[j].Low)
                        result.Last().Low = unchained[j].Low;
                    // Steps back one, so that the loop's j++ lands again on the bar where the
                    // inner loop stopped.
                    j--;

                } 
                return result;
            }

            /// <summary>
            /// Works in place on chained and returns that array. When continuously is false, or
            /// fewer than two group starts exist, a first pass calls Fillbetween for each group's
            /// range and then fills the tail. The null-filling pass below runs in every case.
            /// </summary>
            public double?[] Unchained(double?[] chained,bool continuously=false)
            {
                if (continuously == false | index.Count < 2)
                {

                    double? filler = null;
                    int prevPos = 0;
                    int nextPos = 0;
                    int i;
                    for (i = 0; i < chained.Length - 1; i++)
                    {
                        prevPos = index[i] - (i == 0 ? 0 : 1);
                        nextPos = index[i + 1];
                        if (i == 0)
                        {
                            if (chained[i] != null)
                                filler = chained[i];
                        }
                        else
                        {
                            LORRIRIA.Helpers.Helpers.Fillbetween(chained, i - 1, i, prevPos, nextPos);
                            filler = chained[i-1];

                        }


                    }
                    double? val;
                    // Tail: from the last group start to the end, each slot gets the last entry
                    // handled above when that entry is zero or positive. A null or negative entry
                    // is replaced by filler, and without a filler the pass stops.
                    nextPos = index.Last();
                    for (int j = nextPos; j < chained.Length; j++)
                    {
                        val = chained[i];
                        if (val >= 0)
                            chained[j] = val;
                        else if (filler != null)
                        {
                            chained[j] = filler;
                        }
                        else
                            break;
                    }
                }
                // Always runs. It gives slot 0 the first non-null value when slot 0 is null. Then,
                // for each non-null slot k, it pops the latest pending null position and calls
                // Fillbetween with it and k. Example: 5, null, null, 8 pushes 1 and 2; at k = 3
                // only 2 is popped, so 1 stays pending.
                if (true)
                {
                    Stack<int> previons = new Stack<int>();
                    if(chained!= null && chained[0] == null)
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
                    for (int k = 1; k < chained.Length; k++)
                    {
                        if (chained[k] == null)
                        {
                            previons.Push(k);
                        }
                        else
                        {
                            if(previons.Count != 0)
                            Helpers.Helpers.Fillbetween(chained, previons.Pop(), k);
                        }
                    }
                }
                return chained;
            }

        }
    }
}
