using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using zalnoRa.msforums.ForumsServiceReference;

namespace zalnoRa.msforums
{
    /// <summary>
    /// Holds the sign-in and one service client per configured endpoint name.
    /// </summary>
    public class MicrosoftForums
    {
        /// <summary>
        /// ActiveNewGroups is retrived from the first WebService call 
        /// msForums.Providers[0].Service.Provider.GetActiveNewsgroupCount();
        /// It is cached here to minimize calls to this function since it will probably never change.
        /// This object is useed as a wrapper container for WebService objects.
        /// </summary>
        public MicrosoftLiveId LiveId;
        public MicrosoftForumsService[] Providers;

        public int ActiveNewGroups = 0;
        public DateTime dtActiveNewGroups = DateTime.MinValue;

        public string[] WebServices = new string[0];

        /// <summary>
        /// Providers is always null inside a constructor, so this block never runs; SetWebServices
        /// must be called before use.
        /// </summary>
        public MicrosoftForums(MicrosoftLiveId _liveId)
        {
            LiveId = _liveId;
            if (Providers != null)
            {
                Providers = null;
            }
        }
        /// <summary>
        /// Builds one client per endpoint name with the current ticket; a null or empty list keeps
        /// the old providers and returns false.
        /// </summary>
        public bool SetWebServices(string[] wsl)
        {
            if (wsl != null && wsl.Length > 0)
            {
                WebServices = wsl;
                Providers = new MicrosoftForumsService[wsl.Length];
                for (int i = 0; i < wsl.Length; i++)
                {
                    // Reads a ticket per provider, so each may get a fresh one, and an empty
                    // ticket if not signed in.
                    Providers[i] = new MicrosoftForumsService(wsl[i], LiveId.Ticket);
                }
                return true;
            }
            return false;
        }
    }
}
