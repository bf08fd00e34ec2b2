using System.Collections.ObjectModel;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// The colour page of the chart settings window: one entry per drawing tool, label and
    /// candlestick direction. Entries are grouped by Group in the window.
    /// </summary>
    public class AppColorsViewModel : ViewModelBase
    {
        /// <summary>
        /// The first name of each row is the group, the others its entries.
        /// </summary>
        private static readonly string[][] Groups =
            {
                new[] { "Line Tools", "Trend Line", "Horizontal Line", "Vertical Line", "Parallel Lines", "Circle", "Rectangle", "Free Hand Draw", "Trend Angle", "Andrews Pitchfork" },
                new[] { "Patterns", "LORRIRIA ABCD Tool", "Kings Crown", "Head And Shoulders", "XABCD", "Triangle Pattern", "Elliott Wave", "ABCD Label", "12345 Label" },
                new[] { "Fibo Tools", "LORRIRIA Fibo Retracement", "Fibo Retracement", "Fibo Fan", "Fibo Channel", "Fibo TimeZone", "Fibo Arc", "Fibo Expansion" },
                new[] { "Smart Tools", "Smart Trendline", "Smart Support Line", "Smart Resistance Line", "Smart Pivot Line" },
                new[] { "Labels", "Up", "Down", "Right", "Left", "Buy", "Sell" },
                new[] { "Candlestick Tools", "Bearish", "Bullish" },
                new[] { "Other", "Text", "Image", "Power Fibonacci Tool" }
            };

        public AppColorsViewModel(ChartTemplate template)
        {
            Items = new ObservableCollection<AppColorItem>();
            foreach (var group in Groups)
            {
                for (var i = 1; i < group.Length; i++)
                {
                    Items.Add(new AppColorItem(group[0], group[i]));
                }
            }
        }

        public ObservableCollection<AppColorItem> Items { get; private set; }
    }

    /// <summary>
    /// One entry of the colour page.
    /// </summary>
    public class AppColorItem
    {
        public AppColorItem(string group, string name)
        {
            Group = group;
            Name = name;
        }

        public string Group { get; private set; }
        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
