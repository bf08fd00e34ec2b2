/*
 * Constructor only checks that the string is a well-formed absolute URI, and stores nothing.
 */
using System;

namespace LORRIRIA.Helpers
{
    public class PathEx
    {
        public PathEx(string path)
        {
            if (!Uri.IsWellFormedUriString(path, UriKind.Absolute))
                throw new ArgumentException();
        }
    }
}
