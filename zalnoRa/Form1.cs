/*
 * Builds the main window, loads the settings, and registers two forum web services with a sign-in
 * object held in a static field. It then shows the form and starts the NNTP server with this form
 * passed to it. Status text reaches the list box through AddListItemMethod, either directly or
 * through log. Closing the form stops the server before the thread exits.
 */
using System;
using System.Windows.Forms;
using zalnoRa.msforums;

namespace zalnoRa
{
    /// <summary>
    /// The main window: loads the settings, joins the sign-in, the forum services and the NNTP
    /// server, and shows their status lines and connection counts.
    /// </summary>
    public partial class Form1 : Form
    {
        public const string COPYRIGHT_ZALNORA = "Copyright (c) zalnoRa";
        public const string PRODUCT_VERSION = "7.0.453.4";
        public const string PRODUCT_TITLE_LONG = "zalnoRa NNTP Server " + PRODUCT_VERSION;
        public const string SESSION_LOG_FILE = "zalnoRa.session.log";

        public static MicrosoftLiveId LiveId;

        public delegate void AddListItem(string s);
        public AddListItem myDelegate;
        public AddListItem proc;
        public AddListItem myDoWriteTotal;
        public AddListItem myDoWriteConnectsCurrent;
        public MailServerAPI.logDelegate doLog;

        public int nTotalConnections = 0;
        public int nCurrentConnections = 0;

        public MySettings mySettings;
        private nttpServerComponent nntpServer;

        public Form1()
        {
            InitializeComponent();
            proc = new AddListItem(AddListItemMethod);
            // This delegate adds straight to the list box without marshalling, so it has to run on
            // the UI thread or be passed to Invoke.
            doLog = new MailServerAPI.logDelegate(AddListItemMethod);
            myDoWriteTotal = delegate(string s) { txtConnectsTotal.Text = s; };
            myDoWriteConnectsCurrent = delegate(string s) { txtConnectsCurrent.Text = s; };

            mySettings = MySettings.Load();
            // The list is kept in Constants so that btnLogin_Click can pass the same services
            // again after each sign-in change.
            Constants.ServiceList = new string[] { Constants.FORUMSERVICE_WSHTTP, Constants.FORUMSERVICE_WSHTTP_ANSWSER };
            LiveId = new MicrosoftLiveId();
            Constants.msForums = new MicrosoftForums(LiveId);
            Constants.msForums.SetWebServices(Constants.ServiceList);

            // Show creates the window handle before the server starts, which Control.Invoke in log
            // needs.
            Show();
            nntpServer = new nttpServerComponent(mySettings, mySettings.IPAddress, mySettings.PortNumber);
            nntpServer.Start(this);
        }

        public void AddListItemMethod(string s)
        {
            lbStatus.Items.Add(s);
        }

        public void log(string s)
        {
            // Invoke runs proc on the UI thread and blocks until the item is added, so worker
            // threads can call log.
            lbStatus.Invoke(proc, new object[] { s });
        }

        /// <summary>
        /// Signs in or out, then rebuilds the providers so that they send the new ticket.
        /// </summary>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            LiveId.LoginLogout();
            Constants.msForums.SetWebServices(Constants.ServiceList);
            btnLogin.Text = LiveId.LoginReady() ? "Logout" : "Login";
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // The server is stopped first, and then the UI thread's message loop ends.
            nntpServer.Stop();
            Application.ExitThread();
        }
    }
}
