/*
 * Static wrapper that forwards to string.IsNullOrWhiteSpace, which is true for null, empty or
 * whitespace-only strings.
 */
namespace LORRIRIA.Helpers
{
    public static class StringEx
    {
        public static bool IsNullOrWhiteSpace(string str)
        {
            return string.IsNullOrWhiteSpace(str);
        }
    }
}
