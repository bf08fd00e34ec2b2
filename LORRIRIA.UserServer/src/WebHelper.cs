/*
 * Fetches a URL with WebClient and returns the whole response body as a string.
 */
using System;
using System.IO;
using System.Net;

namespace LORRIRIA.UserServer
{
    public class WebHelper
    {
        private const string HttpProtocol = "http://";

        public static string GetRequest(string url)
        {
            if (url == null)
            {
                throw new ArgumentNullException("url");
            }

            if (!url.StartsWith(HttpProtocol) && !url.StartsWith("https://"))
            {
                url = HttpProtocol + url;
            }

            using (Stream stream = new WebClient().OpenRead(url))
            {
                // A null stream yields an empty string instead of a read.
                if (stream == null)
                {
                    return string.Empty;
                }

                using (StreamReader streamReader = new StreamReader(stream))
                {
                    return streamReader.ReadToEnd();
                }
            }
        }
    }
}
