/*
 * Sends HTTP requests to a device's phoenix endpoints for DPK settings, status, capabilities,
 * received faxes, phone books, a raw data port and device actions. Each call builds its URL from
 * URI_BASE. Session-based calls first run DispatchWhenFetchIntervalComing, then add session_id
 * from getSessionIdOrException, and then send through an inherited Execute* helper with a
 * BrHttpRequestFactory. XML calls reuse four factories built in the constructor, while setting,
 * status, data port and action calls build a new factory each time. Fetched capabilities are
 * cached in mCap until invalidateMfpCapabilities clears it, and WebException or ArgumentException
 * raised inside a request is rethrown as BrPhoenixIOException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization.Json;
using Norvirex.Connection.Network.DataControlHttp;

namespace Norvirex.DataControl
{
    /// <summary>
    /// Builds on BrSerioControlImpl and uses its config, HTTP_PREFIX, header constants, Cert
    /// callback, session id and Execute* helpers.
    /// </summary>
    public class BrPhoenixControlImpl : BrSerioControlImpl, IBrPhoenixControl, IBrSerioControl
    {
        /// <summary>
        /// Accept header for the setting factory, so the device may answer with any media type;
        /// ExecuteRetrieveSetting maps that type back to a setting type.
        /// </summary>
        private static readonly string SETTING_HEADER_ACCEPT = "*/*";

        /// <summary>
        /// A single BrNullCapabilities instance shared through the class.
        /// </summary>
        public static IBrCapabilities NULL_CAPS = new BrNullCapabilities();
        /// <summary>
        /// Sent as the mode parameter on every add, update and delete phone book request.
        /// </summary>
        public static string PB_MODE_STRICT = "strict";
        public static string PB_MODE_LOOSE = "loose";

        /// <summary>
        /// Content-Type given to the data port request body.
        /// </summary>
        private static readonly string DATAPORT_CONTENT_TYPE = "application/octet-stream";

        /// <summary>
        /// Builds a new factory on each call, with three retries, no redirects, an 8192-byte buffer
        /// and an accept-anything header. contentType is passed through as given, so the setting
        /// methods hand it the same value they put on the body, including the JSON charset suffix.
        /// Status, data port and action calls pass null.
        /// </summary>
        private BrHttpRequestFactory createSettingRequestFactory(string contentType = null)
        {

            return new BrHttpRequestFactory(new BrHttpRequestFactory.RequestInitializeContext()
            {
                RetryCount = 3,
                Accept = SETTING_HEADER_ACCEPT,
                AllowAutoRedirect = false,
                BufferSize = 8192,
                Config = this.config,
                CertificateValidationCallback = Cert,
                ContentType = contentType,
            });
        }

        //status	curl --insecure http://192.168.1.11:30261/2/phoenix/dpk/status
        private Uri URL_DPK_STATUS()
        {
            // Status endpoint under URI_BASE; ExecuteGetStatus adds session_id to it.
            return new Uri(this.URI_BASE() + "/dpk/status");
        }

        //setting	curl --insecure http://192.168.1.11:30261/2/phoenix/dpk/setting
        private Uri URL_DPK_SETTING()
        {
            // Shared by ExecuteApplySetting, which sends a PUT, and ExecuteRetrieveSetting, which
            // goes through ExecutePostGet.
            return new Uri(URI_BASE() + "/dpk/setting");
        }

        /// <param name="applyData">The appliyData</param>
        /// <summary>Put setting file.</summary>
        public async Task ExecuteApplySetting(BrDPKSettingData applyData)
        {
            // Validation runs before the try block, so this ArgumentException reaches the caller
            // as is and is not rewrapped by the ArgumentException handler below.
            if (applyData == null || applyData.SettingData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            // Runs before the session id is read, as in every session-based call here.
            DispatchWhenFetchIntervalComing();
            try
            {
                int sessionId = getSessionIdOrException();//getSessonId
                Uri uri = URL_DPK_SETTING(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI

                // Maps DPK to application/zip, EDPK to application/octet-stream, and JSON or any
                // other value to application/json.
                string contentType = GetContentType(applyData.SettingType);
                StreamContent content = new StreamContent(applyData.SettingData);
                content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                // Only JSON gets a charset. The header gets utf-8, and the string given to the
                // factory becomes, for example, 'application/json; charset=UTF-8'.
                if (applyData.SettingType == BrDPKSettingType.JSON)
                {
                    content.Headers.ContentType.CharSet = "utf-8";
                    contentType += "; charset=UTF-8";
                }

                // Only the completion of the PUT matters here; the response body is never read and
                // the response is disposed right away.
                using (BrHttpResponse response = await this.ExecutePut(this.createSettingRequestFactory(contentType), uri, content).ConfigureAwait(false))
                {
                }
            }
            catch (System.Net.WebException e)
            {
                // CreatePhoenixIOException appends the HTTP status code, or 0, to this message.
                throw CreatePhoenixIOException(e, "Put setting has failed.");
            }
            catch (ArgumentException e)
            {
                // Any ArgumentException raised inside the try block, for example while building
                // the URI or header, is wrapped as BrPhoenixIOException.
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <param name="applyData"></param>
        /// <param name="retrievedData"></param>
        /// <returns>BrSettingType; this method does not always retrieve type of applyData</returns>
        /// <summary>Put setting file.</summary>
        public async Task<BrDPKSettingType> ExecuteRetrieveSetting(BrDPKSettingData applyData, Stream retrievedData)
        {
            // As in ExecuteApplySetting, both checks run before the try block, so their
            // ArgumentException is not rewrapped.
            if (applyData == null || applyData.SettingData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }
            if (retrievedData == null)
            {
                throw new ArgumentException("Setting data must not be null. It should be made with either of json/dpk/edpk.");
            }

            DispatchWhenFetchIntervalComing();

            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                Uri uri = URL_DPK_SETTING(); //this is a URL which will Get

                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI

                string contentType = GetContentType(applyData.SettingType);
                StreamContent content = new StreamContent(applyData.SettingData);
                content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
                if (applyData.SettingType == BrDPKSettingType.JSON)
                {
                    content.Headers.ContentType.CharSet = "utf-8";
                    contentType += "; charset=UTF-8";
                }

                // Sends the setting body and reads a setting back from the same URI. The returned
                // type comes from the response Content-Type and does not depend on
                // applyData.SettingType.
                using (BrHttpResponse response = await this.ExecutePostGet(this.createSettingRequestFactory(contentType), uri, content).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        // Read before the body is copied. For example, 'application/zip' gives
                        // DPK, while an unmatched value falls back to JSON.
                        BrDPKSettingType resultDPKSettingType = GetDPKSettingType(response.ContentType);

                        // Copies the body into retrievedData in 8192-byte chunks and flushes after
                        // each one; retrievedData is not disposed here.
                        byte[] buffer = new byte[8192];
                        int length = 0;
                        while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            retrievedData.Write(buffer, 0, length);
                            retrievedData.Flush();
                        }

                        return resultDPKSettingType;
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                throw CreatePhoenixIOException(e, "Put setting has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// Reads device status with the setting factory and no content type, then deserializes the
        /// JSON body with DataContractJsonSerializer.
        /// </summary>
        public async Task<BrDPKStatus> ExecuteGetStatus()
        {
            DispatchWhenFetchIntervalComing();

            try
            {
                int sessionId = getSessionIdOrException();//getSessonId
                Uri uri = URL_DPK_STATUS(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI

                using (BrHttpResponse response = await this.ExecuteGet(this.createSettingRequestFactory(null), uri).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(BrDPKStatus));

                        // The 'as' cast yields null rather than throwing if ReadObject returns an
                        // object of another type.
                        return ser.ReadObject(stream) as BrDPKStatus;
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                throw CreatePhoenixIOException(e, "Put setting has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// application/json is kept as the default, so any enum value not listed below is sent as
        /// JSON.
        /// </summary>
        private static string GetContentType(BrDPKSettingType type)
        {
            string result = "application/json"; //JSON

            switch (type)
            {
                case BrDPKSettingType.DPK:
                    result = "application/zip";
                    break;
                case BrDPKSettingType.EDPK:
                    result = "application/octet-stream";
                    break;
                case BrDPKSettingType.JSON:
                    break;
            }

            return result;
        }

        /// <summary>
        /// Inverse of GetContentType using an exact, case-sensitive string match. Null, a value
        /// with parameters such as 'application/zip; x=y', or any other unmatched string yields
        /// JSON.
        /// </summary>
        private static BrDPKSettingType GetDPKSettingType(string contentType)
        {
            BrDPKSettingType result = BrDPKSettingType.JSON;

            switch (contentType)
            {
                case "application/zip":
                    result = BrDPKSettingType.DPK;
                    break;
                case "application/octet-stream":
                    result = BrDPKSettingType.EDPK;
                    break;
                case "application/json":
                    break;
            }

            return result;
        }

        private string URI_BASE()
        {
            // Puts the configured node name after HTTP_PREFIX and appends '/phoenix'; every
            // endpoint URL in this class is built on this string.
            return string.Format(HTTP_PREFIX + "{0}/phoenix", config.getPhoenixNodeName());
        }

        private Uri URL_CAPABILITIES()
        {
            return new Uri(URI_BASE() + "/capabilities");
        }

        private Uri URL_STATUSES()
        {
            return new Uri(URI_BASE() + "/statuses");
        }

        private Uri URL_PB_DIALS()
        {
            return new Uri(URI_BASE() + "/address_book/dials");
        }

        private Uri URL_PB_GROUPS()
        {
            return new Uri(URI_BASE() + "/address_book/groups");
        }

        private Uri URL_FAX_RX_INDEX()
        {
            return new Uri(URI_BASE() + "/faxes/rx/index");
        }

        private Uri URL_FAX_RX_IMAGES()
        {
            return new Uri(URI_BASE() + "/faxes/rx/images");
        }

        /// <param name="node">You can write it "192.168.1.11:30261/2", the part after ":" would be ignored</param>
        public BrPhoenixControlImpl(string node, string ua)
            : this(new Config()
            {
                nodeName = node,
                UA = ua,
            })
        {

        }

        //object lockObj
        private object lockObj = new object();

        //BrSerioControlImpl
        public BrPhoenixControlImpl(IBrSerioControlConfig config)
            : base(config)
        {
            // The four XML factories are created once per instance. capsFactory serves capability
            // reads, vcardFactory phone book reads, responsesFactory every write that returns
            // BrResponses, and faxFactory fax feed and image reads.
            capsFactory = createMyRequestFactory(BrMfpCapabilities.NAMESPACE_DICTIONARY);
            vcardFactory = createMyRequestFactory(BrVcards.NAMESPACE_DICTIONARY);
            responsesFactory = createMyRequestFactory(BrResponses.NAMESPACE_DICTIONARY);
            faxFactory = createMyRequestFactory(BrFaxFeed.NAMESPACE_DICTIONARY);
        }

        /// <summary>
        /// Unlike the setting factory, this sends the base Accept and Accept-Encoding headers and
        /// sets a 60000 ms read/write timeout; the retry, redirect and buffer settings are the
        /// same.
        /// </summary>
        private BrHttpRequestFactory createMyRequestFactory(XmlSerializerNamespaces namespaceDictionary)
        {
            return new BrHttpRequestFactory(
                new BrHttpRequestFactory.RequestInitializeContext()
                {
                    RetryCount = 3,
                    Accept = HEADER_ACCEPT,
                    AcceptEncoding = HEADER_ACCEPT_ENCODING,
                    AllowAutoRedirect = false,
                    BufferSize = 8192,
                    ReadWriteTimeout = 60000, //1 minitue
                    Config = this.config,
                    CertificateValidationCallback = Cert,
                }
            );
        }

        /// <summary>
        /// Returns this same instance.
        /// </summary>
        public IBrPhoenixControl init()
        {
            lock (lockObj)
            {
            }
            return this;
        }

        /// <summary>
        /// Returns defaultCaps when the fetch yields null or throws an IOException; other exception
        /// types propagate to the caller.
        /// </summary>
        public async Task<IBrCapabilities> getMfpCapabilities(IBrCapabilities defaultCaps)
        {
            try
            {
                IBrCapabilities result = await getMfpCapabilities().ConfigureAwait(false);
                if (result == null)
                {
                    return defaultCaps;
                }
                return result;
            }
            catch (System.IO.IOException)
            {
                return defaultCaps;
            }
        }

        /// <summary>capabilities取得APIを利用してdeviceのcapabilitiesノードを使って、step10で作成されたMfpCapabilitiesクラスを返します。現在のcapabilitiesはOpenAPIの仕様に依存し、必ずしも最新のものではありません。</summary>
        public async Task<IBrCapabilities> getMfpCapabilities()
        {
            // A non-null mCap is returned without a request; otherwise ExecuteGetMfpCapabilities
            // fetches capabilities and stores them in mCap.
            IBrCapabilities caps = this.mCap;

            if (caps == null) caps = await ExecuteGetMfpCapabilities().ConfigureAwait(false);

            return caps;
        }

        /// <summary>capabilities情報を無効にする。次にゲットしたときは、装置から取得します。</summary>
        public void invalidateMfpCapabilities()
        {
            // Clears the cache under lockObj, so the next getMfpCapabilities() call goes to the
            // device again.
            lock (lockObj)
            {
                mCap = null;
            }
        }

        /// <param name="withoutConstrained"></param>
        /// <summary>指定された依存関係を削除したCapabilitiesを返します。</summary>
        public async Task<IBrCapabilities> getMfpCapabilities(BrConstrained[] withoutConstrained)
        {
            // The cached or fetched capabilities go through DeepCloneForDataControl before nodes
            // are removed, and the cast requires the result to be a BrMfpCapabilities.
            BrMfpCapabilities caps = BrDeepCopyUtil.DeepCloneForDataControl<BrMfpCapabilities>((BrMfpCapabilities)await getMfpCapabilities().ConfigureAwait(false));

            List<string> targetList = new List<string>();

            // copy to new list
            foreach (BrConstrained c in withoutConstrained)
            {
                // Constraints are matched by their ToString names; a duplicate in the array simply
                // appears twice in the list.
                targetList.Add(c.ToString());
            }

            try
            {
                BrConstrainedHelper.removeConstrainedNodes<BrMfpCapabilities>(caps, targetList);
            }
            catch (BrIllegalFormatException e)
            {
                // A format problem found while removing nodes is turned into BrPhoenixIOException.
                throw new BrPhoenixIOException("parse error. unsupported structures", e);
            }

            return caps;
        }


        /// <summary>capabilities取得APIを利用してdeviceのcapabilitiesノードを使って、step10で作成されたMfpCapabilitiesクラスを返します。現在のcapabilitiesはOpenAPIの仕様に依存し、必ずしも最新のものではありません。</summary>
        public async Task<IBrCapabilities> ExecuteGetMfpCapabilities()
        {
            // Unlike the other device calls here, this one neither calls
            // DispatchWhenFetchIntervalComing nor adds session_id.
            try
            {
                using (BrHttpResponse response = await ExecuteGet(capsFactory, URL_CAPABILITIES()).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // Copies the whole response into memory in 4096-byte chunks, then
                            // rewinds to position 0 so the parser starts at the beginning.
                            byte[] buffer = new byte[4096];
                            int length = 0;
                            while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                ms.Write(buffer, 0, length);
                                ms.Flush();
                            }
                            ms.Seek(0, SeekOrigin.Begin);

                            BrMfpCapabilities caps = null;
                            try
                            {
                                caps = BrXmlRootElement.Parse<BrMfpCapabilities>(ms);
                            }
                            catch (Exception pe)
                            {
                                throw pe;
                            }

                            // A parsed document whose isSuccess is false is rejected. A null caps
                            // at this point raises a NullReferenceException, which the handler
                            // below turns into BrPhoenixIOException.
                            if (!caps.isSuccess())
                            {
                                throw new BrPhoenixIOException("capabilities result error");
                            }

                            // constraints update
                            BrConstrainedHelper.updateChild(caps);
                            // Stored only after the success check and the constraint update. Later
                            // getMfpCapabilities() calls return this object until
                            // invalidateMfpCapabilities runs.
                            mCap = caps;
                            return caps;
                        }
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecuteGet failed=");
            }
            catch (NullReferenceException e)
            {
                // The message embeds the full exception text because no cause is passed to the
                // constructor.
                throw new BrPhoenixIOException("parse error \n" + e.ToString());
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        /// <summary>fax取得APIを利用してdeviceのfax_feedノードを使って、step10で作成されたBrFaxFeedクラスを返します。</summary>
        public async Task<BrFaxFeed> ExecuteGetFaxFeed()
        {
            // Each public fax and phone book entry point runs DispatchWhenFetchIntervalComing and
            // then hands off to a private do* method that makes the request.
            DispatchWhenFetchIntervalComing();
            return await doExecuteGetFaxFeed().ConfigureAwait(false);
        }

        /// <summary>actual process for fax feed</summary>
        private async Task<BrFaxFeed> doExecuteGetFaxFeed()
        {
            try
            {
                int sessionId = getSessionIdOrException();//getSessonId
                Uri uri = URL_FAX_RX_INDEX(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                using (BrHttpResponse response = await ExecuteGet(faxFactory, uri).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        // Parses the XML straight from the response stream, without buffering it
                        // first.
                        return BrXmlRootElement.Parse<BrFaxFeed>(stream);
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecuteGet failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        /// <summary>fax結果処理を完了させるため、受信処理の結果をデバイスへ登録します。</summary>
        public async Task<BrResponses> ExecuteUpdateFaxFeed(BrFaxFeed feed)
        {
            DispatchWhenFetchIntervalComing();
            return await doExecuteUpdateFaxFeed(feed).ConfigureAwait(false);
        }

        /// <summary>actual process for fax feed</summary>
        private async Task<BrResponses> doExecuteUpdateFaxFeed(BrFaxFeed feed)
        {
            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                Uri uri = URL_FAX_RX_INDEX(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                // Serializes the feed as XML under the root element 'feed' and PUTs it to the same
                // rx/index URI it was read from; the reply is parsed as BrResponses.
                var body = BrXmlHttpContent.Create<BrFaxFeed>(BrFaxFeed.NAMESPACE_DICTIONARY, "feed", feed);
                using (BrHttpResponse response = await this.ExecutePut(this.responsesFactory, uri, body).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        return BrXmlRootElement.Parse<BrResponses>(stream);
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecutePut failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        /// <param name="os">Write of imagedata OutputStream should be transferred to an arbitrary</param>
        public async Task ExecuteGetFaxImage(Stream os, BrFaxEntry entry)
        {
            DispatchWhenFetchIntervalComing();
            await doExecuteGetFaxImage(os, entry).ConfigureAwait(false);
        }

        /// <param name="os">Write of imagedata OutputStream should be transferred to an arbitrary</param>
        /// <summary>actual process for fax entry</summary>
        private async Task doExecuteGetFaxImage(Stream os, BrFaxEntry entry)
        {
            // These checks run before the try block, so this ArgumentException and the
            // missing-image BrPhoenixIOException reach the caller unwrapped.
            if (os == null || entry == null)
            {
                throw new ArgumentException("args=null");
            }
            String imageId = entry.getImageId();
            if (imageId == null)
            {
                throw new BrPhoenixIOException("FaxEntry#getImageId()=null");
            }

            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                Uri uri = URL_FAX_RX_IMAGES(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI 
                // The images URI carries both session_id and image_id.
                uri = BrTool.Set(uri, "image_id", imageId);//SetPATH ImageID in the URI 
                using (BrHttpResponse response = await this.ExecuteGet(this.faxFactory, uri).ConfigureAwait(false))
                {
                    // URI bug?: without content-type header the actual response have "text/xml".
                    // 応答ヘッダが在しない場合、text/xml の不都合問題はここだった。
                    String contentType = response.ContentType;
                    // Only image/tiff is accepted, compared ignoring case. A null value,
                    // 'text/xml' or any other value throws before the body is read.
                    if (contentType == null || !contentType.Equals("image/tiff", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new BrPhoenixIOException("wrong content type=" + (contentType == null ? "null" : contentType));
                    }
                    using (Stream stream = response.ResponseStream)
                    {
                        // Copies the image in 10240-byte chunks and flushes os after each one; os
                        // is left open for the caller.
                        byte[] buff = new byte[1024 * 10];
                        int length = 0;
                        while ((length = stream.Read(buff, 0, buff.Length)) > 0)
                        {
                            os.Write(buff, 0, length);
                            os.Flush();
                        }
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecuteGet failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        /// <summary>phonebook取得APIを利用してdeviceのaddressbookノードを使って、BrVcardsクラスを返します。</summary>
        public async Task<BrVcards> ExecuteGetPhoneBook(BrPhoneBookType phoneBookType)
        {
            DispatchWhenFetchIntervalComing();
            return await doExecuteGetPhoneBook(phoneBookType).ConfigureAwait(false);
        }

        /// <summary>actual process for get phone book feed</summary>
        private async Task<BrVcards> doExecuteGetPhoneBook(BrPhoneBookType phoneBookType)
        {
            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId

                // The phone book type selects an entry in BrPhoneBook.PhoneBooks. Its isGroup flag
                // picks the groups or dials URL, and its type and name are added only when they
                // are non-null.
                BrPhoneBook pb = BrPhoneBook.PhoneBooks[phoneBookType];
                Uri uri = pb.isGroup() ? URL_PB_GROUPS() : URL_PB_DIALS(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                if (pb.getType() != null)
                    uri = BrTool.Set(uri, "type", pb.getType());//SetPATH type in the URI
                if (pb.getName() != null)
                    uri = BrTool.Set(uri, "name", pb.getName());//SetPATH name in the URI

                using (BrHttpResponse response = await this.ExecuteGet(this.vcardFactory, uri).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        //URI bug?: without content-type header, the actual response have "text/xml".
                        BrVcards vcards = BrXmlRootElement.Parse<BrVcards>(stream);
                        // Tags the result with the requested type; add, update and delete read it
                        // back through getPhoneBookType to build the same URI.
                        vcards.setPhoneBookType(phoneBookType);
                        return vcards;
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecuteGet failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        public async Task<BrResponses> ExecuteAddPhoneBook(BrVcards vcards)
        {
            DispatchWhenFetchIntervalComing();
            return await doExecuteAddPhoneBook(vcards).ConfigureAwait(false);
        }

        private async Task<BrResponses> doExecuteAddPhoneBook(BrVcards vcards)
        {
            // A null or empty vcard list returns an empty BrResponses without reading the session
            // id or contacting the device.
            if (vcards.getVcard() == null || vcards.getVcard().Count == 0)
            {
                return new BrResponses();
            }
            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                BrPhoneBook pb = BrPhoneBook.PhoneBooks[vcards.getPhoneBookType()];
                Uri uri = pb.isGroup() ? URL_PB_GROUPS() : URL_PB_DIALS(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                if (pb.getType() != null)
                    uri = BrTool.Set(uri, "type", pb.getType());//SetPATH type in the URI
                if (pb.getName() != null)
                    uri = BrTool.Set(uri, "name", pb.getName());//SetPATH name in the URI
                // Add, update and delete all send mode=strict; reads send no mode.
                uri = BrTool.Set(uri, "mode", PB_MODE_STRICT);//SetPATH mode="strict" in the URI
                var body = BrXmlHttpContent.Create<BrVcards>(BrVcards.NAMESPACE_DICTIONARY, "vcards", vcards);
                // Add uses POST, update uses PUT and delete uses DELETE, all with the same URI
                // shape and the same XML body.
                using (BrHttpResponse response = await this.ExecutePost(this.responsesFactory, uri, body).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        BrResponses responses = BrXmlRootElement.Parse<BrResponses>(stream);
                        // Ids are copied back only when the overall status equals 100; for any
                        // other status the vcards stay unchanged and the responses are still
                        // returned.
                        if (responses.getStatus() == 100)
                        {
                            // 成功時のみ、端末からの応答データから登録VCARDのIDを更新する 
                            // 注意：パラメータ証書は、送信データのIDのみを更新します。
                            updateVcardIds(vcards.getVcard(), responses.getResponse());
                        }
                        return responses;
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecutePost failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        //add成功後にvcardsのidを更新する
        private void updateVcardIds(List<BrVcard> vcard, List<BrResponse> response)
        {
            //コンフォーマンステスト　71774対応
            if (vcard == null || response == null)
            {
                throw new BrPhoenixIOException("Execute result vcard or response =null");
            }
            // Responses pair with vcards by index, so the counts must match; for example, 3 vcards
            // with 2 responses throws.
            if (vcard.Count != response.Count)
            {
                throw new BrPhoenixIOException("Execute result vcard.size(" + vcard.Count + " != response.size(" + response.Count + ")");
            }
            // Example: vcards A, B, C with responses [success id 12, failure, success id -1] set
            // only A's id to 12, and B and C keep their ids.
            for (int i = 0; i < vcard.Count; i++)
            {
                BrResponse r = response[i];
                if (r.isSuccess())
                {
                    int key = r.getId();
                    if (key != -1)
                    {
                        vcard[i].setId(key);
                    }
                }
            }
        }

        public async Task<BrResponses> ExecuteUpdatePhoneBook(BrVcards vcards)
        {
            DispatchWhenFetchIntervalComing();
            return await doExecuteUpdatePhoneBook(vcards).ConfigureAwait(false);
        }

        private async Task<BrResponses> doExecuteUpdatePhoneBook(BrVcards vcards)
        {
            // Same empty-list shortcut as add.
            if (vcards.getVcard() == null || vcards.getVcard().Count == 0)
            {
                return new BrResponses();
            }
            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                BrPhoneBook pb = BrPhoneBook.PhoneBooks[vcards.getPhoneBookType()];
                Uri uri = pb.isGroup() ? URL_PB_GROUPS() : URL_PB_DIALS(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                if (pb.getType() != null)
                    uri = BrTool.Set(uri, "type", pb.getType());//SetPATH type in the URI
                if (pb.getName() != null)
                    uri = BrTool.Set(uri, "name", pb.getName());//SetPATH name in the URI
                uri = BrTool.Set(uri, "mode", PB_MODE_STRICT);//SetPATH mode="strict" in the URI
                var body = BrXmlHttpContent.Create<BrVcards>(BrVcards.NAMESPACE_DICTIONARY, "vcards", vcards);
                // Unlike add, update does not copy ids back into vcards from the responses.
                using (BrHttpResponse response = await this.ExecutePut(this.responsesFactory, uri, body).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        return BrXmlRootElement.Parse<BrResponses>(stream);
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecutePut failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        public async Task<BrResponses> ExecuteDeletePhoneBook(BrVcards vcards)
        {
            DispatchWhenFetchIntervalComing();
            return await doExecuteDeletePhoneBook(vcards).ConfigureAwait(false);
        }

        private async Task<BrResponses> doExecuteDeletePhoneBook(BrVcards vcards)
        {
            if (vcards.getVcard() == null || vcards.getVcard().Count == 0)
            {
                return new BrResponses();
            }
            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                BrPhoneBook pb = BrPhoneBook.PhoneBooks[vcards.getPhoneBookType()];
                Uri uri = pb.isGroup() ? URL_PB_GROUPS() : URL_PB_DIALS(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                if (pb.getType() != null)
                    uri = BrTool.Set(uri, "type", pb.getType());//SetPATH type in the URI
                if (pb.getName() != null)
                    uri = BrTool.Set(uri, "name", pb.getName());//SetPATH name in the URI
                uri = BrTool.Set(uri, "mode", PB_MODE_STRICT);//SetPATH mode="strict" in the URI
                var body = BrXmlHttpContent.Create<BrVcards>(BrVcards.NAMESPACE_DICTIONARY, "vcards", vcards);
                // The DELETE request carries the vcards XML as its body.
                using (BrHttpResponse response = await this.ExecuteDelete(this.responsesFactory, uri, body).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        return BrXmlRootElement.Parse<BrResponses>(stream);
                    }
                }
            }
            catch (WebException e)
            {
                throw CreatePhoenixIOException(e, "ExecuteDelete failed=");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("maybe wrong response format", e);
            }
        }

        /// <summary>
        /// Takes the status code from the HTTP response when there is one, else 0, and both appends
        /// it to the message and passes it as the error code. For example, a 404 with base
        /// 'ExecuteGet failed=' gives 'ExecuteGet failed=404'.
        /// </summary>
        private static BrPhoenixIOException CreatePhoenixIOException(System.Net.WebException webException, string errorMessageBase)
        {
            System.Net.HttpWebResponse httpResponse = webException.Response as System.Net.HttpWebResponse;
            int statusCode = httpResponse != null ? (int)httpResponse.StatusCode : 0;
            return new BrPhoenixIOException(errorMessageBase + statusCode, webException, statusCode);
        }

        /// <summary>
        /// These four are assigned once in the config constructor and are not replaced anywhere in
        /// this class.
        /// </summary>
        private BrHttpRequestFactory capsFactory;
        private BrHttpRequestFactory vcardFactory;
        private BrHttpRequestFactory responsesFactory;
        private BrHttpRequestFactory faxFactory;

        private Uri URL_DATAPORT()
        {
            return new Uri(URI_BASE() + "/data_port");
        }

        private Uri URL_ACTION()
        {
            return new Uri(URI_BASE() + "/action");
        }

        /// <summary>
        /// Posts the raw bytes of request to the data port. The response body is copied into result
        /// only when result is given; otherwise the response is disposed unread.
        /// </summary>
        public async Task ExecuteDataPort(Stream request, Stream result = null)
        {
            if (request == null)
            {
                // ArgumentNullException derives from ArgumentException, but it is thrown before
                // the try block, so it is not rewrapped.
                throw new ArgumentNullException("Arguments stream must not be null. It should have data.");
            }

            this.DispatchWhenFetchIntervalComing();

            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                Uri uri = URL_DATAPORT(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI

                StreamContent content = new StreamContent(request);
                content.Headers.ContentType = new MediaTypeHeaderValue(DATAPORT_CONTENT_TYPE);
                using (BrHttpResponse response = await this.ExecutePost(this.createSettingRequestFactory(null), uri, content).ConfigureAwait(false))
                {
                    using (Stream stream = response.ResponseStream)
                    {
                        if (result != null)
                        {
                            byte[] buffer = new byte[8192];
                            int length = 0;
                            while ((length = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                result.Write(buffer, 0, length);
                                result.Flush();
                            }
                        }
                    }
                }
            }
            catch (System.Net.WebException e)
            {
                throw CreatePhoenixIOException(e, "Read data port has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// POSTs with no body; the only thing that names the action is the type parameter.
        /// </summary>
        public async Task ExecuteAction(BrAction action)
        {
            DispatchWhenFetchIntervalComing();

            try
            {
                int sessionId = this.getSessionIdOrException();//getSessonId
                Uri uri = URL_ACTION(); //this is a URL which will Get
                uri = BrTool.Set(uri, "session_id", sessionId.ToString());//SetPATH SESSION_ID in the URI
                uri = BrTool.Set(uri, "type", GetActionString(action));//Set action type in the URI
                using (BrHttpResponse response = await this.ExecutePost(this.createSettingRequestFactory(null), uri, null).ConfigureAwait(false))
                {
                }
            }
            catch (System.Net.WebException e)
            {
                throw CreatePhoenixIOException(e, "Action has failed.");
            }
            catch (ArgumentException e)
            {
                throw new BrPhoenixIOException("It could be wrong response format.", e);
            }
        }

        /// <summary>
        /// Returns 'reboot' for every BrAction value.
        /// </summary>
        private static string GetActionString(BrAction action)
        {
            return "reboot";
        }

        /// <summary>
        /// Capabilities cache: ExecuteGetMfpCapabilities writes it, invalidateMfpCapabilities
        /// clears it under lockObj, and getMfpCapabilities() reads it.
        /// </summary>
        private BrMfpCapabilities mCap;

    }
}
