// Stand-in for the obfuscator's StringResolver, which the obfuscator put into the program's
// assemblies to hide their own string literals behind numbers. The table those numbers point into
// is not in the source, and its strings are not recovered: ResolveString decodes nothing and gives
// back only the number it was asked for, as text, never a plain string in its place.
using System.Globalization;

public static class StringResolver
{
    public static string ResolveString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
