// Stand-in for Proyecto26's RestClient for Unity: the options of one request, with the fields
// that the game's scripts set.
using System.Collections.Generic;

namespace Proyecto26
{
    public class RequestHelper
    {
        public string Uri { get; set; }

        /// <summary>Ignored by RestClient.Get/Post/Put/Delete, which each send their own method.</summary>
        public string Method { get; set; }

        /// <summary>The Content-Type of BodyString; a SimpleForm is always sent form-urlencoded.</summary>
        public string ContentType { get; set; }

        public Dictionary<string, string> Headers { get; set; }

        /// <summary>Sent as an application/x-www-form-urlencoded body.</summary>
        public Dictionary<string, string> SimpleForm { get; set; }

        /// <summary>Sent as the raw body, with ContentType.</summary>
        public string BodyString { get; set; }
    }
}
