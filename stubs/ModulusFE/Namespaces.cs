// Stand-in for the namespaces of the ModulusFE StockChartX charting library that the program imports but takes no type from.
// A namespace exists in an assembly only through a type, so each holds an internal NamespaceDoc and nothing else.

namespace ModulusFE.Alerts
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Bars
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.CalendarControl
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Data
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Drawings
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Drawings.Tools
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.EventArgs
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Events
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Extensions
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Formulas
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.IndicatorEngine
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Interfaces
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.LineStudies.EventArg
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.LineStudies.Models
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.PaintObjects
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.PaintObjects.ClippingObjects
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.PaintObjects.PaintProperties
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Periodicity
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Print
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Scanner
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.StockChartX_DataProviders
{
	internal static class NamespaceDoc { }
}

namespace ModulusFE.Utilities
{
	internal static class NamespaceDoc { }
}
