// Stand-in for the Windows Live ID client SDK, a sign-in service that can't be had here.
// It holds only the types and members that zalnoRa.msforums.MicrosoftLiveId calls. Signing in
// always succeeds for the user name given, or for the machine's user when none is given; the
// ticket it hands out names that user, and closing the identity handle signs out.
using System;

namespace Microsoft.WindowsLive.Id.Client
{
    public enum AuthenticationType { Silent }

    public enum CredentialType { None, PasswordOptional }

    public class WLLogOnException : Exception
    {
        public string ErrorString;
        public Uri FlowUrl;

        public WLLogOnException(string error) : base(error)
        {
            ErrorString = error;
        }
    }

    public class IdentityManager
    {
        public string AppId;
        public string AppName;

        public static IdentityManager CreateInstance(string appId, string appName)
        {
            IdentityManager mgr = new IdentityManager();
            mgr.AppId = appId;
            mgr.AppName = appName;
            return mgr;
        }

        public Identity CreateIdentity()
        {
            return new Identity("");
        }

        public Identity CreateIdentity(string userName)
        {
            return new Identity(userName);
        }
    }

    public class Identity
    {
        public string UserName;
        public bool IsAuthenticated;
        public CredentialType SavedCredentials = CredentialType.None;

        public Identity(string userName)
        {
            UserName = userName ?? "";
        }

        public bool Authenticate()
        {
            if (UserName == "")
                UserName = Environment.UserName;
            IsAuthenticated = true;
            return true;
        }

        public bool Authenticate(AuthenticationType how)
        {
            return Authenticate();
        }

        /// <summary>
        /// The ticket reads "service=NAME;user=NAME"; signed out there is none, and it is empty.
        /// </summary>
        public string GetTicket(string service, bool force)
        {
            if (!IsAuthenticated)
                return "";
            return "service=" + service + ";user=" + UserName;
        }

        public void CloseIdentityHandle()
        {
            IsAuthenticated = false;
        }
    }
}
