using LORRIRIA.Interfaces;

namespace LORRIRIA.Broker
{
    /// <summary>
    /// What Broker.Login hands to the thread pool when a client sent no server time.
    /// </summary>
    internal class ClientCleanupParameter
    {
        public IBrokerClient Client { get; set; }

        public Broker Broker { get; set; }

        public AccountParams Account { get; set; }

        public string Descriptor { get; set; }
    }
}
