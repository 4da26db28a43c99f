using System;
using System.Diagnostics;
using System.Net;
using System.Text.Json;
using System.Threading.Tasks;
using Norvirex.Connection.Network.DataControlHttp;

namespace Norvirex.DataControl
{
    /// <summary>A Phoenix session: opened with the config's credentials (POST /session), kept alive (PUT), closed on Dispose (DELETE).</summary>
    public class BrSessionControl : IBrSessionControl
    {
        private static readonly long MAINTAIN_INTERVAL = 15 * 1000;

        private readonly BrHttpRequestFactory factory;
        private readonly Uri sessionUri;
        private readonly Stopwatch sinceMaintained = Stopwatch.StartNew();
        private bool disposed;

        public int SessionID { get; }

        private BrSessionControl(BrHttpRequestFactory factory, Uri sessionUri, int sessionId)
        {
            this.factory = factory;
            this.sessionUri = BrTool.Set(sessionUri, "session_id", sessionId.ToString());
            SessionID = sessionId;
        }

        public static async Task<IBrSessionControl> Open(string httpPrefix, IBrSerioControlConfig config)
        {
            var factory = new BrHttpRequestFactory(new BrHttpRequestFactory.RequestInitializeContext { RetryCount = 3, Accept = "*/*", Config = config });
            var uri = new Uri(httpPrefix + config.getPhoenixNodeName() + "/phoenix/session");
            try
            {
                using (var response = await factory.Execute("POST", BrTool.Set(uri, "lock_policy", config.getSessionLockPolicy().ToString()), null, true).ConfigureAwait(false))
                using (var json = JsonDocument.Parse(response.ResponseStream))
                {
                    return new BrSessionControl(factory, uri, json.RootElement.GetProperty("session_id").GetInt32());
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "Open session has failed.");
            }
        }

        public async Task MaintainSession(bool force)
        {
            if (!force && sinceMaintained.ElapsedMilliseconds < MAINTAIN_INTERVAL)
            {
                return;
            }
            try
            {
                using (await factory.Execute("PUT", sessionUri, null).ConfigureAwait(false))
                {
                }
                sinceMaintained.Restart();
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "Maintain session has failed.");
            }
        }

        private static BrPhoenixIOException CreatePhoenixIOException(WebException e, string errorMessageBase)
        {
            int statusCode = e.Response is HttpWebResponse r ? (int)r.StatusCode : 0;
            return new BrPhoenixIOException(errorMessageBase + statusCode, e, statusCode);
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            try
            {
                factory.Execute("DELETE", sessionUri, null).GetAwaiter().GetResult().Dispose();
            }
            catch (WebException)
            {
                // the device has closed it already or is gone
            }
        }
    }
}
