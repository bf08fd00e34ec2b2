namespace LORRIRIA.Controls
{
    /// <summary>
    /// A broker whose web template the broker panel shows, known by its name.
    /// </summary>
    public class BrokerInterface
    {
        public string Name { get; set; }
    }
}
