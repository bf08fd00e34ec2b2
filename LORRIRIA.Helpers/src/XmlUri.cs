/*
 * Holds a URI as a plain settable string, with implicit conversions to and from System.Uri that
 * map null to null in both directions.
 */
using System;

namespace LORRIRIA.Helpers
{
    public class XmlUri
    {
        public string Uri { get; set; }

        public static implicit operator Uri(XmlUri xmlUri)
        {
            if (xmlUri == null) return null;
            if (xmlUri.Uri != null)
                return new Uri(xmlUri.Uri);
            return null;
        }

        public static implicit operator XmlUri(Uri uri)
        {
            if (uri == null) return null;
            return new XmlUri { Uri = uri.ToString() };
        }
    }
}
