/*
 * Runs an NNTP server that answers newsreader commands with data from remote forum services. A
 * BackgroundWorker listens on the configured address and port. Each accepted socket is wrapped in
 * a ClientData and passed, through that worker's ProgressChanged event, to a client
 * BackgroundWorker of its own. The client worker cuts the byte stream into lines at carriage
 * return and passes the space-separated words to MatchDispatch, which looks the command up in
 * TSPDispatchMap. Handlers read and update per-session state on ClientData, such as the current
 * group and current article, and call a provider chosen by the first dot-separated part of a group
 * name. A handler returns false to end the session; onQUIT always does, and onLIST passes on the
 * result of ListNewsGroups.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Globalization;
using zalnoRa.msforums;
using ForumsServiceReference = zalnoRa.msforums.ForumsServiceReference;
using wcMimeLib;
using System.IO;
using Cymeren;
using System.ServiceModel;

namespace zalnoRa
{
    /// <summary>
    /// Owns the listener, the start handshake with its caller and the per-client workers; the form
    /// passed to Start receives status lines and connection counts.
    /// </summary>
    public class nttpServerComponent : Component
    {
        /// <summary>
        /// Disposed in Dispose; no code in this class adds anything to it.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Runs the accept loop off the calling thread. InitializeComponent creates it with
        /// progress reporting and cancellation turned on, which ReportProgress and CancelAsync both
        /// require.
        /// </summary>
        private BackgroundWorker backgroundWorkerServer;
        /// <summary>
        /// The underlying TCP socket server.
        /// </summary>
        private TcpListener SocketServer = null;

        /// <summary>
        /// Command Map
        /// </summary>
        public TSPDispatchMap cmap;


         /// <summary>
        /// The internal server settings.
        /// </summary>
        private MySettings mySettings;

        
        /// <summary>
        /// Defaults only: the first constructor sets port and localAddr from its arguments, and
        /// Start overwrites both from mySettings.
        /// </summary>
        private int port = 119;
        private IPAddress localAddr = IPAddress.Any;

        /// <summary>
        /// Signalled by the server worker once listening has either started or failed; Start blocks
        /// on it so it can return StartupOk synchronously.
        /// </summary>
        public AutoResetEvent StartupEvent = new AutoResetEvent(false);
        /// <summary>
        /// Set in the accept loop's finally block whenever that loop ends, and reset by Start
        /// before each run.
        /// </summary>
        public AutoResetEvent ShutDownEvent = new AutoResetEvent(false);

        /// <summary>
        /// Initializes a new instance of the <see cref="nttpServerComponent" /> class.
        /// </summary>
        public nttpServerComponent(MySettings _mySettings, string sAddress = "0.0.0.0", Int32 Port = 119)
        {
            this.mySettings = _mySettings;
            // Must run before Start, because it creates and wires backgroundWorkerServer.
            this.InitializeComponent();
            port = Port;
            localAddr = IPAddress.Parse(sAddress);
            // Building the map also loads the forum cache, so that work happens on the thread that
            // constructs this component.
            cmap = new TSPDispatchMap();
        }

        public nttpServerComponent(IContainer container)
        {
            // Adds the component to the container and wires the server worker; this constructor
            // assigns neither mySettings nor cmap.
            container.Add(this);
            InitializeComponent();
        }

        /// <summary>
        /// Determines whether this instance is busy.
        /// </summary>
        public Boolean ServerBusy()
        {
            // IsBusy stays true from RunWorkerAsync until the DoWork handler returns, which for
            // this worker means the accept loop has ended.
            return (this.backgroundWorkerServer.IsBusy);
        }

        public Boolean ServerCancelPending()
        {
            // Becomes true after Stop calls CancelAsync; the accept loop does not test it and ends
            // when the listener is stopped.
            return (this.backgroundWorkerServer.CancellationPending);
        }


        /// <summary>
        /// Starts the TCP server.
        /// </summary>
        Form1 frm;
        /// <summary>
        /// Written on the worker thread before StartupEvent.Set and read by Start after WaitOne, so
        /// the event wait orders the write before the read.
        /// </summary>
        public bool StartupOk = false;
        public bool Start(Form1 _frm)
        {
            frm = _frm;
            frm.myDelegate = new Form1.AddListItem(frm.AddListItemMethod);
            // Settings override the constructor arguments. Each Start re-reads port and address,
            // so a changed setting takes effect at the next start, and a setting that is not an IP
            // address throws here before any worker runs.
            port = mySettings.PortNumber;
            localAddr = IPAddress.Parse(mySettings.IPAddress);
            // A second Start while the worker is still running returns false and leaves the
            // running listener alone.
            if (!this.backgroundWorkerServer.IsBusy)
            {
                // Both events are reset before the worker starts so that a signal left over from
                // an earlier run cannot release WaitOne early.
                StartupEvent.Reset();
                ShutDownEvent.Reset();
                StartupOk = false;
                this.backgroundWorkerServer.RunWorkerAsync(_frm);
                // Blocks the caller with no timeout until DoWork has started the listener or
                // failed, so every exit from DoWork's first try block has to set StartupEvent.
                StartupEvent.WaitOne();
                return StartupOk;
            }
            return false;
        }

 
        /// <summary>
        /// Stops the TCP server.
        /// </summary>
        public void Stop()
        {
            if (this.backgroundWorkerServer.IsBusy) {
                // Stopping the listener makes the blocked AcceptTcpClient throw a SocketException
                // with error code Interrupted, which the accept loop treats as a normal shutdown;
                // CancelAsync alone would not unblock the accept.
                this.SocketServer.Stop();
                this.backgroundWorkerServer.CancelAsync();
            }
        }


        /// <summary>
        /// Backgrounds the worker server_ do work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void backgroundWorkerServer_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bwAsync = sender as BackgroundWorker;
            // The form arrives as the RunWorkerAsync argument and is handed to every ClientData;
            // it is the same object Start stored in frm.
            Form1 frm = e.Argument as Form1;


            try
                {
                    // Progress value 0 carries a status string for the form and value 1 carries a
                    // new ClientData; backgroundWorkerServer_ProgressChanged switches on that
                    // value.
                    bwAsync.ReportProgress(0, "* Starting NNTP Server: " + string.Format("{0}:{1}",localAddr, port));
                    // Only a positive timeout is announced; the client loop applies the same test
                    // before it sets ReceiveTimeout.
                    if (mySettings.IdleTimeoutMins > 0)
                    {
                        bwAsync.ReportProgress(0, string.Format("- Idle Timeout enabled: {0} mins", mySettings.IdleTimeoutMins));
                    }
                    this.SocketServer = new TcpListener(localAddr, port);
                    this.SocketServer.Start();
                    // StartupOk becomes true only after TcpListener.Start has succeeded, so Start
                    // returns true only when the port is actually bound.
                    StartupOk = true;
                    StartupEvent.Set();
                } 
            catch (SocketException exc)
            {
                // A port already held by another socket gets its own message. The address and port
                // shown come from mySettings, which Start copied into localAddr and port before
                // the worker ran.
                if (exc.SocketErrorCode == SocketError.AddressAlreadyInUse)
                {
                    bwAsync.ReportProgress(0, string.Format("! Socket Address/Port already in use: {0}:{1}", mySettings.IPAddress, mySettings.PortNumber));
                }
                else
                {
                    bwAsync.ReportProgress(0, string.Format("! Init SocketException: ErrorCode: {0} {1}",exc.ErrorCode, exc.SocketErrorCode));
                }
                // Every startup failure signals StartupEvent before returning, so Start wakes from
                // WaitOne and returns StartupOk, which is still false.
                StartupEvent.Set();
                return;
            }
            catch (Exception exc)
            {
                bwAsync.ReportProgress(0, string.Format("! Init Exception: {0}", exc.Message));
                StartupEvent.Set();
                return;
            }

                try
                {
                    bwAsync.ReportProgress(0, "- Waiting for clients");
                    // Session ids start at 1 and rise by one per accepted connection; uint
                    // arithmetic is unchecked by default, so the id after 4294967295 is 0.
                    uint uSID = 0;
                    while (true)
                    {
                        uSID += 1; 
                        // AcceptTcpClient blocks until a client connects. The ClientData is built
                        // here on the worker thread, but its client worker is started from the
                        // ProgressChanged handler.
                        ClientData ctcp = new ClientData(this.SocketServer.AcceptTcpClient().Client, uSID, this.mySettings,frm);
                        // send progressUpdate to foreground thread
                        bwAsync.ReportProgress(1, ctcp);
                    }
                } 
                catch (SocketException exc)
                {
                    // check for stop command error
                    if (exc.SocketErrorCode != SocketError.Interrupted)
                    {
                        // Any other socket error also ends the accept loop, after its numeric
                        // error code is reported.
                        bwAsync.ReportProgress(0, string.Format("! SocketException: ErrorCode: {0}", exc.ErrorCode ));
                        
                    }
                    
                }
                finally
                {
                    // Runs after both the Interrupted stop and any other socket error;
                    // ShutDownEvent is set before the listener is stopped.
                    bwAsync.ReportProgress(0, "- Ending");
                    ShutDownEvent.Set();
                    this.SocketServer.Stop();
                }

        }

        /// <summary>
        /// Backgrounds the worker server_ progress changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void backgroundWorkerServer_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            string s = "";

            // Dispatches on the value sent by DoWork: 0 is a status line and 1 is a newly accepted
            // client. Any other value does nothing.
            switch (e.ProgressPercentage)
            {
                // client string update
                case 0:
                    s = e.UserState as string;
                try
                {
                    // Status text reaches the form's list through Control.Invoke with frm.proc;
                    // any exception from the invoke is swallowed, so it cannot stop the server.
                    frm.lbStatus.Invoke(frm.proc, new object[] { s });
                }
                catch (Exception) { }
                    break;

                // client connect/ disconnect update
                case 1:
                    ClientData ctcp = e.UserState as ClientData;
                    // The remote end point is read only for the log line; the socket came from a
                    // TCP listener, so an IPEndPoint is expected.
                    IPEndPoint iep = ctcp.Client.RemoteEndPoint as IPEndPoint;
                    s = string.Format("* [SID: {0}] client started: {1}:{2}", ctcp.SessionId, iep.Address, iep.Port);
                    frm.lbStatus.Invoke(frm.proc, new object[] { s});
                    // Total and current counts live on the form;
                    // backgroundWorkerClient_RunWorkerCompleted decrements the current count again
                    // when the session ends.
                    frm.nTotalConnections += 1;
                    frm.nCurrentConnections += 1;
                    frm.txtConnectsTotal.Invoke(frm.myDoWriteTotal, new object[] { Convert.ToString(frm.nTotalConnections) });
                    frm.txtConnectsCurrent.Invoke(frm.myDoWriteConnectsCurrent, new object[] { Convert.ToString(frm.nCurrentConnections) });
                    
                    // Each client gets its own BackgroundWorker, so sessions run in parallel and a
                    // slow provider call blocks only its own client.
                    BackgroundWorker bwClient = new BackgroundWorker();
                    bwClient.WorkerReportsProgress = true;
                    bwClient.WorkerSupportsCancellation = true;
                    bwClient.DoWork +=
                        new DoWorkEventHandler(backgroundWorkerClient_DoWork);
                    bwClient.ProgressChanged +=
                        new ProgressChangedEventHandler(backgroundWorkerClient_ProgressChanged);
                    bwClient.RunWorkerCompleted +=
                        new RunWorkerCompletedEventHandler(backgroundWorkerClient_RunWorkerCompleted);

                    // The ClientData becomes the client worker's argument and is read back in
                    // backgroundWorkerClient_DoWork.
                    bwClient.RunWorkerAsync(ctcp);

                    break;
            }

        }

        /// <summary>
        /// Backgrounds the worker server_ run worker completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        void backgroundWorkerServer_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
        }

        /////////////////////////////////////////////////////
        #region CLIENT THREAD
        /////////////////////////////////////////////////////

        /// <summary>
        /// Backgrounds the client_ do work.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="DoWorkEventArgs"/> instance containing the event data.</param>
        private void backgroundWorkerClient_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker bwClient = sender as BackgroundWorker;
            ClientData ctcp = e.Argument as ClientData;

            IPEndPoint iep = ctcp.Client.RemoteEndPoint as IPEndPoint;
            bwClient.ReportProgress(0, string.Format("- CLIENT STARTED: {0}:{1}", iep.Address, iep.Port));

            // The greeting goes out before any command is read; in NNTP a 200 greeting tells the
            // client that posting is allowed.
            ctcp.SendLog("200 {0} - {1} NNTP Server Ready\r\n", Form1.COPYRIGHT_ZALNORA,Form1.PRODUCT_VERSION);

            var nStream = ctcp.GetStream();
            // Reads take up to 1024 bytes at a time; a command can span several reads because data
            // keeps the partial line between them.
            byte[] bytes = new byte[1024];
            string data = "";
            int i;
            bool stop = false;
            // loop to receive all the data sent by the client.
            int nIdleTimeout = ctcp.userOptions.IdleTimeoutMins;
            // Minutes become milliseconds: 5 gives 5 * 60 * 1000 = 300000. With 0 or less,
            // ReceiveTimeout is left as it was.
            if (nIdleTimeout > 0)
            {
                ctcp.ReceiveTimeout = nIdleTimeout * 60 * 1000;
            }
            string strLastError = "";
            try
            {
                // Read returns 0 when the client closes its side, which ends the loop without an
                // error message.
                while((i = nStream.Read(bytes, 0, bytes.Length)) != 0)
                {
                    for (int j = 0; j < i; j++)
                    {
                        // Each byte becomes one char, so bytes from 0x80 up turn into the matching
                        // Latin-1 characters and multi-byte UTF-8 is not decoded.
                        char c = (char)bytes[j];

                        // Only CR dispatches a line and LF is skipped; any other control
                        // character, such as a tab, is dropped without being added to the line.
                        if (c < ' ') // eol() detection
                        {
                            switch (c)
                            {
                                case '\n':
                                    break;
                                case '\r':
                                    char[] separators = { ' ' };
                                    data = data.Trim();
                                    // Trim and a split on single spaces build argv: "GROUP  x.y"
                                    // with two spaces gives ["GROUP", "", "x.y"], so argv[1] is
                                    // empty. A bare CRLF gives [""], which run answers with 503.
                                    string[] words = data.Split(separators);
                                    // dont disconnect except for QUIT
                                    stop = !MatchDispatch(ctcp, words);
                                    // The line buffer is cleared after every dispatch, so the LF
                                    // that follows the CR meets an empty buffer and changes
                                    // nothing.
                                    data = "";
                                    break;
                            }
                            if (!stop)
                            {
                                continue; // eat up the eol chars
                            }
                            // After QUIT the rest of the current chunk is discarded; this break
                            // leaves the for loop, and the check below leaves the read loop.
                            break;
                        }
                        else
                        {
                            data += c;
                        }

                    }

                    // 'stop' means  client sent QUIT and wants to disconnect
                    if (stop) { break;}

                }
            }
            catch (System.IO.IOException ex)
            {
                // Display the original error 
                SocketException serr = ex.InnerException as SocketException;
                // Read errors, including a receive timeout, end the session; the socket error code
                // from the inner exception is added to the disconnect line.
                strLastError = " - " + serr.SocketErrorCode;
                
                
            }
            catch(Exception exc)
            {
                // Any other exception, including one that escapes a command handler, also ends the
                // session, with its message added to the disconnect line.
                strLastError = " - " + exc.Message;
            }

            // The disconnect line goes to the form directly from the client thread, and ctcp.Close
            // then releases the connection; the worker's RunWorkerCompleted handler updates the
            // count afterwards.
            frm.lbStatus.Invoke(frm.proc, new object[] { string.Format("* [SID: {0}] Disconnecting{1}", ctcp.SessionId,strLastError) });
            ctcp.Close();
        }

        /// <summary>
        /// Backgrounds the client_ progress changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="ProgressChangedEventArgs"/> instance containing the event data.</param>
        private void backgroundWorkerClient_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Backgrounds the client_ run worker completed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RunWorkerCompletedEventArgs"/> instance containing the event data.</param>
        void backgroundWorkerClient_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs once for each finished client worker; the current count is held at zero or
            // above before it is written to the form.
            frm.nCurrentConnections -= 1;
            if (frm.nCurrentConnections < 0)
            {
                frm.nCurrentConnections = 0;
            }
            frm.txtConnectsCurrent.Invoke(frm.myDoWriteConnectsCurrent, new object[] { Convert.ToString(frm.nCurrentConnections) });
        }

        public bool MatchDispatch(ClientData ctcp, string[] argv)
        {
            // Every command line is counted and written to the session log before dispatch,
            // unknown commands included.
            ctcp.nCommandCount++;
            ctcp.SessionLog("C", String.Join(" ", argv) + "\r\n");
            // argv[0] always exists because Split returns at least one element, possibly an empty
            // one; run treats an empty word as an unknown command.
            return cmap.run(ctcp, argv[0], argv);
        }

        public static bool IsEqual(string s1, string s2)
        {
            // Ordinal, case-insensitive comparison, used by the handlers for option and header
            // names; s1 must not be null because Equals is called on it.
            return (s1.Equals(s2, StringComparison.OrdinalIgnoreCase));
        }

        #endregion

        ////////////////////////////////////////////////////////////////////
        #region Callbacks
        ////////////////////////////////////////////////////////////////////

        public delegate bool nntpDelegate(ClientData ctcp, string[] argv);

        ////////////////////////////////////////////////////////////////////

        ////////////////////////////////////////////////////////////////////
        // TSPDispatchMap
        ////////////////////////////////////////////////////////////////////
        public class TSPDispatchMap
        {
            /// <summary>
            /// Keys are upper-case command names. run upper-cases the client's word before the
            /// lookup, so a key added in lower case would never match.
            /// </summary>
            public Dictionary<String, nntpDelegate> cmdfunc = new Dictionary<String, nntpDelegate>();
            /// <summary>
            /// Fills the command table and then loads the forum cache, both on the thread that
            /// constructs the map, before any client connects.
            /// </summary>
            public TSPDispatchMap()
            {
                // TCP
                cmdfunc["SHOW"] = this.onSHOW;
                cmdfunc["GROUP"] = this.onGROUP;
                cmdfunc["HELP"] = this.onHELP;
                cmdfunc["IHAVE"] = this.onNOTIMPLEMENTED;
                cmdfunc["LIST"] = this.onLIST;
                cmdfunc["MODE"] = this.onMODE;
                cmdfunc["QUIT"] = this.onQUIT;
                cmdfunc["SLAVE"] = this.onSLAVE;
                cmdfunc["CAPABILITIES"] = this.onCAPABILITIES;
                cmdfunc["NEWGROUPS"] = this.onNEWGROUPS;
                cmdfunc["XOVER"] = this.onXOVER;
                cmdfunc["XHDR"] = this.onXHDR;
                cmdfunc["ARTICLE"] = this.onARTICLE;
                cmdfunc["POST"] = this.onPOST;
                cmdfunc["HEAD"] = this.onHEAD;
                // Commands routed to onNOTIMPLEMENTED are known to the table, yet the client gets
                // a 503 reply, the same code run sends for words not in the table.
                cmdfunc["BODY"] = this.onNOTIMPLEMENTED;
                cmdfunc["LAST"] = this.onNOTIMPLEMENTED;
                cmdfunc["NEXT"] = this.onNOTIMPLEMENTED;
                cmdfunc["STAT"] = this.onNOTIMPLEMENTED;
                cmdfunc["AUTHINFO"] = this.onNOTIMPLEMENTED;
                cmdfunc["LISTGROUP"] = this.onNOTIMPLEMENTED;
                cmdfunc["NEWNEWS"] = this.onNOTIMPLEMENTED;

                cmdfunc["XGTITLE"] = this.onNOTIMPLEMENTED;
                cmdfunc["HDR"] = this.onNOTIMPLEMENTED;
                cmdfunc["OVER"] = this.onNOTIMPLEMENTED;

                // load cache in main thread.
                MailServerAPI.LoadCache(true);
                
            }

            /// <summary>
            /// dispatches a command to its function handler
            /// </summary>
            /// <returns></returns>
            public Boolean run(ClientData ctcp, string s, string[] argv)
            {
                // The word is upper-cased before the lookup, so "group" and "GROUP" reach the same
                // handler. A missing key and a null handler both answer 503 and return true, which
                // keeps the session open.
                if (cmdfunc.ContainsKey(s.ToUpper()))
                {
                    nntpDelegate fi = cmdfunc[s.ToUpper()];

                    if (fi != null)
                    {
                        // The handler's result is returned unchanged; false makes
                        // backgroundWorkerClient_DoWork close the connection.
                        return fi(ctcp, argv);
                    }
                    ctcp.SendLog("503 Illegal nntpCommands\r\n");
                    return true;
                }
                ctcp.SendLog("503 Illegal nntpCommands\r\n");
                return true;
            }


            public Boolean onHELP(ClientData ctcp, string[] argv)
            {
                string data = "";
                data += "100 help text follows\r\n";
                data += "ARTICLE\r\n";
                data += "AUTHINFO\r\n";
                data += "BODY\r\n";
                data += "GROUP\r\n";
                data += "HEAD\r\n";
                data += "HELP\r\n";
                data += "IHAVE\r\n";
                data += "LAST\r\n";
                data += "LIST\r\n";
                data += "MODE\r\n";
                data += "NEWGROUPS\r\n";
                data += "NEWNEWS\r\n";
                data += "NEXT\r\n";
                data += "POST\r\n";
                data += "QUIT\r\n";
                data += "SLAVE\r\n";
                data += "STAT\r\n";
                data += "XHDR\r\n";
                data += "XOVER\r\n";
                data += ".\r\n";
                ctcp.SendLog(data);
                return true;
            }

            public Boolean onNOTIMPLEMENTED(ClientData ctcp, string[] argv)
            {
                // Shared by every command that is known to the table but has no handler of its
                // own; it never ends the session.
                ctcp.SendLog("503 Unknown command!\r\n");
                return true;
            }

            public Boolean onQUIT(ClientData ctcp, string[] argv)
            {
                // The goodbye is sent while the socket is still open; returning false then makes
                // the client loop stop reading and close the connection.
                ctcp.SendLog("205 closing connection - goodbye!\r\n");
                return false;
            }

            public Boolean onSLAVE(ClientData ctcp, string[] argv)
            {
                // CheckLogin is given 480, the NNTP code for authentication required; when it
                // returns false this handler sends nothing further and keeps the session.
                if (!ctcp.CheckLogin(480))
                {
                    return true;
                }
                // Records the flag on the session and acknowledges with 202.
                ctcp.SlaveMode = true;
                ctcp.SendLog("202 slave status noted\r\n");
                return true;
            }

            public Boolean onCAPABILITIES(ClientData ctcp, string[] argv)
            {
                string data = "";
                data += "101 CAPABILITIES\r\n";
                data += "VERSION " + Form1.PRODUCT_VERSION + "\r\n";
                data += "READER\r\n";
                data += "LIST ACTIVE NEWSGROUPS OVERVIEW.FMT\r\n";
                data += ".\r\n";
                ctcp.SendLog(data);
                return true;
            }

            /// <summary>
            /// POST request processing
            /// </summary>
            /// <param name="ctcp"></param>
            /// <param name="argv"></param>
            /// <returns></returns>
            public Boolean onPOST(ClientData ctcp, string[] argv)
            {
                // The 340 invitation goes out first. The article is then read from the same stream
                // the client loop uses, so no command is processed until the article ends.
                ctcp.SendLog("340 send article to be posted. End with <CR-LF>.<CR-LF>\r\n");
                // Clock ticks make the temporary file name, post-<ticks>.tmp inside
                // Path.GetTempPath().
                long ticks = System.DateTime.Now.Ticks;
                var stream = ctcp.GetStream();
                string fn = string.Empty;
                StreamWriter sw = null;
                try
                {
                    string tmp = Path.GetTempPath();
                    fn = string.Format("{0}post-{1}.tmp",tmp,ticks);
                    sw = new StreamWriter(fn);
                    sw.NewLine = "\r\n"; // MimeMessage splits the headers on CRLF
                    // StreamReader.ReadLine accepts CR, LF or CRLF endings and returns lines
                    // without them.
                    StreamReader reader = new StreamReader(stream);
                    uint nLines = 0;
                    bool stop = false;
                    while (!stop)
                    {
                        string strLine = reader.ReadLine();
                        if (strLine == null)
                        {
                            break; // the client went away before the end of the article
                        }
                        // A line holding only a dot ends the article, as in NNTP, and is not
                        // written to the file.
                        if (strLine == ".")
                        {
                            stop = true;
                            break;
                        }
                        // unescape lines with leading dots
                        if (strLine.StartsWith(".."))
                        {
                            // A line sent as "..x" is stored as ".x"; only the first dot is
                            // removed, so "...x" becomes "..x".
                            strLine = strLine.Substring(1);
                        }
                        nLines++;
                        sw.WriteLine(strLine);
                    }
                    // The writer is closed before PostArticle opens the file, so every buffered
                    // line is on disk when it is read back.
                    sw.Close();
                    // Only an article that ended with the dot line is posted. PostArticle's reason
                    // becomes the text after 440, and the temporary file is deleted after either
                    // outcome.
                    if (stop)
                    {
                        ForumArticle fa = null;
                        string reason = string.Empty;
                        if (PostArticle(ctcp, fn, out fa, out reason))
                        {
                            ctcp.SendLog("240 article posted ok\r\n");
                        }              
                        else
                        {
                            ctcp.SendLog("440 {0}\r\n",reason);
                        }
                        wcHelperLib.DeleteFile(fn);
                        return true;
                    }
                    // Reached when ReadLine returned null: the partial file is deleted and the
                    // code falls through to the 441 reply.
                    wcHelperLib.DeleteFile(fn);
                }
                catch (Exception)
                {
                    // The file is closed and deleted only if the writer had been created; every
                    // exception path ends with the 441 reply below.
                    if (sw != null)
                    {
                        sw.Close();
                        wcHelperLib.DeleteFile(fn);
                    }
                }
                ctcp.SendLog("441 - posting failed\r\n");
                return true;
            }

            public Boolean PostArticle(ClientData ctcp, string fn, out ForumArticle fa, out string reason)
            {
                // fa and reason are set before the try so both out parameters hold values on every
                // return. reason starts as a general refusal and each failure adds its cause, for
                // example "posting not allowed. Empty Message."
                fa = new ForumArticle();
                reason = "posting not allowed.";
                try
                {
                    MimeMessage mm = new MimeMessage();
                    StreamReader sr = new StreamReader(fn);
                    // The whole temporary file is read into one string and parsed in a single
                    // call.
                    mm.Parse(sr.ReadToEnd());
                    sr.Close();

                    // Headers are looked up by lower-case name and default to the empty string, so
                    // the tests below compare against "".
                    fa.Title = mm.GetHeader("subject", "");
                    string strNewsGroup = mm.GetHeader("newsgroups", "");
                    string strReferences = mm.GetHeader("references", "");
                    string strInReplyTo = mm.GetHeader("in-reply-to", "");

                    if ((strInReplyTo == "")&&(strReferences != ""))
                    {
                        // regress to last reference
                        string[] sparts = strReferences.Split(new char[] {' ', '\t' });
                        // For References "<a> <b>" the split gives ["<a>", "<b>"] and "<b>" is
                        // used, the last id in the chain.
                        strInReplyTo = sparts[sparts.Length - 1];
                    }
                    if (strInReplyTo != "")
                    {
                        // A reply is routed by the id it answers: MessageIdent supplies the group
                        // and the message id, and the Newsgroups header is not used. If
                        // MessageIdent throws, the outer catch adds the exception text to reason.
                        MailServerAPI.MessageIdent mi = new MailServerAPI.MessageIdent(strInReplyTo);
                        fa.NewsGroup = mi.GroupName;
                        fa.ThreadId = mi.MessageId;
                    }
                    else
                    {
                        // New threads go to the groups named in Newsgroups; the empty ThreadId
                        // selects CreateQuestionThread below.
                        fa.NewsGroup = strNewsGroup;
                        fa.ThreadId = "";
                    }
                    fa.Body = string.Empty;
                    // default is text/plain; charset=us-ascii
                    Boolean bWasHtmlTypeMessage = false;
                    // A top-level text/html or text/plain body is taken as it is; the html flag
                    // chooses the conversion step further down.
                    if (mm.ContentHeader.cType.ToLower() == "text")
                    {
                        if (mm.ContentHeader.cTypeKind.ToLower() == "html")
                        {
                            bWasHtmlTypeMessage = true;
                            fa.Body = mm.Body;
                        }
                        if (mm.ContentHeader.cTypeKind.ToLower() == "plain")
                        {
                            fa.Body = mm.Body;
                        }
                    }
                    // Parts are searched only when no top-level text body was found. The first
                    // text/html part wins and ends the search. A base64 text/plain part is decoded
                    // as UTF-8, wrapped in [pre] markers and appended, while a text/plain part
                    // without base64 replaces whatever was collected so far.
                    if ((fa.Body == string.Empty) && (mm.ContentHeader.cType.ToLower() == "multipart"))
                    {
                        foreach (MimeMessage mmPart in mm.Parts)
                        {
                            if (mmPart.ContentHeader.cType.ToLower() == "text")
                            {
                                if (mmPart.ContentHeader.cTypeKind.ToLower() == "html")
                                {
                                    bWasHtmlTypeMessage = true;
                                    fa.Body = mmPart.Body;
                                    break;
                                }
                                if (mmPart.ContentHeader.cTypeKind.ToLower() == "plain")
                                {
                                    if (mmPart.ContentHeader.cEncoding == "base64")
                                    {
                                        byte[] data;
                                        // Convert.FromBase64String throws FormatException on
                                        // invalid input, which ends the post through the outer
                                        // catch.
                                        data = Convert.FromBase64String(mmPart.Body);
                                        string decodedString = Encoding.UTF8.GetString(data);
                                        // Decoded parts are separated by an extra CRLF: parts a
                                        // and b give "[pre]a[/pre]\r\n\r\n[pre]b[/pre]\r\n".
                                        if (fa.Body != "")
                                        {
                                            fa.Body += "\r\n";
                                        }
                                        fa.Body += "[pre]"+ decodedString+ "[/pre]\r\n";
                                    }
                                    else
                                    {
                                        fa.Body = mmPart.Body;
                                    }
                                }
                                if (mmPart.ContentHeader.cTypeKind.ToLower() == "x-vcard")
                                {
                                    if (mmPart.ContentHeader.cEncoding == "base64")
                                    {
                                        byte[] data2;
                                        data2 = Convert.FromBase64String(mmPart.Body);
                                        string decodedString2 = Encoding.UTF8.GetString(data2);
                                    }
                                }
                            }
                        }
                    }

                    // A message with no usable text body is refused with false; the caller then
                    // replies 440 with reason.
                    if (fa.Body == string.Empty)
                    {
                        reason += " Empty Message.";
                        return false;
                    }
                    // convert all non-html bodies to html
                    if (bWasHtmlTypeMessage)
                    {
                        // HTML input is cleaned rather than converted, so either way the stored
                        // body is HTML.
                        fa.Body = MimeConvert.CleanHtml(fa.Body);
                    }
                    else
                    {
                        fa.Body = MimeConvert.ToHtml(fa.Body);
                    }
                    // convert some bb codes.
                    fa.Body = fa.Body.Replace("[code]","<code>");
                    // These replacements run after CleanHtml or ToHtml, so the tags they produce,
                    // including the <pre> wrappers for decoded base64 parts, are not touched by
                    // the conversion.
                    fa.Body = fa.Body.Replace("[/code]", "</code>");
                    fa.Body = fa.Body.Replace("[pre]", "<pre>");
                    fa.Body = fa.Body.Replace("[/pre]", "</pre>");
                    fa.Body = fa.Body.Replace("[blockquote]", "<blockquote>");
                    fa.Body = fa.Body.Replace("[/blockquote]", "</blockquote>");
                    fa.Body = fa.Body.Replace("[div]", "<div>");
                    fa.Body = fa.Body.Replace("[/div]", "</div>");

                    // Each body is trimmed and then ends with two line-break tags.
                    fa.Body = fa.Body.Trim() + "</br></br>";

                    // Group names may be separated by spaces or commas: "a.x,b.y" yields two
                    // groups, and each name's part before the first dot selects its provider.
                    string[] sNewsGroups = fa.NewsGroup.Split(new char[] {' ',',' });
                    // validdate all groups
                    foreach (String s in sNewsGroups)
                    {
                        // The first pass only checks that each group's prefix resolves to a
                        // provider, so one bad name refuses the whole post before anything is
                        // sent. The ForumId set here is overwritten in the second pass.
                        fa.ForumId = MailServerAPI.GetForumIDByName(s);
                        string prefix2 = s.Split(new char[] { '.' })[0];
                        ForumsServiceReference.IForumsService prov2 = Constants.GetProviderByBrand(prefix2);
                        if (prov2 == null)
                        {
                            reason += " Newsgroup not found: " + s;
                            return false;
                        }
                    }
                    foreach (String s in sNewsGroups)
                    {
                        // The second pass posts once per group. A failure returns at once, and
                        // groups earlier in the list have already been posted to; nothing undoes
                        // them.
                        fa.ForumId = MailServerAPI.GetForumIDByName(s);

                        string prefix = s.Split(new char[] {'.'})[0];
                        ForumsServiceReference.IForumsService prov = Constants.GetProviderByBrand(prefix); 
                        if (prov == null)
                        {
                            reason += " DESIGN ERROR: GetProviderByBrand() failed."; // should not happen
                            return false;
                        }

                        // The cached forum id must be GUID text; the empty id returned for an
                        // unknown name makes new Guid throw, which the outer catch adds to reason.
                        Guid id = new Guid(fa.ForumId);
                        if (fa.ThreadId != "")
                        {
                            try
                            {
                                Guid gAnswer = new Guid(fa.ThreadId);
                                Guid discussionId = Guid.Empty;
                                // ARTICLE and HEAD store the last fetched message on the session;
                                // when this reply answers that same message, its DiscussionId is
                                // reused and no lookup is made.
                                if ((ctcp.LastBriefMessage != null) && (ctcp.LastBriefMessage.Id == gAnswer))
                                {
                                    discussionId = ctcp.LastBriefMessage.DiscussionId;
                                }
                                else
                                {
                                    // not cached, so have to get it.
                                    discussionId = NewsGroupLib.GetDiscussionIdById(prov,fa.ForumId, fa.ThreadId);
                                }
                                // The reply carries the forum, the discussion, the answered
                                // message and the HTML body; the Subject header is not passed for
                                // replies.
                                prov.CreateReply(id, discussionId, gAnswer, fa.Body);

                            }
                            catch (Exception)
                            {
                                reason += " Reply not accepted by provider.";
                                return false;
                            }
                        }
                        else
                        {
                            try
                            {
                                // A new thread is created from the Subject header and the body.
                                prov.CreateQuestionThread(id, fa.Title, fa.Body);
                            }
                            catch (Exception)
                            {
                                reason += " New Posting not accepted by provider.";
                                return false;
                            }
                        }

                    }
                    wcHelperLib.DeleteFile(fn);
                    return true;

                }
                catch (Exception exc)
                {
                    // Exceptions from parsing, decoding, the cache or a provider land here; the
                    // message is added to reason and false is returned.
                    reason += " " + exc.Message;
                }
                return false;
            }

            public Boolean onGROUP(ClientData ctcp, string[] argv)
            {
                // An unauthenticated session receives only what CheckLogin sent.
                if (!ctcp.CheckLogin(480))
                {
                    return true;
                }
                // "GROUP" without a name gets 501.
                if (argv.Length <= 1)
                {
                    ctcp.SendLog("501 syntax error in command.\r\n");
                    return true;
                }

                string group = argv[1];
                
                try
                {
                    string[] parts = group.Split(new char[] { '.' });
                    // The name needs at least one dot so that the part before it can pick a
                    // provider: "x.y" passes and "xy" gets 501.
                    if (parts.Length < 2)
                    {
                        ctcp.SendLog("501 syntax error in newsgroup.\r\n");
                        return true;
                    }
                    // The prefix is lower-cased before the provider lookup.
                    string prefix = parts[0].ToLower();
                    ForumsServiceReference.IForumsService prov = Constants.GetProviderByBrand(prefix);
                    if (prov == null)
                    {
                        ctcp.SendLog("501 DESIGN ERROR: GetProviderByBrand() failed.\r\n");
                        return true;
                    }

                    string _id = MailServerAPI.GetForumIDByName(group);
                    // The forum id comes from the local cache; an empty result answers 411 without
                    // contacting the provider.
                    if (_id == "")
                    {
                        ctcp.SendLog("411 no such newsgroup (cache): {0}\r\n",group);
                        return true;
                    }
                    ForumsServiceReference.ForumNewsGroup fg = null;
                    try
                    {
                        // The group is fetched by GUID; the fault detail type tells a forum the
                        // service does not know apart from other errors.
                        fg = prov.GetForumNewsGroup(new Guid(_id));
                    }
                    catch(FaultException<ExceptionDetail> fe)
                    {
                        // The service reported a KeyNotFoundException for this forum. With
                        // EnableNewsgroupRemoval the name is dropped from the cache and the cache
                        // saved, so later requests for it stop at the cache check above.
                        if (fe.Detail.Type == "System.Collections.Generic.KeyNotFoundException")
                        {
                            if(ctcp.userOptions.EnableNewsgroupRemoval)
                            {
                                if (MailServerAPI.RemoveGroupFromForumCache(group))
                                {
                                    MailServerAPI.SaveCache();
                                    ctcp.MainWindow.Invoke(ctcp.MainWindow.proc, new object[] { string.Format("! newsgroup removed via GROUP command: {0}", group) });
                                }
                            }
                            ctcp.SendLog("411 no such newsgroup (direct): {0}\r\n",group);
                            return true;
                        }
                    }
                    catch (Exception exc)
                    {
                        // Other exceptions are logged to the main window and answered with 403;
                        // the session continues.
                        ctcp.MainWindow.Invoke(ctcp.MainWindow.proc, new object[] { string.Format("! onGROUP: {0}", exc.Message) });
                        ctcp.SendLog("403 GROUP EXCEPTION: {0} - {1}\r\n", group, exc.Message);
                        return true;
                    }
                    
                    // The reply uses a name rebuilt from the provider's data,
                    // prefix.Language.UniqueName, which may differ from what the client typed:
                    // prefix "p", Language "en-us" and UniqueName "g" give "p.en-us.g".
                    string fixname = string.Format("{0}.{1}.{2}", prefix, fg.Language, (fg.UniqueName));
                    int nBeginning = 1;
                    int nEnd = fg.MaxNNTPMessageIndex;
                    // Articles are numbered from 1 to MaxNNTPMessageIndex, so the count equals the
                    // high mark: with 250 the reply is "211 250 1 250 p.en-us.g".
                    int nDiff = nEnd - nBeginning + 1;
                    ctcp.SendLog("211 {0} {1} {2} {3}\r\n", nDiff, nBeginning, nEnd, fixname);
                    // The rebuilt name and the high mark become session state that XOVER, XHDR,
                    // HEAD and ARTICLE use when given article numbers; LastForumNewsGroup keeps
                    // the provider's group object.
                    ctcp.currentGroupName = fixname;
                    ctcp.CurrentGroupLastArticleNumber = (uint)nEnd; // save for subsequent ARTICLE commands
                    ctcp.LastForumNewsGroup = fg;


                    return true;
                }
                catch (Exception exc)
                {
                    ctcp.SendLog("403 GROUP EXCEPTION: {0} - {1}\r\n",group,exc.Message);
                }
                return true;
            }



            public string FromToRFC(ForumsServiceReference.BriefMessage msg, Boolean _addStatus, string fmt = null)
            {
                // With no template, the From value is a quoted display name with an empty address,
                // for example "\"Name\" <>".
                if (fmt == null)
                {
                    fmt = "\"{from}\" <>";
                }
                string strFrom = msg.CreatedBy.DisplayName;
                // With _addStatus the IsMvp and IsMsft flags add " [MVP]" and then " [MSFT]", so a
                // display name N with both flags becomes "N [MVP] [MSFT]". Only {from} is replaced
                // in the template.
                if (_addStatus)
                {
                    if (msg.CreatedBy.IsMvp)
                    {    
                        strFrom += " [MVP]";
                    }
                    if (msg.CreatedBy.IsMsft)
                    {
                        strFrom += " [MSFT]";
                    }
                }
                strFrom = fmt.Replace("{from}", strFrom);

                return strFrom;
            }

            /// <summary>
            /// <para>Specified by NNTP to provide a list of articles in the form:</para>
            /// ARTICLE NUMBER Subject:From:Date:Message-ID:References
            /// <para>Identifier is generally a single article number or a range in the form x-y, but can also be a message ID.</para>
            /// </summary>
            /// <param name="ctcp">The TCP-client data &amp; encapsulated functionality</param>
            /// <param name="argv">List of arguments to the XOVER command.</param>
            /// <returns></returns>
            public Boolean onXOVER(ClientData ctcp, string[] argv)
            {
                try
                {
                    // -1 marks a bound not yet given; a single number n keeps nIdEnd at -1 until
                    // the check below sets it to n.
                    int nIdStart = -1;
                    int nIdEnd = -1;
                    string sMessageId = string.Empty;
                    string newsgroup = ctcp.currentGroupName;
                    try
                    {
                        // An argument starting with "<" is a message id and may name a group other
                        // than the current one. With no argument, argv[1] throws and the catch
                        // below answers 420.
                        if (argv[1][0] == '<')
                        {
                            try
                            {
                                MailServerAPI.MessageIdent mi = new MailServerAPI.MessageIdent(argv[1]);
                                newsgroup = mi.GroupName;
                                sMessageId = mi.MessageId;
                            }
                            catch (Exception)
                            {
                                ctcp.SendLog("430 Illegal message id\r\n");
                                return true;
                            }
                        }
                        else
                        {
                            // Article numbers need a selected group; message ids do not.
                            if (newsgroup == "")
                            {
                                ctcp.SendLog("412 No newsgroup selected\r\n");
                                return true;
                            }
                            // use current group
                            string[] parts = argv[1].Split(new char[] { '-' });
                            // "7" gives 7 to 7, "7-9" gives 7 to 9, and "7-" runs to the high mark
                            // saved by GROUP, for example 7 to 250. Convert.ToInt32 throws on
                            // anything that is not a number, "-5" included since its first part is
                            // empty, and the catch answers 420.
                            if (parts.Length > 0)
                            {
                                nIdStart = Convert.ToInt32(parts[0]);
                            }
                            if (parts.Length > 1)
                            {
                                if (parts[1].Trim().Length > 0)
                                {
                                    nIdEnd = Convert.ToInt32(parts[1]);
                                }
                                else
                                {
                                    nIdEnd = (int)ctcp.CurrentGroupLastArticleNumber;
                                }
                            }
                            if (nIdEnd == -1)
                            {
                                nIdEnd = nIdStart;
                            }

                            // A reversed range such as 9-7 gets 420 before any provider call.
                            if (nIdEnd < nIdStart)
                            {
                                ctcp.SendLog("420 article number range is invalid\r\n");
                                return true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        ctcp.SendLog("420 article number(s) is invalid\r\n");
                        return true;
                    }


                    // The group name is turned into a forum id through the local cache, then the
                    // part before the first dot picks the provider.
                    string _id = MailServerAPI.GetForumIDByName(newsgroup);
                    if (_id == "")
                    {
                        ctcp.SendLog("412 ForumID not found\r\n");
                        return true;
                    }
                    string prefix = newsgroup.Split(new char[] { '.' })[0];
                    ForumsServiceReference.IForumsService prov = Constants.GetProviderByBrand(prefix);
                    if (prov == null)
                    {
                        ctcp.SendLog("501 DESIGN ERROR: GetProviderByBrand() failed.\r\n");
                        return true;
                    }
                    Guid _gid = new Guid(_id);
                    // Results are keyed by NntpMessageIndex, so lines go out in ascending article
                    // order and a repeated index keeps only the last message.
                    SortedList<int, ForumsServiceReference.BriefMessage> bmsgs = new SortedList<int, ForumsServiceReference.BriefMessage>();
                    if (sMessageId != string.Empty)
                    {
                        Guid _msg = new Guid(sMessageId);
                        ForumsServiceReference.Message ffm = prov.GetMessage(_gid, _msg);
                        // A Message can be stored as a BriefMessage, so a lookup by id shares the
                        // output loop with the range query.
                        bmsgs[ffm.NntpMessageIndex] = ffm;
                    }
                    else
                    {
                        // overview
                        var abm = prov.GetForumMessagesBriefForNNTP(_gid, nIdStart, nIdEnd, false);
                        // Provider results are copied into a List before being keyed; an empty
                        // result sends only the 224 line and the terminator.
                        List<ForumsServiceReference.BriefMessage> l1 = new List<ForumsServiceReference.BriefMessage>(abm.Results);
                        foreach (ForumsServiceReference.BriefMessage bm in l1)
                        {
                            bmsgs[bm.NntpMessageIndex] = bm;
                        }
                    }

                    ctcp.SendLog("224 Overview information follows\r\n");
                    foreach (KeyValuePair<int, ForumsServiceReference.BriefMessage> kvp in bmsgs)
                    {
                        var bm = kvp.Value;
                        string strReference = "";
                        string strSize = "";
                        string strIdentity = "";
                        string strLines = "";
                        // Bytes and Lines come from the body when it is present: Length counts
                        // UTF-16 characters, and the line count is the number of CRLF-separated
                        // pieces, so "a\r\nb" gives 2 and "a\r\nb\r\n" gives 3.
                        if (bm.Body != null)
                        {
                            strSize = string.Format("{0}", bm.Body.Length);
                            strLines = string.Format("{0}", bm.Body.Split(new string[] { "\r\n" }, StringSplitOptions.None).Length);
                        }
                        if (bm.ParentId != null)
                        {
                            // References holds the parent's message id. With EnableReplyPrefix, a
                            // reply whose subject, trimmed and lower-cased, does not start with
                            // "re: " gets "Re: " in front; this changes bm.Subject itself.
                            strReference = MailServerAPI.MakeMessageID(newsgroup, bm.ParentId, Constants.MessageIdDomain);
                            if ((strReference != "")&& (ctcp.userOptions.EnableReplyPrefix))
                            {
                                if (bm.Subject.Trim().ToLower().StartsWith("re: ") == false)
                                {
                                    bm.Subject = "Re: " + bm.Subject;
                                }
                            }
                        }
                        // The last field is group:number, the form "Xref:full" announces in LIST
                        // OVERVIEW.FMT.
                        strIdentity = string.Format("{0}:{1}", newsgroup, bm.NntpMessageIndex);
                        string strFrom = FromToRFC(bm,ctcp.userOptions.EnableUserStatus,ctcp.userOptions.RFCFromTemplate);
                        // After the article number, fields are tab-separated in the order LIST
                        // OVERVIEW.FMT gives; the date uses the invariant culture and carries no
                        // time zone.
                        ctcp.SendLog("{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\r\n", 
                            bm.NntpMessageIndex, 
                            bm.Subject, 
                            strFrom,
                            bm.CreatedOn.ToString("ddd, d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                            MailServerAPI.MakeMessageID(newsgroup, bm.Id, Constants.MessageIdDomain),
                            strReference,
                            strSize,
                            strLines,
                            strIdentity);
                        // bm.NntpMessageIndex : identifier matches ARTICLE command, LIST command, NEWNEWS command, and XHDR command.
                    }
                    ctcp.SendLog(".\r\n");


                    return true;
                }
                catch (Exception exc)
                {
                    // Exceptions not handled above, for instance from a provider call or a bad
                    // GUID, are answered with 403 and the session continues.
                    ctcp.SendLog("403 Critical Exception with XOVER {0}\r\n", exc.Message);
                }
                return true;
            }

            public Boolean onHEAD(ClientData ctcp, string[] argv)
            {
                
                try
                {
                    string msgid = string.Empty;
                    UInt32 nArticle = 0;
                    string group = ctcp.currentGroupName;
                    try
                    {
                        if (argv.Length == 1)
                        {
                            // With no argument HEAD moves to the article after the current one: if
                            // the current number is 42, article 43 is requested. A current number
                            // of 0 means none is set and gets 420.
                            nArticle = ctcp.CurrentGroupLastArticleNumber;
                            if (nArticle == 0)
                            {
                                ctcp.SendLog("420 Current article number is invalid\r\n");
                                return true;
                            }
                            nArticle++;
                            if (group == "")
                            {
                                ctcp.SendLog("412 No newsgroup selected\r\n");
                                return true;
                            }
                        }
                        else
                        {
                            if (argv[1][0] == '<')
                            {
                                try
                                {
                                    MailServerAPI.MessageIdent mi = new MailServerAPI.MessageIdent(argv[1]);
                                    group = mi.GroupName;
                                    msgid = mi.MessageId;
                                }
                                catch (Exception)
                                {
                                    ctcp.SendLog("430 Illegal message id\r\n");
                                    return true;
                                }
                            }
                            else
                            {
                                if (group == "")
                                {
                                    ctcp.SendLog("412 No newsgroup selected\r\n");
                                    return true;
                                }
                                // Convert.ToUInt32 throws on negative numbers and non-digits, and
                                // the catch answers 420; an explicit 0 gets 420 as well.
                                nArticle = Convert.ToUInt32(argv[1]);
                                if (nArticle == 0)
                                {
                                    ctcp.SendLog("420 article number is invalid\r\n");
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        ctcp.SendLog("420 article number is invalid\r\n");
                        return true;
                    }


                    string _id = MailServerAPI.GetForumIDByName(group);
                    if (_id == "")
                    {
                        ctcp.SendLog("412 ForumID not found\r\n");
                        return true;
                    }
                    string prefix = group.Split(new char[] { '.' })[0];
                    ForumsServiceReference.IForumsService prov = Constants.GetProviderByBrand(prefix);
                    if (prov == null)
                    {
                        ctcp.SendLog("501 DESIGN ERROR: GetProviderByBrand() failed.\r\n");
                        return true;
                    }
                    Guid _gid = new Guid(_id);
                    ForumsServiceReference.BriefMessage bm;

                    if (msgid != string.Empty)
                    {
                        try
                        {
                            // Lookup by message id uses GetMessage; any failure there is answered
                            // with 430.
                            bm = prov.GetMessage(_gid, new Guid(msgid));
                        }
                        catch (Exception)
                        {
                            ctcp.SendLog("430 No article with that message-id\r\n");
                            return true;
                        }
                    }
                    else
                    {
                        try
                        {
                            // Lookup by number asks for the one-article range n to n and takes the
                            // first result; an empty or missing result throws on Results[0],
                            // answered with 420 when no argument was given and 423 otherwise.
                            bm = prov.GetForumMessagesBriefForNNTP(_gid, (int)nArticle, (int)nArticle, false).Results[0];
                        }
                        catch (Exception)
                        {
                            if (argv.Length == 1)
                            {
                                ctcp.SendLog("420 Current article number is invalid\r\n");
                            }
                            else
                            {
                                ctcp.SendLog("423 No article with that number\r\n");
                            }

                            return true;
                        }
                        msgid = MailServerAPI.MakeMessageID(group, bm.Id, Constants.MessageIdDomain);
                    }
                    // The Message-ID header is always built from the group and the fetched
                    // message's Id.
                    string strMessageID = MailServerAPI.MakeMessageID(group, bm.Id, Constants.MessageIdDomain);

                    // The message and its id are kept on the session; PostArticle reuses this
                    // message's DiscussionId when a reply answers it.
                    ctcp.LastBriefMessage = bm;
                    ctcp.LastMessageId = strMessageID;
                    string strParentId = "";
                    string strIdentity = "";
                    string strReplyid = "";
                    string strLines = "";
                    // With EnableReplyID the Reply-id header carries the login id, or
                    // AlternateReplyID when that is not empty.
                    if (ctcp.userOptions.EnableReplyID)
                    {
                        strReplyid = ctcp.userOptions.LoginID;
                        if (ctcp.userOptions.AlternateReplyID != "")
                        {
                            strReplyid = ctcp.userOptions.AlternateReplyID;
                        }
                    }
                    if (bm.ParentId != null)
                    {
                        strParentId = MailServerAPI.MakeMessageID(group, bm.ParentId, Constants.MessageIdDomain);
                        if (strParentId != "")
                        {
                            if (ctcp.userOptions.EnableReplyPrefix)
                            {
                                if (bm.Subject.Trim().ToLower().StartsWith("re: ") == false)
                                {
                                    bm.Subject = "Re: " + bm.Subject;
                                }
                            }

                        }
                    }
                    strIdentity = string.Format("{0}:{1}", group, bm.NntpMessageIndex);

                    // X-ForumInfo lists the set flags and the positive counts, each ending in ";"
                    // and separated by spaces; an answer with 3 stars gives "Answer; Stars=3;".
                    // The header is left out when nothing applies.
                    string strAttributes = "";
                    if (bm.IsAbusive)
                    {
                        strAttributes += " Abusive;";
                    }
                    if (bm.IsAnswer)
                    {
                        strAttributes += " Answer;";
                    }
                    if (bm.IsProposedAnswer)
                    {
                        strAttributes += " ProposedAnswer;";
                    }
                    if (bm.CreatedBy.IsMsft)
                    {
                        strAttributes += " MSFT;";
                    }
                    if (bm.CreatedBy.IsMvp)
                    {
                        strAttributes += " MVP;";
                    }
                    if (bm.CreatedBy.Stars > 0)
                    {
                        strAttributes += string.Format(" Stars={0};", bm.CreatedBy.Stars);
                    }
                    if (bm.TotalReplies > 0)
                    {
                        strAttributes += string.Format(" Replies={0};", bm.TotalReplies);
                    }
                    if (bm.CreatedBy.PostsCount > 0)
                    {
                        strAttributes += string.Format(" Post={0};", bm.CreatedBy.PostsCount);
                    }
                    strAttributes = strAttributes.Trim();

                    if (bm.Body != null)
                    {
                        // The Lines header is counted as in onXOVER, by CRLF-separated pieces of
                        // the body.
                        strLines = string.Format("{0}", bm.Body.Split(new string[] { "\r\n" }, StringSplitOptions.None).Length);
                    }
                    string strFrom = FromToRFC(bm, ctcp.userOptions.EnableUserStatus, ctcp.userOptions.RFCFromTemplate);


                    // show the header.
                    string strHeader = "";
                    // Each header ends in CRLF. Content-Type is fixed to UTF-8 HTML, while
                    // X-Content-Type passes on the provider's own ContentType.
                    strHeader += "Newsgroups: " + group + "\r\n";
                    strHeader += "From: " + strFrom + "\r\n";
                    strHeader += "Date: " + bm.CreatedOn.ToString("ddd, d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n";
                    strHeader += "Subject: " + bm.Subject + "\r\n";
                    strHeader += "Message-ID: " + strMessageID + "\r\n";
                    if (strReplyid != "")
                    {
                        strHeader += "Reply-id: " + strReplyid + "\r\n";

                    }
                    if (strParentId != "")
                    {
                        strHeader += "References: " + strParentId + "\r\n";
                    }
                    strHeader += "XRef: " + strIdentity + "\r\n";
                    strHeader += "Path: " + Constants.MessageIdDomain + "\r\n";
                    strHeader += "Content-Type: text/html; charset=\"UTF-8\";  format=flowed\r\n";
                    strHeader += "Content-Transfer-Encoding: 8bit\r\n";
                    if (strLines != "")
                    {
                        strHeader += "Lines: " + strLines + "\r\n";
                    }
                    strHeader += "X-Mailer: " + Form1.PRODUCT_TITLE_LONG + "\r\n";
                    if (strAttributes != "")
                    {
                        strHeader += "X-ForumInfo: " + strAttributes + "\r\n";
                    }
                    strHeader += "X-Content-Type: " + bm.ContentType + "\r\n";
                    // 221 gives the article number and message id; the header block already ends
                    // with CRLF, so appending ".\r\n" puts the terminating dot on a line of its
                    // own.
                    ctcp.SendLog("221 {0} {1} Header Follows\r\n", bm.NntpMessageIndex, strMessageID);

                    ctcp.SendLog("{0}.\r\n", strHeader);

                    // HEAD by message-id leaves the current article number as it was.
                    if (nArticle != 0)
                        ctcp.CurrentGroupLastArticleNumber = nArticle;
                    return true;
                }
                catch (Exception exc)
                {
                    // Unexpected exceptions are answered with 403 and the session continues.
                    ctcp.SendLog("403 Critical Exception with HEAD {0}\r\n", exc.Message);
                }
                return true;
            }

            public Boolean onXHDR(ClientData ctcp, string[] argv)
            {
                try
                {
                    int nIdStart = -1;
                    int nIdEnd = -1;
                    string sMessageId = string.Empty;
                    string sHeader = string.Empty;
                    string newsgroup = ctcp.currentGroupName;
                    try
                    {
                        // XHDR needs at least the header name; "XHDR" alone gets 501.
                        if (argv.Length < 2)
                        {
                            ctcp.SendLog("501 invalid syntax\r\n");
                            return true;
                        }
                        sHeader = argv[1];
                        // Without a third word, nIdStart and nIdEnd stay -1 and that range is
                        // requested from the current group's provider.
                        if (argv.Length > 2)
                        {
                            // A message id may name a group other than the current one;
                            // MessageIdent failures answer 430.
                            if (argv[2][0] == '<')
                            {
                                try
                                {
                                    MailServerAPI.MessageIdent mi = new MailServerAPI.MessageIdent(argv[2]);
                                    newsgroup = mi.GroupName;
                                    sMessageId = mi.MessageId;
                                }
                                catch (Exception)
                                {
                                    ctcp.SendLog("430 Illegal message id\r\n");
                                    return true;
                                }
                            }
                            else
                            {
                                if (newsgroup == "")
                                {
                                    ctcp.SendLog("412 No newsgroup selected\r\n");
                                    return true;
                                }
                                // use current group
                                string[] parts = argv[2].Split(new char[] { '-' });
                                // Ranges are parsed exactly as in onXOVER: "n", "n-m", or "n-" up
                                // to the high mark saved by GROUP.
                                if (parts.Length > 0)
                                {
                                    nIdStart = Convert.ToInt32(parts[0]);
                                }
                                if (parts.Length > 1)
                                {
                                    if (parts[1].Trim().Length > 0)
                                {
                                        nIdEnd = Convert.ToInt32(parts[1]);
                                    }
                                    else
                                    {
                                        nIdEnd = (int)ctcp.CurrentGroupLastArticleNumber;
                                    }
                                }
                                if (nIdEnd == -1)
                                {
                                    nIdEnd = nIdStart;
                                }

                                if (nIdEnd < nIdStart)
                                {
                                    ctcp.SendLog("420 article number range is invalid\r\n");
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        ctcp.SendLog("420 article number(s) is invalid\r\n");
                        return true;
                    }


                    string _id = MailServerAPI.GetForumIDByName(newsgroup);
                    if (_id == "")
                    {
                        ctcp.SendLog("412 ForumID not found\r\n");
                        return true;
                    }
                    string prefix = newsgroup.Split(new char[] { '.' })[0];
                    ForumsServiceReference.IForumsService prov = Constants.GetProviderByBrand(prefix);
                    if (prov == null)
                    {
                        ctcp.SendLog("501 DESIGN ERROR: GetProviderByBrand() failed.\r\n");
                        return true;
                    }
                    Guid _gid = new Guid(_id);
                    // Sorted by article number, so the reply lines come out in ascending order.
                    SortedList<int, ForumsServiceReference.BriefMessage> bmsgs = new SortedList<int, ForumsServiceReference.BriefMessage>();
                    if (sMessageId != string.Empty)
                    {
                        Guid _msg = new Guid(sMessageId);
                        ForumsServiceReference.Message ffm = prov.GetMessage(_gid, _msg);
                        bmsgs[ffm.NntpMessageIndex] = ffm;
                    }
                    else
                    {
                        // overview
                        var abm = prov.GetForumMessagesBriefForNNTP(_gid, nIdStart, nIdEnd, false);
                        List<ForumsServiceReference.BriefMessage> l1 = new List<ForumsServiceReference.BriefMessage>(abm.Results);
                        foreach (ForumsServiceReference.BriefMessage bm in l1)
                        {
                            bmsgs[bm.NntpMessageIndex] = bm;
                        }
                    }

                    // Opens the multi-line reply; each following line is an identifier, a space
                    // and the header value.
                    ctcp.SendLog("221 Header follows\r\n");
                    foreach (KeyValuePair<int, ForumsServiceReference.BriefMessage> kvp in bmsgs)
                    {
                        var bm = kvp.Value;

                        string strReplyid = "";
                        if (bm.ParentId != null)
                        {
                            strReplyid = MailServerAPI.MakeMessageID(newsgroup, bm.ParentId, Constants.MessageIdDomain);
                        }
                        // The identifier is the article number, or the full message id when the
                        // request gave a message id.
                        string strIdentity = string.Format("{0}", bm.NntpMessageIndex);
                        string strValue = "(none)";

                        if (sMessageId != string.Empty)
                        {
                            strIdentity = MailServerAPI.MakeMessageID(newsgroup, bm.Id, Constants.MessageIdDomain);
                        }

                        // Header names are compared whole and case-insensitively against the
                        // spellings in these checks, and any other name yields "(none)". From
                        // gives the bare display name, without the FromToRFC template.
                        if (IsEqual("From", sHeader))
                        {
                            strValue = bm.CreatedBy.DisplayName;
                        }
                        if (IsEqual("Subject", sHeader))
                        {
                            strValue = bm.Subject;
                        }
                        if (IsEqual("Message-ID", sHeader))
                        {
                            strValue = MailServerAPI.MakeMessageID(newsgroup, bm.Id, Constants.MessageIdDomain);
                        }
                        if (IsEqual("Date", sHeader))
                        {
                            strValue = bm.CreatedOn.ToString("ddd, d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                        }
                        if(IsEqual("Reference",sHeader))
                        {
                            strValue = strReplyid;
                        }
                        if (IsEqual("Newsgroup",sHeader))
                        {
                            strValue = newsgroup;
                        }
                        if (IsEqual("Path",sHeader))
                        {
                            strValue = Constants.MessageIdDomain;
                        }

                        ctcp.SendLog("{0} {1}\r\n", strIdentity, strValue);

                    }
                    // The lone dot ends the multi-line reply.
                    ctcp.SendLog(".\r\n");

                    return true;
                }
                catch (Exception exc)
                {
                    ctcp.SendLog("403 Critical Exception with XHDR {0}\r\n", exc.Message);
                }
                return true;
            }

            public Boolean onARTICLE(ClientData ctcp, string[] argv)
            {
                try
                {
                    // With no argument nIdStart stays -1, the current group is used, and that -1
                    // is sent to the provider as the requested article.
                    int nIdStart = -1;
                    string msgid = string.Empty;
                    string newsgroup = ctcp.currentGroupName;
                    try
                    {
                        if (argv.Length > 1)
                        {
                            if (argv[1][0] == '<')
                            {
                                try
                                {
                                    MailServerAPI.MessageIdent mi = new MailServerAPI.MessageIdent(argv[1]);
                                    newsgroup = mi.GroupName;
                                    msgid = mi.MessageId;
                                }
                                catch (Exception)
                                {
                                    ctcp.SendLog("430 Illegal message id\r\n");
                                    return true;
                                }
                            }
                            else
                            {
                                if (newsgroup == "")
                                {
                                    ctcp.SendLog("412 No newsgroup selected\r\n");
                                    return true;
                                }
                                // use current group
                                nIdStart = Convert.ToInt32(argv[1]);

                                // Zero and negative numbers get 423 before any provider call.
                                if (nIdStart <= 0)
                                {
                                    ctcp.SendLog("423 article number range is invalid\r\n");
                                    return true;
                                }


                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A number that does not parse gets 430 here, where HEAD and XOVER send
                        // 420.
                        ctcp.SendLog("430 article number(s) is invalid\r\n");
                        return true;
                    }


                    string _id = MailServerAPI.GetForumIDByName(newsgroup);
                    if (_id == "")
                    {
                        ctcp.SendLog("423 ForumID not found\r\n");
                        return true;
                    }
                    string prefix = newsgroup.Split(new char[] { '.' })[0];
                    ForumsServiceReference.IForumsService prov = Constants.GetProviderByBrand(prefix);
                    if (prov == null)
                    {
                        ctcp.SendLog("501 DESIGN ERROR: GetProviderByBrand() failed.\r\n");
                        return true;
                    }
                    Guid _gid = new Guid(_id);
                    ForumsServiceReference.BriefMessage bm = null;
                    // The not-found code depends on how the article was asked for: 423 for a
                    // number, 430 for a message id.
                    int nErr = 423;
                    if (msgid != string.Empty)
                    {
                        nErr = 430;
                        Guid _msg = new Guid(msgid);
                        bm = prov.GetMessage(_gid, _msg);
                    }
                    else
                    {
                        // get one by id
                        var msgs = prov.GetForumMessagesBriefForNNTP(_gid, nIdStart, nIdStart, true);
                        // The last argument of the range call is true here, where XOVER, XHDR and
                        // HEAD pass false; a TotalRecords of 0 leaves bm null and yields the
                        // not-found reply.
                        if (msgs.TotalRecords > 0)
                        {
                            List<ForumsServiceReference.BriefMessage> l1 = new List<ForumsServiceReference.BriefMessage>(msgs.Results);
                            bm = l1[0];
                        }
                    }
                    if (bm == null)
                    {
                        ctcp.SendLog("{0} article number or message-id not found\r\n",nErr);
                        return true;
                    }
                    // The message and its id are kept on the session, as in onHEAD, for
                    // PostArticle's reply lookup.
                    string strMessageID = MailServerAPI.MakeMessageID(newsgroup, bm.Id, Constants.MessageIdDomain);

                    ctcp.LastBriefMessage = bm;
                    ctcp.LastMessageId = strMessageID;
                    string strParentId = "";
                    string strIdentity = "";
                    string strReplyid = "";
                    string strLines = "";
                    if (ctcp.userOptions.EnableReplyID)
                    {
                        strReplyid = ctcp.userOptions.LoginID;
                        if (ctcp.userOptions.AlternateReplyID != "")
                        {
                            strReplyid = ctcp.userOptions.AlternateReplyID;
                        }
                    }
                    if (bm.ParentId != null)
                    {
                        strParentId = MailServerAPI.MakeMessageID(newsgroup, bm.ParentId, Constants.MessageIdDomain);
                        if (strParentId != "")
                        {
                            if (ctcp.userOptions.EnableReplyPrefix)
                            {
                                if (bm.Subject.Trim().ToLower().StartsWith("re: ") == false)
                                {
                                    bm.Subject = "Re: " + bm.Subject;
                                }
                            }

                        }
                    }
                    strIdentity = string.Format("{0}:{1}", newsgroup, bm.NntpMessageIndex);

                    // Built the same way as in onHEAD; the empty result leaves out the X-ForumInfo
                    // header.
                    string strAttributes = "";
                    if (bm.IsAbusive)
                    {
                        strAttributes += " Abusive;";
                    }
                    if (bm.IsAnswer)
                    {
                        strAttributes += " Answer;";
                    }
                    if (bm.IsProposedAnswer)
                    {
                        strAttributes += " ProposedAnswer;";
                    }
                    if (bm.CreatedBy.IsMsft)
                    {
                        strAttributes += " MSFT;";
                    }
                    if (bm.CreatedBy.IsMvp)
                    {
                        strAttributes += " MVP;";
                    }
                    if (bm.CreatedBy.Stars > 0)
                    {
                        strAttributes += string.Format(" Stars={0};", bm.CreatedBy.Stars);
                    }
                    if (bm.TotalReplies > 0)
                    {
                        strAttributes += string.Format(" Replies={0};", bm.TotalReplies);
                    }
                    if (bm.CreatedBy.PostsCount > 0)
                    {
                        strAttributes += string.Format(" Post={0};", bm.CreatedBy.PostsCount);
                    }
                    strAttributes = strAttributes.Trim();

                    if (bm.Body != null)
                    {
                        strLines = string.Format("{0}", bm.Body.Split(new string[] { "\r\n" }, StringSplitOptions.None).Length);
                    }

                    string strFrom = FromToRFC(bm, ctcp.userOptions.EnableUserStatus, ctcp.userOptions.RFCFromTemplate);



                    // show the header.
                    string strHeader = "";
                    strHeader += "Newsgroups: " + newsgroup + "\r\n";
                    strHeader += "From: " + strFrom + "\r\n";
                    strHeader += "Date: " + bm.CreatedOn.ToString("ddd, d MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + "\r\n";
                    strHeader += "Subject: " + bm.Subject + "\r\n";
                    strHeader += "Message-ID: " + strMessageID + "\r\n";
                    if (strReplyid != "")
                    {
                        strHeader += "Reply-id: " + strReplyid + "\r\n";

                    }
                    if (strParentId != "")
                    {
                        strHeader += "References: " + strParentId + "\r\n";
                    }
                    strHeader += "XRef: " + strIdentity + "\r\n";
                    strHeader += "Path: " + Constants.MessageIdDomain + "\r\n";
                    strHeader += "Content-Type: text/html; charset=\"UTF-8\";  format=flowed\r\n";
                    strHeader += "Content-Transfer-Encoding: 8bit\r\n";
                    if (strLines != "")
                    {
                        strHeader += "Lines: " + strLines + "\r\n";
                    }
                    strHeader += "X-Mailer: " + Form1.PRODUCT_TITLE_LONG + "\r\n";
                    if (strAttributes != "")
                    {
                        strHeader += "X-ForumInfo: " + strAttributes + "\r\n";
                    }
                    strHeader += "X-Content-Type: " + bm.ContentType + "\r\n";
                    // 220 gives the article number and message id; header, blank line, body and
                    // terminator follow together in the final SendLog.
                    ctcp.SendLog("220 {0} {1}\r\n", bm.NntpMessageIndex, strMessageID);
                    String strBody = bm.Body;
                    // prepend forumInfo text
                    if (ctcp.userOptions.EnableForumInfo)
                    {

                        // The in-body summary uses "Stars: 3" style instead of the header's
                        // "Stars=3" and is put in front of the body only when ForumInfoTemplate is
                        // not empty, with {info} replaced by the summary.
                        string strAttributesPlain = "";
                        if (bm.IsAbusive)
                        {
                            strAttributesPlain += " Abusive;";
                        }
                        if (bm.IsAnswer)
                        {
                            strAttributesPlain += " Answer;";
                        }
                        if (bm.IsProposedAnswer)
                        {
                            strAttributesPlain += " ProposedAnswer;";
                        }
                        if (bm.CreatedBy.IsMsft)
                        {
                            strAttributesPlain += " MSFT;";
                        }
                        if (bm.CreatedBy.IsMvp)
                        {
                            strAttributesPlain += " MVP;";
                        }
                        if (bm.CreatedBy.Stars > 0)
                        {
                            strAttributesPlain += string.Format(" Stars: {0};", bm.CreatedBy.Stars);
                        }
                        if (bm.TotalReplies > 0)
                        {
                            strAttributesPlain += string.Format(" Replies: {0};", bm.TotalReplies);
                        }
                        if (bm.CreatedBy.PostsCount > 0)
                        {
                            strAttributesPlain += string.Format(" Post: {0};", bm.CreatedBy.PostsCount);
                        }
                        strAttributesPlain = strAttributesPlain.Trim();
                        if ((strAttributesPlain.Length > 0)&& (ctcp.userOptions.ForumInfoTemplate != ""))
                        {
                            strBody = ctcp.userOptions.ForumInfoTemplate.Replace("{info}", strAttributesPlain) + strBody;
                        }
                    }


                    // Source-fragment CSS applies only when ContentType is text/sourcefragment. A
                    // setting that starts with "<style>" is inserted as it is; otherwise it is a
                    // file name resolved by Constants.ResolveUserFile and wrapped in style tags,
                    // and a missing file adds nothing.
                    if ((ctcp.userOptions.CSSSourceFragment != "") && (bm.ContentType.ToLower() == "text/sourcefragment"))
                    {
                        if (ctcp.userOptions.CSSSourceFragment.ToLower().StartsWith("<style>"))
                        {
                            strBody = ctcp.userOptions.CSSSourceFragment + "\r\n" + strBody;
                        }
                        else
                        {
                            if (File.Exists(Constants.ResolveUserFile(ctcp.userOptions.CSSSourceFragment)))
                            {
                                string tmp = File.ReadAllText(Constants.ResolveUserFile(ctcp.userOptions.CSSSourceFragment));
                                strBody = "<style>"+tmp + "</style>\r\n" + strBody;
                            }
                        }
                    }
                    // Mail-view CSS follows the same rules for every message. Each block goes in
                    // front of the body, so the final order is mail-view CSS, source-fragment CSS,
                    // forum info, message body.
                    if (ctcp.userOptions.CSSMailView != "")
                    {
                        if (ctcp.userOptions.CSSMailView.ToLower().StartsWith("<style>"))
                        {
                            strBody = ctcp.userOptions.CSSMailView + "\r\n" + strBody;
                        }
                        else
                        {
                            if (File.Exists(Constants.ResolveUserFile(ctcp.userOptions.CSSMailView)))
                            {
                                string tmp = File.ReadAllText(Constants.ResolveUserFile(ctcp.userOptions.CSSMailView));
                                strBody = "<style>" + tmp + "</style>\r\n" + strBody;
                            }
                        }
                    }

                    // The header block already ends with CRLF, so the CRLF after it leaves the
                    // blank line between header and body; the lone dot ends the 220 reply.
                    ctcp.SendLog("{0}\r\n{1}\r\n.\r\n", strHeader, strBody);


                    return true;
                }
                catch (Exception exc)
                {
                    // Unexpected exceptions, including failures from GetMessage, are answered with
                    // 403 and the session continues.
                    ctcp.SendLog("403 Critical Exception with ARTICLE {0}\r\n", exc.Message);
                }
                return true;
            }

            public Boolean onLIST(ClientData ctcp, string[] argv)
            {

                // An unauthenticated session receives only what CheckLogin sent.
                if (!ctcp.CheckLogin(480))
                {
                    return true;
                }

                // LIST with no keyword means LIST ACTIVE; the keyword is compared
                // case-insensitively.
                string what = "ACTIVE";

                if (argv.Length > 1)
                {
                    what = argv[1];
                }

                if (IsEqual(what, "EXTENSIONS"))
                {
                    string data = "";
                    data += "202 Extensions supported:\r\n";
                    data += " AUTHINFO [USER|PASS] data\r\n";
                    data += " DATE\r\n";
                    data += " MODE READER\r\n";
                    data += " XHDR\r\n";
                    data += " XOVER\r\n";
                    data += " HDR\r\n";
                    data += " OVER\r\n";
                    data += " SHOW [option]\r\n";
                    data += ".\r\n";
                    ctcp.SendLog(data);
                    return true;

                }

                if (IsEqual(what, "OVERVIEW.FMT"))
                {
                    string data = "";
                    // The field order here must match the tab-separated fields written by onXOVER.
                    data += "215 Order of fields in overview database:\r\n";
                    data += "Subject:\r\n";
                    data += "From:\r\n";
                    data += "Date:\r\n";
                    data += "Message-ID:\r\n";
                    data += "References:\r\n";
                    data += "Bytes:\r\n";
                    data += "Lines:\r\n";
                    data += "Xref:full\r\n";
                    data += ".\r\n";
                    ctcp.SendLog(data);
                    return true;
                }

                // ListNewsGroups writes the reply itself, and its result goes back to run, so
                // false from it ends the session. The optional third word is passed on as the
                // pattern, or the empty string when it is absent.
                if (IsEqual(what, "ACTIVE"))
                {
                    string pattern = "";
                    if (argv.Length > 2)
                    {
                        pattern = argv[2];
                    }
                    return ctcp.ListNewsGroups(pattern);
                }
                if (IsEqual(what, "NEWSGROUPS"))
                {
                    string pattern = "";
                    if (argv.Length > 2)
                    {
                        pattern = argv[2];
                    }
                    // Same as ACTIVE except that ListNewsGroups receives true as its second
                    // argument.
                    return ctcp.ListNewsGroups(pattern, true);
                }
                // Unknown keywords get an empty 215 list instead of an error code.
                ctcp.SendLog("215 not implemented yet\r\n");
                ctcp.SendLog(".\r\n");
                return true;
            }

            public Boolean onMODE(ClientData ctcp, string[] argv)
            {
                try
                {
                    // "MODE" with no word gets 502.
                    if (argv.Length < 2)
                    {
                        ctcp.SendLog("502 Incorrect Syntax\r\n");
                        return true;
                    }
                    // ToUpper followed by CompareTo equal to 0 matches READER in any letter case;
                    // this sets ReaderMode and replies 200.
                    if (argv[1].ToUpper().CompareTo("READER") == 0)
                    {
                        ctcp.ReaderMode = true;
                        ctcp.SendLog("200 Hello, you can post\r\n");
                        return true;
                    }
                    if (argv[1].ToUpper().CompareTo("SLAVE") == 0)
                    {
                        ctcp.SendLog("502 Service unavailable\r\n");
                        return true;
                    }
                    // Any other mode word gets no reply at all, and the session continues.
                    return true;
                }
                catch (Exception)
                {
                }
                return true;
            }

            public Boolean onIHAVE(ClientData ctcp, string[] argv)
            {
                if (!ctcp.CheckLogin(480))
                {
                    return true;
                }
                ctcp.SendLog("435 not implemented\r\n");
                return true;
            }


            public Boolean onNEWGROUPS(ClientData ctcp, string[] argv)
            {
                if (!ctcp.CheckLogin(480))
                {
                    return true;
                }
                // With EnableNewGroups off, the reply is an empty list; it uses 211, where the
                // enabled path below uses 231.
                if (ctcp.userOptions.EnableNewGroups == false)
                {
                    ctcp.SendLog("211 new newgroups follows - DISABLED\r\n");
                    ctcp.SendLog(".\r\n");
                    return true;
                }
                DateTime ts;
                try
                {
                    // The words after NEWGROUPS are joined with single spaces and parsed as UTC by
                    // NewsGroupLib.GetNewGroupsDate; the exception message of a failed parse
                    // becomes the 501 text. With no arguments the empty string is parsed.
                    string info = String.Join(" ", argv, 1, argv.Length - 1);
                    ts = NewsGroupLib.GetNewGroupsDate(info,DateTimeKind.Utc);
                }
                catch (Exception exc)
                {
                    ctcp.SendLog("501 {0}\r\n", exc.Message);
                    return true;
                }
                // gmt/utc
                try
                {
                    // The time is echoed as yyyyMMdd HH:mm:ss followed by the upper-cased
                    // DateTimeKind, for example UTC.
                    ctcp.SendLog("231 new newgroups since {0} {1}\r\n", ts.ToString("yyyyMMdd HH:mm:ss"),ts.Kind.ToString().ToUpper());
                    // EnableSmartNewGroups keeps a shared counter on Constants.msForums under a
                    // lock: the first caller records its time in dtActiveNewGroups and runs the
                    // query, while any NEWGROUPS arriving before it finishes returns with only the
                    // 231 line and an empty list.
                    if (ctcp.userOptions.EnableSmartNewGroups)
                    {
                        lock (Constants.msForums)
                        {
                            Constants.msForums.ActiveNewGroups += 1;
                            if (Constants.msForums.ActiveNewGroups > 1)
                            {
                                // This return still runs the finally block, so the dot is sent and
                                // the counter decremented.
                                return true;
                            }
                            Constants.msForums.dtActiveNewGroups = ts;
                        }
                    }
                    // returns empty string if no group updates.
                    string strRet = MailServerAPI.GetNNTPNewGroups(ts);
                    // The query result is sent as it is; an empty string means no new groups, and
                    // nothing appears between the 231 line and the dot.
                    if (strRet.Length > 0)
                    {
                        ctcp.SendLog("{0}", strRet);
                    }
                }
                catch (Exception)
                {
                }
                finally
                {
                    // The terminator is sent on every path after the 231 line, including swallowed
                    // exceptions and the early return above.
                    ctcp.SendLog(".\r\n");
                    if (ctcp.userOptions.EnableSmartNewGroups)
                    {
                        lock (Constants.msForums)
                        {
                            // Every call that leaves this block decrements the counter and resets
                            // dtActiveNewGroups to MinValue, including calls that returned early.
                            Constants.msForums.ActiveNewGroups -= 1;
                            Constants.msForums.dtActiveNewGroups = DateTime.MinValue;
                        }
                    }
                }
                return true;
            }

            public Boolean onSHOW(ClientData ctcp, string[] argv)
            {
                // Each option's position in this array is its case number in the switch below: 0
                // brands, 1 locales, 2 cache, 3 newgroups.
                string[] commands = {  "brands", "locales", "cache", "newgroups" };
                if (argv.Length < 2)
                {
                    // SHOW with no option lists the option names as a 250 multi-line reply.
                    ctcp.SendLog("250 Available SHOW options\r\n");
                    foreach (string sCmd in commands)
                    {
                        ctcp.SendLog("{0}\r\n", sCmd);
                    }
                    ctcp.SendLog(".\r\n");
                    return true;
                }
                int i = wcHelperLib.indexOf(argv[1], commands);
                // A result of -1 means the word is not an option; the reply is 400 and no list
                // follows.
                if (i == -1)
                {
                    ctcp.SendLog("400 Invalid option\r\n");
                    return true;
                }

                ctcp.SendLog("250 Showing {0}\r\n", argv[1]);
                try
                {
                    switch (i)
                    {
                        case 0:
                            // The loop counts Constants.ServiceList but reads
                            // Constants.msForums.Providers[j], so Providers needs at least as many
                            // entries; each provider's brands follow a separator line holding its
                            // ServiceName.
                            for (int j = 0; j < Constants.ServiceList.Length; j++)
                            {
                                ForumsServiceReference.IForumsService fsr = Constants.msForums.Providers[j].Service;
                                string[] data = fsr.GetActiveBrands();
                                ctcp.SendLog("------- Service: {0}\r\n", Constants.msForums.Providers[j].ServiceName);
                                foreach (string d in data)
                                {
                                    ctcp.SendLog("{0}\r\n", d);
                                }
                            }
                            break;
                       case 1:
                            // Same walk as for brands, listing each provider's active locales.
                            for (int j = 0; j < Constants.ServiceList.Length; j++)
                            {
                                ForumsServiceReference.IForumsService fsr = Constants.msForums.Providers[j].Service;
                                string[] data = fsr.GetActiveLocales();
                                ctcp.SendLog("------- Service: {0}\r\n", Constants.msForums.Providers[j].ServiceName);
                                foreach (string d in data)
                                {
                                    ctcp.SendLog("{0}\r\n", d);
                                }

                            }
                            break;
                       case 2:
                           // "SHOW cache new" passes true to DumpCache; any other third word, or
                           // none, passes false.
                           bool fNew = false;
                           if (argv.Length > 2)
                           {
                               fNew = IsEqual(argv[2], "new");
                           }
                           string strCache = MailServerAPI.DumpCache(fNew);
                           ctcp.SendLog("{0}", strCache);
                            break;
                        case 3:
                            // "SHOW newgroups" takes an optional time from the words after the
                            // option, parsed like NEWGROUPS; without one, DateTime.MinValue is
                            // used.
                            DateTime ts = DateTime.MinValue;
                            if (argv.Length > 2)
                            {
                                try
                                {
                                    string info = String.Join(" ", argv, 2, argv.Length - 2);
                                    ts = NewsGroupLib.GetNewGroupsDate(info, DateTimeKind.Utc);
                                }
                                catch (Exception exc)
                                {
                                    ctcp.SendLog("501 {0}\r\n", exc.Message);
                                    return true;
                                }
  
                            }
                            // This overload of DumpCache also receives the main window's status
                            // list and log delegate.
                            string strNews = MailServerAPI.DumpCache(ts, ctcp.MainWindow.lbStatus, ctcp.MainWindow.doLog);
                            ctcp.SendLog("{0}", strNews);
                            break;
                    }

 
                }
                catch (Exception)
                {
                }
                // The terminator follows both the normal path and any exception swallowed above.
                ctcp.SendLog(".\r\n");


                return true;
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Standard component disposal: components is disposed only when called with disposing
            // true; the worker and the listener are not touched here.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.backgroundWorkerServer = new System.ComponentModel.BackgroundWorker();
            // 
            // backgroundWorkerServer
            // 
            this.backgroundWorkerServer.WorkerReportsProgress = true;
            this.backgroundWorkerServer.WorkerSupportsCancellation = true;
            this.backgroundWorkerServer.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorkerServer_DoWork);
            this.backgroundWorkerServer.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundWorkerServer_ProgressChanged);
            this.backgroundWorkerServer.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorkerServer_RunWorkerCompleted);

        }
        #endregion
    }
}
