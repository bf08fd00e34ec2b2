using System;
using System.IO;
using System.Linq;

namespace LORRIRIA.Windows
{
    /// <summary>
    /// Reads the address of an MT4 server from its server file ("Meta Trader Servers\&lt;broker&gt;\&lt;server&gt;.srv").
    /// Only the address is read: the first line that is not empty holds it as host:port, for
    /// example "127.0.0.1:443".
    /// </summary>
    public static class BrokerHelper
    {
        public static string GetServerHost(string file)
        {
            var address = ReadAddress(file);
            return address.Substring(0, address.LastIndexOf(':')).Trim();
        }

        /// <summary>
        /// Throws FormatException when the address has no port.
        /// </summary>
        public static int GetServerPort(string file)
        {
            var address = ReadAddress(file);
            return int.Parse(address.Substring(address.LastIndexOf(':') + 1).Trim());
        }

        private static string ReadAddress(string file)
        {
            var address = File.ReadAllLines(file).Select(l => l.Trim()).FirstOrDefault(l => l.Length > 0);
            if (address == null || address.LastIndexOf(':') <= 0)
                throw new FormatException("No host:port in server file " + file);
            return address;
        }
    }
}
