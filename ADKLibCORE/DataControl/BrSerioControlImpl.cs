using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Norvirex.Connection.Network.DataControlHttp;

namespace Norvirex.DataControl
{
    /// <summary>Base of the Phoenix (Serio) HTTP controls: the node's config, the HTTP calls and the control's own session.</summary>
    public abstract class BrSerioControlImpl
    {
        protected static readonly string HTTP_PREFIX = "http://";
        protected static readonly string HEADER_ACCEPT = "application/xml, text/xml";
        protected static readonly string HEADER_ACCEPT_ENCODING = "gzip, deflate";

        protected IBrSerioControlConfig config;

        private IBrSessionControl session;

        public class Config : BrSerioControlConfig { }

        protected BrSerioControlImpl(IBrSerioControlConfig config)
        {
            this.config = config;
        }

        protected static bool Cert(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors errors)
        {
            return true;
        }

        /// <summary>Keeps the control's own session alive when its interval has passed; a session the device dropped is opened anew on next use.</summary>
        protected void DispatchWhenFetchIntervalComing()
        {
            try
            {
                session?.MaintainSession(false).GetAwaiter().GetResult();
            }
            catch (IOException)
            {
                session = null;
            }
        }

        /// <summary>The control's own session id; the session is opened on first use.</summary>
        protected int getSessionIdOrException()
        {
            if (session == null)
            {
                session = BrSessionControl.Open(HTTP_PREFIX, config).GetAwaiter().GetResult();
            }
            return session.SessionID;
        }

        protected Task<BrHttpResponse> ExecuteGet(BrHttpRequestFactory factory, System.Uri uri)
        {
            return factory.Execute("GET", uri, null);
        }

        protected Task<BrHttpResponse> ExecutePut(BrHttpRequestFactory factory, System.Uri uri, HttpContent content)
        {
            return factory.Execute("PUT", uri, content);
        }

        protected Task<BrHttpResponse> ExecutePost(BrHttpRequestFactory factory, System.Uri uri, HttpContent content = null)
        {
            return factory.Execute("POST", uri, content);
        }

        /// <summary>A POST whose reply carries data (a GET cannot carry the request body).</summary>
        protected Task<BrHttpResponse> ExecutePostGet(BrHttpRequestFactory factory, System.Uri uri, HttpContent content)
        {
            return factory.Execute("POST", uri, content);
        }

        protected Task<BrHttpResponse> ExecuteDelete(BrHttpRequestFactory factory, System.Uri uri, HttpContent content)
        {
            return factory.Execute("DELETE", uri, content);
        }
    }
}
