/*
 * Talks to a game server over HTTP: it logs on with a form post, posts game XML, fetches the
 * online user list and polls for messages on a background thread. Two WcWebClient instances are
 * used. webClientM serves logon, logoff, posts and the user list, guarded by postThreadMutexM so
 * only one of these runs at a time. A separate poll client is owned by the message loop. Both
 * share one static cookie container, so cookies the server sets at logon are also sent by the poll
 * client. Errors go through errorSubmitterM, whose default subscriber stores them in lastError,
 * and received game elements go to messageSubmitterM.
 */
using System;
using System.Xml;
using System.IO;
using System.Net;
using System.Threading;
using System.Text;

namespace WordClick.Model
{
    /// <summary>
    /// WebClient that reads and writes UTF-8 and gives each request a 30 s timeout, the shared
    /// cookie container and a Referer of the previous address. It remembers the request in flight
    /// so another thread can abort it.
    /// </summary>
    internal class WcWebClient : WebClient
    {
        public int timeoutMsecs { get { return timeoutMsecsM; } }
        private int timeoutMsecsM = 30000;

        public WcWebClient()
        {
            this.Encoding = System.Text.Encoding.UTF8;
        }

        private string lastPage; 

        /// <summary>
        /// Static, so every instance and every WebTalker sends and stores cookies in the same
        /// container.
        /// </summary>
        public static CookieContainer cc = new CookieContainer();



        /// <summary>
        /// Called by WebClient for each request. The lock keeps storing lastWebRequestM atomic with
        /// respect to Abort and clearLastWebRequest on other threads.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            lock (this)
            {
                lastWebRequestM = base.GetWebRequest(address);
                if (timeoutMsecsM == -1)
                {
                    timeoutMsecsM = lastWebRequestM.Timeout;
                }
                lastWebRequestM.Timeout = timeoutMsecsM; // Aborting takes way too long, i.e. timeoutMsecs = -1, so let's not wait long to abort

                if (this.lastWebRequestM is HttpWebRequest)
                {
                    HttpWebRequest webReq = (HttpWebRequest)this.lastWebRequestM;
                    webReq.CookieContainer = WcWebClient.cc;

                    if (this.lastPage != null)
                    {
                        webReq.Referer = this.lastPage;
                    }
                }
                // Recorded even for non-HTTP requests, so the next HTTP request sends this address
                // as its Referer.
                this.lastPage = address.ToString();
            }

            return lastWebRequestM;
        }

        /// <summary>
        /// Called once a download ends, so a later Abort does not act on a finished request.
        /// </summary>
        public void clearLastWebRequest()
        {
            lock (this)
            {
                this.lastWebRequestM = null;
            }
        }

        private volatile WebRequest lastWebRequestM;

        /// <summary>
        /// Aborts any current activity. Doesn't seem to be synchronous? meaning that you can't call
        /// the abort then immediately make a DownloadString. But if you do, with retries, it'll work.
        /// </summary>
        public void Abort()
        {
            // An aborted pending request fails with a WebException whose status is
            // RequestCanceled, which DownloadString_WithRetries treats as a stop rather than an
            // error.
            lock (this)
            {
                if (this.lastWebRequestM != null)
                {
                    this.lastWebRequestM.Abort();
                    this.lastWebRequestM = null;
                }
            }
        }
    }

    /// <summary>
    /// Talk interface to the game server protocol
    /// </summary>
    public class WebTalker
    {
        #region Data Members

        /// <summary>
        /// Set only by a successful logon; logoff posts to the server only while it is true.
        /// </summary>
        private bool hasLoggedOnM = false;

        private string usernameM;
        private string passwordM;

        private bool messageHandlerStartedM = false;

        private string serverUriM;

        private WcWebClient messageHandlerWebClientM;

        public enum MessageType
        {
            GAME
        }

        /// <summary>
        /// Subscribers get a reader over one game element. They must read it before returning,
        /// because the poll loop then moves on with the same underlying reader.
        /// </summary>
        public delegate void MessageSubmitter(MessageType messageType, XmlReader xmlReader);
        public event MessageSubmitter messageSubmitterM;

        public delegate void ErrorSubmitter(string message);
        public event ErrorSubmitter errorSubmitterM;

        public string lastError { get; private set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// serverUri must end with a slash, because paths such as "account/logon" are appended to
        /// it directly. Both events get a default subscriber, so raising them never finds an empty
        /// invocation list.
        /// </summary>
        public WebTalker(string serverUri, string userName, string password)
        {
            this.lastError = "";

            this.serverUriM = serverUri;
            this.usernameM = userName;
            this.passwordM = password;
            this.errorSubmitterM += this.defaultErrorSubscriber;
            this.messageSubmitterM += this.defaultMessageSubscriber;
        }

        /// <summary>
        /// Starts the poll loop on a thread-pool thread unless one is already marked as started.
        /// The mutex serializes this with stopMessageHandler.
        /// </summary>
        public void startMessageHandler()
        {
            try
            {
                this.messageHandlerMutexM.WaitOne();
                if (!this.messageHandlerStartedM)
                {
                    this.messageHandlerStartedM = true;
                    this.doContinueM = true;
                    // Each loop polls with its own client; a loop whose client was replaced ends.
                    this.messageHandlerWebClientM = new WcWebClient();
                    ThreadPool.QueueUserWorkItem(new WaitCallback(
                        delegate(object state)
                        {
                            this.messageHandler();
                        }));
                }
            }
            catch (Exception e)
            {
                callErrorSubmitter("startMessageHandler", e);
            }
            finally
            {
                this.messageHandlerMutexM.ReleaseMutex();
            }
        }

        /// <summary>
        /// Read by the poll loop on another thread, hence volatile; cleared by stopMessageHandler.
        /// </summary>
        private volatile bool doContinueM = true;
        /// <summary>
        /// Serializes startMessageHandler and stopMessageHandler.
        /// </summary>
        private Mutex messageHandlerMutexM = new Mutex(false);
        /// <summary>
        /// Serializes every request on webClientM: logon, logoff, game posts and the user list.
        /// </summary>
        private Mutex postThreadMutexM = new Mutex(false);

        /// <summary>
        /// Clears doContinueM and aborts the poll request in flight, so the loop need not wait out
        /// its 30 s timeout; the loop then ends and disposes its client. messageHandlerStartedM is
        /// cleared in finally even when aborting throws, so a later start creates a fresh loop.
        /// </summary>
        public void stopMessageHandler()
        {
            try
            {
                this.messageHandlerMutexM.WaitOne();
                if (this.messageHandlerStartedM)
                {
                    try
                    {
                        this.doContinueM = false;
                        if (this.messageHandlerWebClientM != null)
                        {
                            this.messageHandlerWebClientM.Abort();
                        }
                    }
                    catch (Exception e)
                    {
                        callErrorSubmitter("stopMessageHandler", e);
                    }
                }
            }
            catch (Exception e)
            {
                callErrorSubmitter("stopMessageHandler", e);
            }
            finally
            {
                this.messageHandlerStartedM = false;
                this.messageHandlerMutexM.ReleaseMutex();
            }
        }

        /// <summary>
        /// Posts an empty body to game/logoff if logged on. Errors are ignored, and the logged-on
        /// flag is cleared either way.
        /// </summary>
        public void logoff()
        {
            try
            {
                // The post mutex keeps this off webClientM while a move post uses it.
                postThreadMutexM.WaitOne();
                if (this.hasLoggedOnM)
                {
                    this.webClientM.UploadString(new System.Uri(this.serverUriM + "game/logoff"), "");
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                this.postThreadMutexM.ReleaseMutex();
                this.hasLoggedOnM = false;
            }
        }

        /// <summary>
        /// Client for logon, logoff, posts and the user list; each request on it is made while
        /// holding postThreadMutexM.
        /// </summary>
        private WcWebClient webClientM = new WcWebClient();

        /// <summary>
        /// Posts the form-encoded credentials to account/logon and treats only an empty response as
        /// success. A response containing the server's incorrect-credentials text sets that text as
        /// lastError, any other non-empty response sets "Failed to logon", and an exception sets
        /// its message. hasLoggedOnM takes the result in every case.
        /// </summary>
        public bool logon()
        {
            bool success = false;

            try
            {
                postThreadMutexM.WaitOne();

                // A null username or password is sent as an empty value, and both are
                // percent-escaped for the form body.
                string postData = string.Format("UserName={0}&Password={1}&RememberMe=false&gameLogon=true"
                        , System.Uri.EscapeDataString(this.usernameM ?? ""), System.Uri.EscapeDataString(this.passwordM ?? ""));

                this.webClientM.Headers[HttpRequestHeader.ContentType]
                    = "application/x-www-form-urlencoded";
                string url = this.serverUriM + "account/logon";
                string response = this.webClientM.UploadString(new Uri(url), postData);

                if (response.Contains("The user name or password provided is incorrect"))
                {
                    this.lastError = "The user name or password provided is incorrect";
                }
                else if (response.Length != 0)
                {
                    this.lastError = "Failed to logon";
                }
                else
                {
                    success = true;
                }
            }
            catch (Exception e)
            {
                this.lastError = e.Message;
            }
            finally
            {
                this.postThreadMutexM.ReleaseMutex();
            }
            this.hasLoggedOnM = success;
            return success;
        }

        /// <summary>
        /// Builds "function-ExceptionType-Status: message". The status part is filled only when the
        /// exception's type is exactly WebException, not a subclass, and is empty otherwise.
        /// </summary>
        private void callErrorSubmitter(string funcname, Exception e)
        {
            string status = "";
            if (e.GetType() == typeof(WebException))
            {
                status = ((WebException)e).Status.ToString();
            }
            this.errorSubmitterM(string.Format("{0}-{1}-{2}: {3}", funcname, e.GetType().ToString()
                , status, e.Message));
        }

        /// <summary>
        /// Only updates the values used by the next logon. A running poll loop keeps the username
        /// it built its URI with until it is restarted.
        /// </summary>
        public void setUsernamePassword(string username, string password)
        {
            // Changing username without necessarily changing password is useful
            // for restoring the original password.
            if (this.usernameM != username || this.passwordM != password)
            {
                this.usernameM = username;
                this.passwordM = password;
            }
        }

        #endregion

        #region Private

        /// <summary>
        /// Callers write into ms between beginXmlWriter and endXmlWriter, then pass ms to
        /// postToGameXml. The writer starts the document with an XML declaration and encodes as
        /// UTF-8.
        /// </summary>
        internal XmlWriter beginXmlWriter(MemoryStream ms)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = System.Text.Encoding.UTF8;
            XmlWriter xw = XmlWriter.Create(ms, settings);
            xw.WriteStartDocument();

            return xw;
        }

        /// <summary>
        /// Closing ends the document and flushes the writer into the stream; with default settings
        /// the stream itself is left open for the caller.
        /// </summary>
        internal void endXmlWriter(XmlWriter xmlWriter)
        {
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();
        }

        /// <summary>
        /// Posts the xml to ../game/game/
        /// </summary>
        internal void postToGameXml(MemoryStream ms, bool async)
        {
            try
            {
                // ToArray reads the whole stream regardless of its position, and the bytes are
                // decoded as UTF-8.
                byte[] bytes = ms.ToArray();
                string postData = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
                // With async, the post runs on a thread-pool thread and this returns at once;
                // failures there are reported through errorSubmitterM, not this catch.
                if (async)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(webClientM_UploadString), postData);
                }
                else
                {
                    webClientM_UploadString(postData);
                }
            }
            catch (Exception e)
            {
                callErrorSubmitter("postToGameXml", e);
            }
        }

        /// <summary>
        /// Posts postData to game/game/ as text/xml, making up to 6 attempts while holding the post
        /// mutex. Other users of webClientM wait through all retries and their sleeps.
        /// </summary>
        private void webClientM_UploadString(object o)
        {
            string postData = (string)o;
            int retries = 6;
            try
            {
                this.postThreadMutexM.WaitOne();

                while (retries > 0)
                {
                    --retries;
                    try
                    {
                        // Causes exceptions on timeouts: WebException 
                        // thrown: [System.Net.HttpWebRequest]
                        //                 : Failure getting response stream 
                        //                 : The operation has timed out

                        this.webClientM.Headers[HttpRequestHeader.ContentType] = "text/xml";
                        this.webClientM.UploadString(new Uri(this.serverUriM + "game/game/"), postData);
                        retries = 0;
                    }
                    catch (Exception e)
                    {
                        // asp.net: Catchall for any other exceptions
                        try
                        {
                            // Sometimes the server prefers the message goes through!
                            using (StreamReader sr = new StreamReader(((WebException)e).Response.GetResponseStream()))
                            {
                                sr.ReadToEnd(); // We don't wait for a response or anything... this is non-standard
                            }
                        }
                        catch 
                        {
                        }

                        // The sixth failure is reported instead of retried.
                        if (retries == 0)
                        {
                            callErrorSubmitter("webClientM_UploadString 1", e);
                        }
                        else
                        {
                            // Waits after the first five failures are 0, 500, 1000, 1500 and 2000
                            // ms, so a failing post gives up after about 5 s of sleeping plus the
                            // request times.
                            Thread.Sleep((6 - (retries + 1)) * 500);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                callErrorSubmitter("webClientM_UploadString 2", e);
            }
            finally
            {
                this.postThreadMutexM.ReleaseMutex();
            }
        }

        // This thing was hell, because:
        //   Only one asynchronous operation may be in progress at a time.
        //   Exception thrown: 'System.Net.WebException' in mscorlib.dll
        //   An exception of type 'System.ObjectDisposedException' occurred in System.dll but was not handled in user code
        //   Additional information: Cannot access a disposed object.

        private class DownloadStringInfo
        {
            public DownloadStringInfo(System.Uri uri)
            {
                this.reset(uri);
            }

            public void reset(Uri uri)
            {
                this.uri = uri;
                this.str = "";
                Error = null; 
            }

            public Uri uri { get; private set; }
            public string str { get; set; }
            public Exception Error { get; set; }
        }

        /// <summary>
        /// Downloads downloadStringInfo.uri into its str, leaving Error set and str empty on
        /// failure. RequestCanceled, caused by Abort, ends at once with no error and an empty
        /// string. A timeout resets the count, so timeouts retry without limit and without
        /// sleeping. Other WebExceptions retry up to 6 attempts with waits of 0, 500, 1000, 1500
        /// and 2000 ms, then the last one is stored in Error, as is any other exception.
        /// </summary>
        private void DownloadString_WithRetries(WcWebClient webClient, DownloadStringInfo downloadStringInfo)
        {
            int retryCntDown = 6; // After unsuccesful happens 1, 2, 3 times, we sleep 500 ms for each subsequent retry failure
            try
            {
                while (retryCntDown > 0)
                {
                    // Reset before each attempt, so a failed attempt leaves no stale text from an
                    // earlier poll.
                    downloadStringInfo.str = "";
                    downloadStringInfo.Error = null;
                    try
                    {
                        downloadStringInfo.str = webClient.DownloadString(downloadStringInfo.uri);
                        retryCntDown = 0;
                    }
                    catch (WebException exc)
                    {
                        switch (exc.Status)
                        {
                            case WebExceptionStatus.RequestCanceled:
                                // The request was aborted
                                retryCntDown = 0;
                                break;
                            case WebExceptionStatus.Timeout:
                                retryCntDown = 6; // Retry over and over
                                break;
                            default:
                                --retryCntDown;
                                if (retryCntDown == 0)
                                {
                                    throw exc;
                                }
                                else
                                {
                                    Thread.Sleep((6 - (retryCntDown + 1)) * 500);
                                }
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                retryCntDown = 0;
                downloadStringInfo.Error = e;
            }
            finally
            {
                // Clears the stored request, so a later Abort from stopMessageHandler does not act
                // on this finished one.
                webClient.clearLastWebRequest();
            }
        }

        /// <summary>
        /// Poll loop run on a thread-pool thread. It downloads game/messages for the current
        /// username, passes each message's game element to messageSubmitterM and polls again at
        /// once after a success. After an error, the wait becomes sleepTime * 2 + 100, giving 100,
        /// 300, 700, 1500, 3100 and 6300 ms, then 10000 ms for every later error; a success sets it
        /// back to 0.
        /// </summary>
        private void messageHandler()
        {
            int sleepTime = 0;
            
            // Built once per loop start, so a username change takes effect only after a restart.
            Uri uriMessagesUseHttps = new Uri(string.Format("{0}game/messages/?userName={1}", this.serverUriM
                , System.Uri.EscapeDataString(this.usernameM)));
            
            // The loop keeps its own reference. Comparing it with the field on each pass lets
            // startMessageHandler end an old loop by installing a new client.
            WcWebClient webClient = this.messageHandlerWebClientM;
            DownloadStringInfo downloadStringInfo = new DownloadStringInfo(uriMessagesUseHttps);
            try
            {
                while (this.doContinueM && webClient == this.messageHandlerWebClientM)
                {
                    try
                    {
                        DownloadString_WithRetries(webClient, downloadStringInfo);

                        // An aborted poll also arrives here, with no error and an empty string, so
                        // sleepTime is 0 and the loop just rechecks doContinueM.
                        if (downloadStringInfo.Error == null)
                        {
                            if (downloadStringInfo.str.Length > 0)
                            {
                                int beginMessagesElement = downloadStringInfo.str.IndexOf("<messages>");
                                // The text before "<messages>" is skipped so the reader starts at
                                // that element. skipPiBuffer grows to hold a longer prefix. A value
                                // of -1 skips parsing.
                                if (beginMessagesElement >= 0)
                                {
                                    using (StringReader sr = new StringReader(downloadStringInfo.str))
                                    {
                                        // Grown only when a longer prefix arrives and reused
                                        // across polls; its contents are discarded.
                                        if (beginMessagesElement > skipPiBuffer.Length)
                                            skipPiBuffer = new char[beginMessagesElement];
                                        sr.ReadBlock(skipPiBuffer, 0, beginMessagesElement);

                                        using (XmlReader xmlReader = XmlReader.Create(sr))
                                        {
                                            xmlReader.ReadToFollowing("messages");
                                            while (xmlReader.ReadToFollowing("message"))
                                            {
                                                using (XmlReader xr = xmlReader.ReadSubtree())
                                                {
                                                    // Only messages with a game element are passed on.
                                                    // The subscriber reads from a subtree reader of it.
                                                    if (xr.ReadToFollowing("game")) // Must ignore "order" messages
                                                    {
                                                        this.messageSubmitterM(MessageType.GAME, xr.ReadSubtree());
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            sleepTime = 0;
                        }

                        if (downloadStringInfo.Error != null)
                        {
                            // A stored download error is rethrown so it takes the same reporting
                            // and backoff path as a parse error.
                            throw downloadStringInfo.Error;
                        }
                    }
                    catch (Exception e)
                    {
                        callErrorSubmitter("messageHandler", e);
                        sleepTime = Math.Min(10000, sleepTime * 2 + 100);
                    }
                    finally
                    {
                        if (sleepTime != 0)
                        {
                            Thread.Sleep(sleepTime);
                        }
                    }
                } // while
            }
            finally
            {
                // The loop's own poll client is disposed only when the loop ends, after doContinueM
                // is cleared or a new loop has replaced it.
                webClient.Dispose();
            }
        }

        private char[] skipPiBuffer = new char[100];

        private void defaultErrorSubscriber(string message)
        {
            this.lastError = message;
        }

        private void defaultMessageSubscriber(MessageType messageType, XmlReader xmlReader)
        {
        }

        /// <summary>
        /// Downloads game/users under the post mutex and reads it into availableOpponents. A
        /// leading byte order mark character (U+FEFF) is removed before parsing, and a DTD is
        /// ignored rather than causing an exception. An empty response fails at the first-character
        /// check and is reported like any other error.
        /// </summary>
        internal void getOnlineUsersFromWordClickWeb(Users availableOpponents)
        {
            try
            {
                // The post mutex keeps this off webClientM while a move post uses it.
                postThreadMutexM.WaitOne();
                string postData = this.webClientM.DownloadString(new System.Uri(this.serverUriM + "game/users"));
                if (postData[0] == 0xFEFF)
                {
                    postData = postData.Substring(1);
                }
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Ignore;
                using (XmlReader xmlReader = XmlReader.Create(new StringReader(postData), settings))
                    availableOpponents.readFromXml(xmlReader);
            }
            catch (Exception e)
            {
                callErrorSubmitter("getOnlineUsersFromWordClickWeb", e);
            }
            finally
            {
                this.postThreadMutexM.ReleaseMutex();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Stops the poll loop, logs off and disposes the post client; the poll client is disposed
        /// by the loop itself when it ends.
        /// </summary>
        public void Dispose()
        {
            this.stopMessageHandler();
            this.logoff();
            if (this.webClientM != null)
            {
                webClientM.Dispose();
                webClientM = null;
            }
        }

        #endregion

    }
}
