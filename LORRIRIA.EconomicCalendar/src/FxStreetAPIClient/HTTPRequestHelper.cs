/*
 * Fetches data over HTTP with an authorization token. RequestData first gets the token text from
 * TokenUrl through GetFullAuthToken, then sends the request to the given URL with that text as the
 * Authorization header and returns the body read as UTF-8. GetAuthToken uses the same token fetch
 * but turns its second space-separated part into an access_token query string. Failures are caught
 * and reported through an errorMessage string with an empty result, so callers must check the
 * message rather than catch exceptions.
 */
using System;
using System.IO;
using System.Net;
using fxstreetClient.Model;
using LORRIRIA.EconomicCalendar.FxStreetAPIClient.Model;
using LORRIRIA.EconomicCalendar.Properties;
using Newtonsoft.Json;
using System.Text;
using LORRIRIA.Interfaces.EconomicCalendar;

namespace LORRIRIA.EconomicCalendar.FxStreetAPIClient
{
    public class HTTPRequestHelper
    {
        /// <summary>
        /// The token service (setting TokenUrl); a test may point it at another server.
        /// </summary>
        public static string TokenUrl = Settings.Default.TokenUrl;

        public static String RequestData(string requestString, out string errorMessage)
        {
            string content = string.Empty;
            errorMessage = string.Empty;

            // A token fetch failure returns at once with empty content, and requestString is never
            // contacted.
            var token = GetFullAuthToken(out errorMessage);
            if (!String.IsNullOrEmpty(errorMessage))
                return content;

            try
            {
                WebClient wget = new WebClient();
                wget.Proxy = null;

                var req = WebRequest.Create(requestString) as HttpWebRequest;
                // The header value is the whole token text as returned by the token service, minus
                // surrounding double quotes.
                req.Headers.Add(HttpRequestHeader.Authorization, token);
                using (StreamReader sr = new StreamReader(req.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    content = sr.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Failed to get data: " + ex.Message;
            }

            return content;
        }

        public static string GetAuthToken()
        {
            string token = string.Empty;
            string errorMessage = string.Empty;
            var fullToken = GetFullAuthToken(out errorMessage);

            if (!String.IsNullOrEmpty(errorMessage))
                return token;

            // For a token text "X abc" this yields "?access_token=abc"; any text that does not
            // split into exactly two parts yields an empty string.
            var tokenTab = fullToken.Split(' ');
            if (tokenTab.Length == 2)
            {
                token = String.Format("?access_token={0}", tokenTab[1]);
            }

            return token;
        }

        public static string GetFullAuthToken(out string errorMessage)
        {
            errorMessage = string.Empty;
            string token = string.Empty;

            try
            {
                WebClient wget = new WebClient();
                wget.Proxy = null;

                var httpResponse = WebRequest.Create(TokenUrl) as HttpWebRequest;

                using (StreamReader sr = new StreamReader(httpResponse.GetResponse().GetResponseStream(), Encoding.UTF8))
                {
                    token = sr.ReadToEnd();
                    // Only leading and trailing double quotes are stripped, so a body "\"X abc\""
                    // becomes X abc.
                    token = token.Trim(new char[] { '"' });
                }
            }
            catch (Exception ex)
            {
                errorMessage = "Failed to get data: " + ex.Message;
            }

            return token;
        }
    }
}
