using System;

namespace LORRIRIA.Controls
{
    /// <summary>
    /// XAML names some libraries only by their XML namespace, which WPF resolves among the
    /// assemblies already loaded. Touching one type of each loads them before any view is built.
    /// </summary>
    public static class NotResolvedTypes
    {
        public static void BlankMethod()
        {
            GC.KeepAlive(typeof(Xceed.Wpf.Toolkit.DoubleUpDown));
        }
    }
}
