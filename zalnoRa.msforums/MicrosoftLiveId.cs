/*
 * Signs a user in and out through the identity client library's manager and identity objects, and
 * hands out a service ticket for ServiceName. The identity manager is created lazily on first
 * need. Each Login makes a fresh identity, closing any earlier handle, then authenticates it.
 * LoginLogout switches between the two states. Errors appear in message boxes through the virtual
 * ShowError overloads. Together with SaveUserName and log, these are the hooks a subclass can
 * override.
 */
using System;
using Microsoft.WindowsLive.Id.Client;
using System.Windows;
using System.Windows.Forms;
using Microsoft.WindowsLive.Id;

namespace zalnoRa.msforums
{
    public class MicrosoftLiveId 
    {
        public IdentityManager oIDMgr;
        public Identity oID;

        // UI Option -- Silent Login (uses previous user's credentials when logging in)
        public bool SilentLogin = false;
        /// <summary>
        /// Set only by the WLLogOnException overload of ShowError; a plain Exception leaves it as
        /// it was.
        /// </summary>
        public WLLogOnException LastException = null;

        public MicrosoftLiveId(string _appId, string _appName)
        {
            AppId = _appId;
            AppName = _appName;
        }
        public MicrosoftLiveId()
        {
        }
        public string ServiceName = "msdn.microsoft.com";
        /// <summary>
        /// Fetched anew on every read, not cached. Having no identity and a failed call both yield
        /// an empty string, so callers cannot tell these cases apart.
        /// </summary>
        public string Ticket
        {
            get
            {
                if (oID == null)
                    return "";
                try
                {
                    return oID.GetTicket(ServiceName, true);
                }
                catch (Exception ex)
                {
                    ShowError(ex);
                }
                return "";
            }
        }
        public string AppId = "Wildcat! Live;app@mail.example;Wildcat! Live Application";
        public string AppName = "Wildcat! SytaBex";
        public string UserName = String.Empty;
        /// <summary>
        /// A WLLogOnException goes to ShowError, which also records LastException. Any other
        /// exception only shows its message in a box.
        /// </summary>
        private bool InitializeWindowsLive()
        {
            // Initialize the WL API
            try
            {
                oIDMgr = IdentityManager.CreateInstance(AppId, AppName);
                return oIDMgr != null;
            }
            catch (WLLogOnException ex)
            {
                ShowError(ex);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("-- ZalnoRa.MsForums --\n"+ex.Message);
            }
            return false;
        }
        public bool LoginReady()
        {
            if (oID == null)
                return false;
            return oID.IsAuthenticated;
        }

        /// <summary>
        /// When no identity exists, the one created here only lets IsAuthenticated be tested. Login
        /// then creates and authenticates another, closing this one.
        /// </summary>
        public bool LoginLogout()
        {
            if (oID == null)
            {
                if (!CreateLoginIdentity())
                    return false;
            }

            if (!oID.IsAuthenticated) 
            {
                return Login();
            }
            return Logout();
            
        }
        /// <summary>
        /// Creates the identity manager on first use, then a new identity on every call, closing
        /// the handle of any earlier one.
        /// </summary>
        private bool CreateLoginIdentity()
        {
            try
            {
                if (oIDMgr == null)
                    if (!InitializeWindowsLive())
                        return false;
                if (oID != null)
                    oID.CloseIdentityHandle();
                if (!String.IsNullOrEmpty(UserName))
                    oID = oIDMgr.CreateIdentity(UserName);
                else
                    oID = oIDMgr.CreateIdentity();
                return true;
            }
            catch (WLLogOnException ex)
            {
                ShowError(ex);
            }
            return false;
        }

        public bool Login()
        {
            if (!CreateLoginIdentity())
                return false;
            
            try
            {
                System.Windows.Forms.Application.DoEvents();
                
                bool AuthSuccessful = false;
                // The silent mode is used only when SilentLogin is set and the identity reports a
                // non-empty user name; otherwise the default Authenticate overload runs.
                if (SilentLogin && oID.UserName!="") 
                {            
                    AuthSuccessful = oID.Authenticate(AuthenticationType.Silent);
                }
                else
                {
                    AuthSuccessful = oID.Authenticate();
                }

                // The user name is kept only if both the return value and IsAuthenticated agree.
                // It is then passed to CreateIdentity on the next login.
                if (AuthSuccessful && oID.IsAuthenticated)
                {
                    UserName = oID.UserName;
                    // The name goes to SaveUserName only for silent logins whose saved credentials
                    // need no password.
                    if (SilentLogin && oID.UserName != "" && oID.SavedCredentials == CredentialType.PasswordOptional)
                        SaveUserName(oID.UserName);
                    return true;
                }
            }
            catch (WLLogOnException ex)
            {
                ShowError(ex);
            }
            return false;
        }

        public bool Logout()
        {
            try
            {
                // Throws NullReferenceException if called before any identity was created. The
                // closed identity is dropped, so that no later call closes it again.
                oID.CloseIdentityHandle();
                oID = null;
                return true;
            }
            catch (WLLogOnException ex)
            {
                ShowError(ex);
            }
            return false;
        }

        public virtual void ShowError(WLLogOnException wlex)
        {
            LastException = wlex;
            string errMessage = wlex.ErrorString;
            if (wlex.FlowUrl != null)
            {
                errMessage = wlex.ErrorString + "Please go to "
                + wlex.FlowUrl.AbsoluteUri + "to correct the condition that caused the error";
            }
            System.Windows.Forms.MessageBox.Show(errMessage);
        }

        public virtual void ShowError(Exception ex)
        {
            string errMessage = ex.Message;
            System.Windows.Forms.MessageBox.Show(errMessage);
        }
        /// <summary>
        /// Hook for subclasses to persist the user name; this base version stores nothing and
        /// returns false.
        /// </summary>
        public virtual bool SaveUserName(string uname)
        {
            return false;
        }

        /// <summary>
        /// Empty logging hook for subclasses; nothing in this class calls it.
        /// </summary>
        public virtual void log(string fmt, params object[] v)
        {
        }


    }
}
