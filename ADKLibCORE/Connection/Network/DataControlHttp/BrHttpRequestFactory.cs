using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using Norvirex.DataControl;

namespace Norvirex.Connection.Network.DataControlHttp
{
    /// <summary>Sends one Phoenix HTTP request per call with HttpWebRequest: a non-2xx reply or a failure raises WebException (with the HttpWebResponse, if any).</summary>
    public class BrHttpRequestFactory
    {
        public class RequestInitializeContext
        {
            public int RetryCount { get; set; }
            public string Accept { get; set; }
            public string AcceptEncoding { get; set; }
            public bool AllowAutoRedirect { get; set; }
            public int BufferSize { get; set; }
            public int ReadWriteTimeout { get; set; }
            public IBrSerioControlConfig Config { get; set; }
            public RemoteCertificateValidationCallback CertificateValidationCallback { get; set; }
            public string ContentType { get; set; }
        }

        private readonly RequestInitializeContext ctx;

        public BrHttpRequestFactory(RequestInitializeContext ctx)
        {
            this.ctx = ctx;
        }

        /// <summary>Failures without an HTTP reply are retried up to RetryCount times.</summary>
        /// <param name="withCredentials">sends the config's user and password (HTTP Basic)</param>
        public async Task<BrHttpResponse> Execute(string method, Uri uri, HttpContent content, bool withCredentials = false)
        {
            byte[] body = content == null ? null : await content.ReadAsByteArrayAsync().ConfigureAwait(false);
            for (int attempt = 0; ; attempt++)
            {
                HttpWebRequest request = WebRequest.CreateHttp(uri);
                request.Method = method;
                request.Accept = ctx.Accept;
                request.UserAgent = ctx.Config?.getUA();
                request.AllowAutoRedirect = ctx.AllowAutoRedirect;
                request.ServerCertificateValidationCallback = ctx.CertificateValidationCallback;
                if (ctx.ReadWriteTimeout > 0)
                {
                    request.ReadWriteTimeout = ctx.ReadWriteTimeout;
                }
                if (ctx.AcceptEncoding != null)
                {
                    request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                }
                if (withCredentials)
                {
                    string user = ctx.Config.getUsername() + ":" + ctx.Config.getPassword();
                    request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));
                }
                try
                {
                    if (body != null)
                    {
                        request.ContentType = content.Headers.ContentType?.ToString() ?? ctx.ContentType;
                        request.ContentLength = body.Length;
                        using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                        {
                            await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                        }
                    }
                    return new BrHttpResponse((HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false));
                }
                catch (WebException e) when (e.Response == null && attempt < ctx.RetryCount)
                {
                }
            }
        }
    }
}
