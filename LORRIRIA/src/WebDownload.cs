/*
 * Extends WebClient so that every request it creates carries a timeout in milliseconds, 100
 * seconds by default.
 */
using System;
using System.Net;


namespace LORRIRIA
{
    /// <summary>
    /// WebClient with timeout
    /// </summary>
    public class WebDownload : WebClient
    {
        /// <summary>
        /// Time in milliseconds
        /// </summary>
        public int Timeout
        {
            get;
            set;
        }

        /// <summary>
        /// constructor with default timeout 100 seconds
        /// </summary>
        public WebDownload()
            : this(100000)
        {
        }

        /// <summary>
        /// constructor with timeout
        /// </summary>
        /// <param name="timeout">Time in milliseconds</param>
        public WebDownload(int timeout)
        {
            Timeout = timeout;
        }

        protected override WebRequest GetWebRequest(Uri address)
        {
            var result = base.GetWebRequest(address);
            if (result != null)
            {
                // The timeout is set each time a request is built, so changing Timeout affects
                // only later requests.
                result.Timeout = Timeout;
            }
            return result;
        }
    }
}
