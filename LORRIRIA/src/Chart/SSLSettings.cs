using System.ComponentModel;

namespace LORRIRIA.Chart
{
    /// <summary>
    /// Line break (SSL) settings: a new line reverses only past the extremes of the last
    /// NumberOfLines lines.
    /// </summary>
    public class SSLSettings
    {
        public SSLSettings()
        {
            NumberOfLines = 3;
        }

        [DisplayName("Number Of Lines")]
        public int NumberOfLines { get; set; }

        public SSLSettings Clone()
        {
            return (SSLSettings)MemberwiseClone();
        }
    }
}
