/*
 * Holds a named server endpoint, and ToString joins its parts as "Name - Host : Port".
 */
namespace LORRIRIA.Windows
{
    public class ServerConfig
    {
        public string Name { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
        public override string ToString()
        {
            return string.Format("{0} - {1} : {2}", Name, Host, Port);
        }
    }
}
