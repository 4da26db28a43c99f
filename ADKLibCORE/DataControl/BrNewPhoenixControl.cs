/*
 * Calls the device's "phoenix" HTTP endpoints for status, settings, data port and actions through
 * the GET/POST/PUT/PostGet helpers of BrNewSerioControl. Each URL is the configured node name plus
 * "/phoenix" and an endpoint path, with the caller's session id added as a session_id query value
 * through BrTool.Set. Each request factory uses three retries, no redirects, an 8 KB buffer and
 * the Cert validation callback. WebException becomes BrPhoenixIOException carrying the HTTP
 * status, and ArgumentException is wrapped as a response format error.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Norvirex.Connection.Network.DataControlHttp;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Runtime.Serialization.Json;



namespace Norvirex.DataControl
{
    public class BrNewPhoenixControl : BrNewSerioControl, IBrNewPhoenixControl
    {
        /// <summary>
        /// Create BrNewPhoenixControl instance.
        /// It is needed to know the detail of the Serio config. Supply Serio Config to fill them.
        /// </summary>
        /// <param name="config">Serio config is some of infomation of Serio. It must not be changed after creation.</param>
        public BrNewPhoenixControl(IBrSerioControlConfig config) : base(config)
        {
        }

        /// <summary>
        /// Accept header sent on every request made through CreateSettingRequestFactory.
        /// </summary>
        private static readonly string SETTING_HEADER_ACCEPT = "*/*";
        private static readonly string DATAPORT_CONTENT_TYPE = "application/octet-stream";

        /// <summary>
        /// contentType stays null for requests without a typed body; the setting calls pass the
        /// MIME type, including any charset suffix.
        /// </summary>
        private static BrHttpRequestFactory CreateSettingRequestFactory(IBrSerioControlConfig config, string contentType = null)
        {
            return new BrHttpRequestFactory(new BrHttpRequestFactory.RequestInitializeContext
            {
                RetryCount = 3,
                Accept = SETTING_HEADER_ACCEPT,
                AllowAutoRedirect = false,
                BufferSize = 8192,
                Config = config,
                CertificateValidationCallback = Cert,
                ContentType = contentType
            });
        }

        /// <summary>
        /// The endpoint helpers below append their path to this base, for example
        /// ".../phoenix/dpk/status".
        /// </summary>
        private static string URI_BASE(IBrSerioControlConfig config)
        {
            return string.Format(HTTP_PREFIX + "{0}/phoenix", config.getPhoenixNodeName());
        }

        private static Uri URL_DPK_STATUS(IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/dpk/status");
        }

        private static Uri URL_DPK_SETTING(IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/dpk/setting");
        }

        private static Uri URL_DATAPORT(IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/data_port");
        }

        private static Uri URL_ACTION(IBrSerioControlConfig config)
        {
            return new Uri(URI_BASE(config) + "/action");
        }

        /// <summary>
        /// Sends a POST with no body to /action; the response is disposed unread, so only success
        /// or failure reaches the caller.
        /// </summary>
        public async Task ExecuteAction(IBrSessionControl session, BrAction action)
        {
            if (session == null)
            {
                throw new ArgumentException("Session control object must not be null. It should be made with IBrNewSerioControl.CreateSessionControl.");
            }

            try
            {
                var sessionId = session.SessionID;

                var url = URL_ACTION(_config);
                url = BrTool.Set(url, "session_id", sessionId.ToString());
                // GetActionString ignores its argument, so every action is sent as type "reboot".
                url = BrTool.Set(url, "type", GetActionString(action));

                using (var response = await (base.ExecutePost(CreateSettingRequestFactory(_config), url)).ConfigureAwait(false))
                {
                }
            }
            catch (WebException e)
            { 
                throw CreatePhoenixIOException(e, "Action has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// Uploads a setting with PUT; StreamContent reads SettingData from its current position,
        /// so the caller positions the stream first.
        /// </summary>
        public async Task ExecuteApplySetting(IBrSessionControl session, BrDPKSettingData applyData)
        {
            if (session == null || applyData == null || applyData.SettingData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            try
            {
                var sessionId = session.SessionID;
                var url = URL_DPK_SETTING(_config);
                url = BrTool.Set(url, "session_id", sessionId.ToString());

                var contentType = GetContentType(applyData.SettingType);

                var requestContent = new StreamContent(applyData.SettingData);
                requestContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                // Only JSON gets a charset: UTF-8 is set on the content header, and ";
                // charset=UTF-8" is added to the string handed to the request factory.
                if (applyData.SettingType == BrDPKSettingType.JSON)
                {
                    requestContent.Headers.ContentType.CharSet = "utf-8";
                    contentType += "; charset=UTF-8";
                }

                using (
                    var response =
                        await
                            this.ExecutePut(CreateSettingRequestFactory(_config, contentType), url, requestContent)
                                .ConfigureAwait(false))
                {
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "Put setting has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// Posts a binary request to /data_port. The response is copied into result when one is
        /// given, and otherwise discarded.
        /// </summary>
        public async Task ExecuteDataPort(IBrSessionControl session, Stream request, Stream result = null)
        {
            if (session == null || request == null)
            {
                throw new ArgumentNullException("Arguments stream must not be null. It should have data.");
            }

            try
            {
                var sessionId = session.SessionID;
                var url = URL_DATAPORT(_config);
                url = BrTool.Set(url, "session_id", sessionId.ToString());

                var requestContent = new StreamContent(request);
                requestContent.Headers.ContentType = new MediaTypeHeaderValue(DATAPORT_CONTENT_TYPE);

                using (var response = await this.ExecutePost(CreateSettingRequestFactory(_config), url, requestContent).ConfigureAwait(false))
                using (var responseStream = response.ResponseStream)
                {
                    if (result != null)
                    {
                        // Copies in 8 KB chunks and flushes after each chunk; result is not
                        // rewound afterwards, so the caller seeks before reading it.
                        var buffer = new byte[8192];

                        int readSizeOnce;
                        while ((readSizeOnce = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            result.Write(buffer, 0, readSizeOnce);
                            result.Flush();
                        }
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "Read data port has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// Reads /dpk/status and parses the body as JSON into BrDPKStatus; the as-cast yields null
        /// if ReadObject returns another type.
        /// </summary>
        public async Task<BrDPKStatus> ExecuteGetStatus(IBrSessionControl session)
        {
            try
            {
                var sessionId = session.SessionID;

                var url = URL_DPK_STATUS(_config);
                url = BrTool.Set(url, "session_id", sessionId.ToString());

                using (var response = await (base.ExecuteGet(CreateSettingRequestFactory(_config), url)).ConfigureAwait(false))
                using (var responseStream = response.ResponseStream)
                {
                    var serializer = new DataContractJsonSerializer(typeof(BrDPKStatus));
                    return serializer.ReadObject(responseStream) as BrDPKStatus;
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "Put setting has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// Posts a setting request and writes the returned setting into retrievedData. The returned
        /// type is taken from the response's content type, not from applyData.SettingType.
        /// </summary>
        public async Task<BrDPKSettingType> ExecuteRetrieveSetting(IBrSessionControl session, BrDPKSettingData applyData, Stream retrievedData)
        {
            if (session == null || applyData == null || applyData.SettingData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }
            if (retrievedData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            try
            {
                var sessionId = session.SessionID;
                var url = URL_DPK_SETTING(_config);
                url = BrTool.Set(url, "session_id", sessionId.ToString());

                var contentType = GetContentType(applyData.SettingType);

                var requestContent = new StreamContent(applyData.SettingData);
                requestContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                if (applyData.SettingType == BrDPKSettingType.JSON)
                {
                    requestContent.Headers.ContentType.CharSet = "utf-8";
                    contentType += "; charset=UTF-8";
                }

                using (var response = await ExecutePostGet(CreateSettingRequestFactory(_config, contentType), url, requestContent).ConfigureAwait(false))
                using (var responseStream = response.ResponseStream)
                {
                    // The type is read before the body is copied. The comparison is exact, so a
                    // content type carrying parameters falls back to JSON.
                    var retrievedType = GetDPKSettingType(response.ContentType);

                    var buffer = new byte[8192];

                    int readSizeOnce;
                    while ((readSizeOnce = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        retrievedData.Write(buffer, 0, readSizeOnce);
                        retrievedData.Flush();
                    }
                    return retrievedType;
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "Put setting has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// DPK maps to application/zip, EDPK to application/octet-stream, and JSON or any other
        /// value to application/json; the empty JSON case falls into default.
        /// </summary>
        private static string GetContentType(BrDPKSettingType type)
        {
            var contentType = "application/json";
            switch (type)
            {
                case BrDPKSettingType.DPK:
                    contentType = "application/zip";
                    break;
                case BrDPKSettingType.EDPK:
                    contentType = "application/octet-stream";
                    break;
                case BrDPKSettingType.JSON:
                // nop
                default: break;
            }
            return contentType;
        }

        /// <summary>
        /// The reverse of GetContentType: any string other than the zip or octet-stream types, null
        /// included, gives JSON.
        /// </summary>
        private static BrDPKSettingType GetDPKSettingType(string contentType)
        {
            var type = BrDPKSettingType.JSON;
            switch (contentType)
            {
                case "application/zip":
                    type = BrDPKSettingType.DPK;
                    break;
                case "application/octet-stream":
                    type = BrDPKSettingType.EDPK;
                    break;
                case "application/json":
                // nop
                default: break;
            }
            return type;
        }

        /// <summary>
        /// The status code is appended with no separator, for example "Action has failed.404"; it
        /// is 0 when the failure carries no HttpWebResponse, as with a connection failure.
        /// </summary>
        private static BrPhoenixIOException CreatePhoenixIOException(WebException webException, string errorMessageBase)
        {
            var httpResponse = webException.Response as HttpWebResponse;
            var statusCode = httpResponse != null ? (int)httpResponse.StatusCode : 0;
            return new BrPhoenixIOException(errorMessageBase + statusCode, webException, statusCode);
        }

        private static string GetActionString(BrAction action)
        {
            return "reboot";
        }
    }
}
