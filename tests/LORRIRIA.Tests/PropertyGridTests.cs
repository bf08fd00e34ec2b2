/*
 * Checks PropertyItems against a small settings class. Collect turns an object's browsable
 * properties, including those of aggregated child objects, into rows tagged with a category.
 * SetValue writes an edit back, converting it to the property's type, and reports whether the grid
 * must be read again.
 */
using System.ComponentModel;
using System.Linq;
using LORRIRIA.PropertyGrid;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    [TestFixture]
    public class PropertyGridTests
    {
        // Shaped like the program's settings classes (ChartTemplate, the AppColors styles,
        // IndicatorEx), which Mono can't load: they hold WPF Colors, directly or in their lists.
        public class Levels
        {
            [DisplayName("Level 1")]
            public double First { get; set; }
        }

        public class Settings
        {
            public Settings()
            {
                Levels = new Levels();
            }

            [Browsable(false)]
            public string Id { get; set; }

            [DisplayName("Bars"), VisibleCategory("Chart"), NumericUpDown(5, 10000, 1)]
            public int Bars { get; set; }

            public string Name { get; set; }

            [DisplayName("Show Orders"), VisibleCategory("Trading"), System.ComponentModel.Category("Ignored")]
            public bool ShowOrders { get; set; }

            [VisibleCategory("Chart")]
            public uint Thickness { get; set; }

            [AggregateObject, System.ComponentModel.Category("Levels")]
            public Levels Levels { get; set; }

            [RefreshProperties(RefreshProperties.All)]
            public bool UseBoxes { get; set; }
        }

        [Test]
        public void Collect_ShowsBrowsablePropertiesInDeclarationOrderGroupedByFirstAppearance()
        {
            var rows = PropertyItems.Collect(new Settings()).Select(i => i.Category + "/" + i.DisplayName);

            // Id is hidden by Browsable(false). Categories come in the order they are first
            // declared: Chart from Bars, none from Name, Trading from ShowOrders, then Levels.
            // VisibleCategory wins over Category, and the aggregated Levels contributes its own
            // property under its Category.
            Assert.AreEqual(new[] { "Chart/Bars", "Chart/Thickness", "/Name", "/UseBoxes", "Trading/Show Orders", "Levels/Level 1" }, rows.ToArray());
        }

        [Test]
        public void SetValue_WritesTheEditToItsObjectInThePropertysType()
        {
            var settings = new Settings();
            // Rows are keyed by property name, so the aggregate's row is found as First. A
            // repeated property name would make ToDictionary throw.
            var rows = PropertyItems.Collect(settings).ToDictionary(i => i.Descriptor.Name);

            // False means the edit needs no refresh of the grid.
            Assert.IsFalse(PropertyItems.SetValue(rows["Thickness"], 3));
            Assert.AreEqual(3u, settings.Thickness, "an int from the number editor lands in the uint property");
            PropertyItems.SetValue(rows["First"], 0.618);
            Assert.AreEqual(0.618, settings.Levels.First, "an aggregate's row edits the aggregated object");
            Assert.IsTrue(PropertyItems.SetValue(rows["UseBoxes"], true), "RefreshProperties.All asks for the grid to be read again");
            Assert.IsTrue(settings.UseBoxes);
        }
    }
}
