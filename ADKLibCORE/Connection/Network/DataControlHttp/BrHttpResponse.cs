using System;
using System.IO;
using System.Net;

namespace Norvirex.Connection.Network.DataControlHttp
{
    /// <summary>A successful Phoenix HTTP reply.</summary>
    public class BrHttpResponse : IDisposable
    {
        private readonly HttpWebResponse response;

        public BrHttpResponse(HttpWebResponse response)
        {
            this.response = response;
        }

        public Stream ResponseStream => response.GetResponseStream();

        /// <summary>The bare media type (no parameters), null if the reply has none.</summary>
        public string ContentType => string.IsNullOrEmpty(response.ContentType) ? null : response.ContentType.Split(';')[0].Trim();

        public void Dispose()
        {
            response.Dispose();
        }
    }
}
