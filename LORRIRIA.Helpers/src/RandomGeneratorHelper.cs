using System;

namespace LORRIRIA.Helpers
{
    public static class RandomGeneratorHelper
    {
        static readonly Random Random = new Random();

        /// <summary>
        /// Returns a random positive ticket number for the demo brokers' orders.
        /// </summary>
        public static int GetOrderTicket()
        {
            lock (Random)
                return Random.Next(1, int.MaxValue);
        }
    }
}
