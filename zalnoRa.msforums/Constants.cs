using System;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

using zalnoRa.msforums.ForumsServiceReference;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace zalnoRa.msforums
{
    /// <summary>
    /// Shared settings and file names; file names are relative until passed through
    /// ResolveUserFile.
    /// </summary>
    public static class Constants
    {
        public static bool EnableSaveNewsgroupNames = false;
        public static bool EnableLanguageFiles = true;
        public static bool EnableBrandFiles = true;
        public static string AllNewsgroupsFile = "all.newsgroups";
        public static string LastAllNewsgroupsFile = "all.newsgroups.last";

        public static string NewsgroupsNameFile = "all.newsgroups.names";

        public static string NewNewsgroupsFile = "all.newsgroups.new";

        public static string MessageIdDomain = "social.msdn.microsoft.com";

        public static string[] ServiceList = null;
        public static string FORUMSERVICE_WSHTTP = "wshttp";
        public static string FORUMSERVICE_WSHTTP_ANSWSER = "wshttp_answers";
        public static string UserFolder = "";

        // Typically msForums is used web service helper
        // It depends on MicrosoftForumsService : MicrosoftLiveId
        public static MicrosoftForums msForums = null;

        /// <summary>
        /// Resolve the filename to its full path based on UserFolder setting
        /// This allows the forum data to be stored in user's profile on the users local machine or under server/application control
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string ResolveUserFile(string filename)
        {
            // An empty UserFolder leaves the name unchanged, so it resolves against the current
            // directory.
            return System.IO.Path.Combine(UserFolder,filename);
        }

        /// <summary>
        /// Get the provider mapped to this brand
        /// If more than one provider had this brand, then the first one is selected
        /// The webService needs to be configured for most items to be mapped to a single web service using
        /// the brands property.
        /// The default, missing brands can be mapped to a wildcard brand.
        /// </summary>
        /// <param name="brand"></param>
        /// <returns></returns>
        public static IForumsService GetProviderByBrand(string brand)
        {
            if (msForums != null)
            {
                // Brand matching ignores case; the first provider listing the brand wins.
                brand = brand.ToLower();
                // Reading Brands may call the web service once per provider on first use; this
                // throws if Providers has not been set.
                for (int i = 0; i < msForums.Providers.Length; i++)
                    foreach (string b in msForums.Providers[i].Brands)
                        if (brand == b.ToLower())
                            return msForums.Providers[i].Service;
            }
            return null;
        }        
    }
}
