using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using Cymeren;

namespace zalnoRa.msforums
{
    /// <summary>
    /// Static catalog of forums keyed by full newsgroup name, loaded from and saved to the cache
    /// file.
    /// </summary>
    public class MailServerAPI : IEnumerator,IEnumerable
    {
        // Cache of all Forums read from all.newsgroups
    internal static string CacheFileName = Constants.AllNewsgroupsFile;
    /// <summary>
    /// Shared by every caller; the dictionary has no locking, so loads and edits must stay on one
    /// thread.
    /// </summary>
    internal static Dictionary<string, TConfDesc> ForumCache = new Dictionary<string, TConfDesc>();
    // Temp cache used during ReloadForum
    internal static Dictionary<string, TConfDesc> DupeCache  = new Dictionary<string, TConfDesc>();

    /// <summary>
    /// This is the main object to support "forum" catalog.
    /// </summary>
    /// <returns></returns>
    public static Dictionary<string, TConfDesc> Forums { get { return ForumCache; } }

    /// <summary>
    /// Description of forum/newsgroup configuration
    /// </summary>
    public class TConfDesc
    {
        public string Name = "";
        public string Description = "";
        public string ForumID = "";
        public string Brand = "";
        public string Language = "";
        public string UniqueName = "";     // Short name
        public UInt32 Number = 0;
        public UInt32 LowNumber = 0;
        public UInt32 HighNumber = 0;
        public bool IsNew = false;

        /// <summary>
        /// CreateTime is the date time the forum was first added to the catalog.
        /// NOTE NOTE NOTE CreateTime is serialized as binary in to the ForumCache/Newsgroup files
        ///  -- This should be UTC time
        /// </summary>
        public DateTime CreateTime = DateTime.MinValue;
        /// <summary>
        /// UpdateTime is the date time the forum was found on a request (update) from the catalog.
        /// It should always be greater or equal to CreateTime
        /// NOTE NOTE NOTE UpdateTime is NOT serialized as binary in to the ForumCache/Newsgroup files to save disk space
        ///  -- Updated on Cache load/refresh to represent time (UTC time) Forum data was retreived from the cache file
        /// </summary>
        public DateTime UpdateTime = DateTime.MinValue;

        // Constructor
        public TConfDesc() {
            CreateTime = DateTime.UtcNow;
        }
    };

    #region IEnumerator interface

    /// <summary>
    /// The walk through the cache that MoveNext started; Reset starts it again.
    /// </summary>
    private IEnumerator walk = null;
    public object Current {
        get{
            return walk.Current;
        }
    }

    public bool MoveNext(){
        if (walk == null)
            walk = ForumCache.GetEnumerator();
        return walk.MoveNext();
    }
    public void Reset(){ walk = null; }
    public IEnumerator GetEnumerator(){
        return ForumCache.GetEnumerator();
    }
    #endregion IEnumerator interface


    public static int TotalCache()
    {
        return ForumCache.Count;
    }

    // Experimental UI Support
    public static TConfDesc CreateConfDesc(int n, string[] parts)
    {
        // Brand.Language.UniqueName
        string[] nameParts = parts[0].Split('.');
        string brand = nameParts[0];
        string lang  = nameParts[1];
        string uniq  = nameParts[2];

        TConfDesc cd = new TConfDesc();
        cd.Name = parts[0];
        // Passing -1 numbers the forum by the current cache size, e.g. 40 cached forums gives
        // Number 40.
        cd.Number = (uint)(n == -1 ? TotalCache() : n);
        cd.Description = parts.Length > 3 ? parts[3] : "";
        cd.ForumID = parts[1];
        cd.Brand = brand;
        cd.Language = lang;
        cd.UniqueName = uniq;
        cd.LowNumber = 1;
        // Fields are name, forum id, high article number, optional description, then optional
        // binary create and update times; a non-numeric third field throws FormatException.
        cd.HighNumber = Convert.ToUInt32(parts[2]);
        if (parts.Length>4)
            cd.CreateTime = parts[4].FromBinaryToDateTime();
        if (parts.Length > 5)
            cd.UpdateTime = parts[5].FromBinaryToDateTime();
        return cd;
    }
    public static TConfDesc CreateConfDesc(string fline)
    {
        char[] seps = new char[] { ',' };
        // Splitting into at most 4 parts keeps commas inside the description, but then parts[4]
        // never exists, so CreateTime stays at now.
        string[] parts = fline.Split(seps, 4);
        return CreateConfDesc(-1,parts);
    }
    public static bool RemoveGroupFromForumCache(string name)
    {
        if (!ForumCache.ContainsKey(name))
            return false;
        return ForumCache.Remove(name);
    }
    /// <summary>
    /// Add a group to ForumCache
    /// </summary>
    /// <param name="cd">TConfDesc Structure</param>
    /// <returns>
    /// TRUE => New Group Add to Cache
    /// FALSE => Already there -- new data used
    /// </returns>
    public static bool AddGroupToForumCache(TConfDesc cd)
    {
        if (ForumCache.ContainsKey(cd.Name))
        {
            cd.Number = ForumCache[cd.Name].Number;
            ForumCache[cd.Name] = cd;
            return false;
        }
        else
        {
            ForumCache[cd.Name] = cd;
            return true;
        }
    }


    /// <summary>
    /// With _clear true the cache is rebuilt from the file; with false the file is merged into the
    /// cache, new entries get IsNew, and the result is saved back.
    /// </summary>
    public static bool LoadCache(bool _clear=true)
    {
        try
        {
            if (_clear)
                ForumCache.Clear();
            LoadResults.Clear();
            // PreTotal is read after the optional clear, so a full reload always reports 0 here.
            LoadResults.PreTotal = ForumCache.Count;
            DupeCache.Clear();

            DateTime reloadTime = DateTime.UtcNow;
            // IsNew is only set when merging into an already populated cache, not on the first
            // load.
            bool isFirstTime = ForumCache.Count==0;  // Only want to set IsNew=true if ForumCache is already loaded and we are adding new forums

            using (StreamReader sr = new StreamReader(CacheFileName, Encoding.UTF8))
            {
                char[] seps = new char[] { ',' };
                String line;
                int n = 0;
                while ((line = sr.ReadLine()) != null)
                {
                    // Numbers count every file line, including skipped short lines, so gaps are
                    // possible.
                    n++; // Count which Forum Number

                    // A plain description from an older record may hold commas: the fields after
                    // it are the numeric times, so everything up to them is joined back into it.
                    string[] parts = line.Split(seps);
                    int nTimes = 0;
                    while (nTimes < 2 && parts.Length - nTimes > 4 && long.TryParse(parts[parts.Length - 1 - nTimes], NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _))
                        nTimes++;
                    if (parts.Length - nTimes > 4)
                        parts = parts.Take(3).Concat(new string[] { string.Join(",", parts, 3, parts.Length - nTimes - 3) })
                                     .Concat(parts.Skip(parts.Length - nTimes)).ToArray();
                    if (parts.Length > 2)
                    {
                        //atomic.home.112, b52424ec-98f5-4510-8494-4a12710f7aad, 112, Atomic

                        TConfDesc cd = CreateConfDesc(n,parts);
                        bool isDupe = false;
                        //
                        // Check for already defined entry
                        if (DupeCache.ContainsKey(cd.Name))
                        {
                            LoadResults.Dupes++;
                            isDupe = true;
                        }
                        else
                        {
                            DupeCache[cd.Name] = cd;
                        }

                        // On merge, an existing entry is overwritten but keeps its CreateTime and
                        // gets the reload time as UpdateTime.
                        if (!_clear)
                        {
                            //
                            // Adding to existing Cache
                            // Do NOT Use ForumCache[key] = value when using foreach (it causes index to be changed) !!
                            if (!ForumCache.ContainsKey(cd.Name))
                            {
                                LoadResults.Added++;
                                if (!isFirstTime)
                                    cd.IsNew = true;
                            }
                            else if (!isDupe)
                            {
                                LoadResults.Updated++;
                                cd.UpdateTime = reloadTime;
                                cd.CreateTime = ForumCache[cd.Name].CreateTime;
                            }
                            else
                            {
                                cd.UpdateTime = reloadTime;
                                cd.CreateTime = ForumCache[cd.Name].CreateTime;
                            }
                        }
                        else
                        {
                            // On a full reload the first occurrence of a name wins and later
                            // duplicates are counted as Skipped.
                            if (ForumCache.ContainsKey(cd.Name)) // Skip duplicates
                            {
                                LoadResults.Skipped++;
                                continue; // Skip dupes during INIT phase only
                            }
                            LoadResults.Added++;
                        }
                        // Does force overwrite
                        ForumCache[cd.Name] = cd;
                    }    
                }
            }
            // Any exception, including a missing file, makes the method return false with the
            // cache partly loaded.
            LoadResults.NewTotal = ForumCache.Count;
            if (!_clear)
                SaveCache("");
            return true;
        }
        catch (Exception)
        {
        }
        return false;
    }

    // Save the current cache with an optional extension
    public static bool SaveCache(string ext = "")
    {
        try
        {
            string filename = CacheFileName + ext;
            using (StreamWriter sw = new StreamWriter(filename))
            {
                foreach (KeyValuePair<string, TConfDesc> conf in ForumCache)
                {
                    // Writes five fields; UpdateTime is not saved, so it is rebuilt from the
                    // reload time on the next merge.
                    sw.WriteLine("{0},{1},{2},{3},{4}", conf.Key, conf.Value.ForumID, conf.Value.HighNumber, conf.Value.Description,conf.Value.CreateTime.ToBinary());
                }
            }
            return true;
        }
        catch (Exception)
        {
        }
        return false;
    }


    // Force all CreateTimes to be the same
    public static bool SetForumCacheCreateTime(DateTime dt)
    {
        try
        {
            foreach (KeyValuePair<string, TConfDesc> conf in ForumCache)
            {
               conf.Value.CreateTime = dt;
            }
            return true;
        }
        catch (Exception)
        {
        }
        return false;
    }

    // For DEBUG
    public static string DumpCache(bool newOnly=false)
    {
        string cacheDump = "";
        foreach (KeyValuePair<string, TConfDesc> conf in ForumCache)
        {
           // newOnly limits output to forums flagged IsNew during the last merge.
           if (newOnly && !conf.Value.IsNew)
               continue;
            cacheDump += string.Format("{0}, {1}, {2}, {3}\r\n",conf.Value.IsNew?"1":"0",conf.Value.CreateTime.ToString("yyyyMMdd HH:mm:ss.fff"),conf.Value.UpdateTime.ToString("yyyyMMdd HH:mm:ss.fff"),conf.Key);
        }
        // Save to a file
        using (StreamWriter sw = new StreamWriter(CacheFileName + ".DumpCache"))
        {
            sw.Write(cacheDump);
        }
        return cacheDump;
    }

    // For DEBUG
    // Pass in a delegate that adds the date to a log control
    public static string DumpCache(DateTime dtSince,Control showproc,logDelegate log)
    {
        string cacheDump = "";
        string line;
        foreach (KeyValuePair<string, TConfDesc> conf in ForumCache)
        {
            if (conf.Value.CreateTime < dtSince)
                continue;
            line = string.Format("{0}, {1}, {2}, {3}", conf.Value.IsNew ? "1" : "0",
                                                       conf.Value.CreateTime.ToString("yyyyMMdd HH:mm:ss.fff"), 
                                                       conf.Value.UpdateTime.ToString("yyyyMMdd HH:mm:ss.fff"), conf.Key);
            cacheDump += line + "\r\n";
            // showproc.Invoke runs the log delegate on the control's UI thread, blocking until it
            // returns.
            showproc.Invoke(log, new object[] { line });
        }
        // Save to a file
        using (StreamWriter sw = new StreamWriter(CacheFileName + ".DateSince"))
        {
            sw.Write(cacheDump);
        }

        return cacheDump;
    }
    // Get new nntp newsgroup list
    public static string GetNNTPNewGroups(DateTime dtSince)
    {
        string newGroups = "";
        TConfDesc cd;
        foreach (KeyValuePair<string, TConfDesc> conf in ForumCache)
        {
            // Forums whose CreateTime equals dtSince are included; only earlier ones are skipped.
            if (conf.Value.CreateTime < dtSince)
                continue;
            cd = conf.Value;
            // One NEWGROUPS-style line per forum, "name high low posting", with low fixed at 1.
            newGroups += string.Format("{0} {1} 1 y\r\n",cd.Name,cd.HighNumber);
        }
        return newGroups;
    }
    /// <summary>
    /// Falls back to scanning the cache file, matching names without case; returns an empty string
    /// when nothing matches or reading fails.
    /// </summary>
    public static string GetForumIDByName(string name)
    {
        string fidResult = "";
        if (ForumCache.ContainsKey(name))
            return ForumCache[name].ForumID;
        try
        {
            using (StreamReader sr = new StreamReader(CacheFileName, Encoding.UTF8))
            {
                char[] seps = new char[] { ',' };
                String line;
                while ((line = sr.ReadLine()) != null)
                {
                    string[] parts = line.Split(seps, 4);
                    if (parts.Length > 2)
                    {
                        //atomic.home.112, b52424ec-98f5-4510-8494-4a12710f7aad, 112, Atomic
                        string[] nameParts = parts[0].Split('.');
                        string brand = nameParts[0];
                        string lang  = nameParts[1];
                        string uniq  = nameParts[2];

                        if (name.Equals(parts[0],StringComparison.OrdinalIgnoreCase)){
                            return parts[1];
                        }
                    }    
                }
            }
        }
        catch (Exception)
        {
        }
        return fidResult;
    }

    // Find forum/newsgroup by name
    // return Forum/Newsgroup number
    public static int FindNewsGroup(string name, ref TConfDesc cd)
    {
        if (ForumCache.ContainsKey(name))
        {
            cd = ForumCache[name];
            return (int)cd.Number;
        }
        return -1;
    }

    // Relace MakeNewsgGroupName
    // Because the name is already a full newsgroup name
    // Now uses full name
    public static string MakeGroupName(TConfDesc cd)
    {
        return cd.Name;
    }
    public static string GuidToID(Guid guid)
    {
        return string.Format("{0}", guid);
    }

    /// <summary>
    /// We must use whatever was previously given to the news administrator. Receiving news admin's will likely
    /// have a bookmark, that stops at this date. Therefore, we need to be backwardly compatible with the names
    /// given and in use. 
    /// Examples:
    ///     <4b1c8f4b-269a-49f4-957f-b1dadb22f886!8e9323b2-86ae-4348-bdcf-e559bcce9c75@social.msdn.microsoft.com>
    /// Format Message ID name
    ///  &lt;ForumId!MessageID@social.microsoft.com&gt;
    /// </summary>
    /// <param name="fid">GUID Forum ID</param>
    /// <param name="mid">MID as a string</param>
    /// <param name="dom">DOMAIN name (presevere original domain)</param>
    /// <returns></returns>
    public static string MakeMessageID(string fid,object mid,string dom)
    {
        return string.Format("<{0}!{1}@{2}>", fid, mid, dom);
    }
    public static string[] ParseMessageID(string mid)
    {
        try
        {
            return mid.Split(new string[] { "!", "@", "<", ">" }, StringSplitOptions.RemoveEmptyEntries);
        }
        catch (Exception)
        {
        }
        return null;
    }

    public delegate void logDelegate(String s);

    /// <summary>
    /// Counters from the last LoadCache call; Removed and Skipped are not part of Dump output.
    /// </summary>
    public static class LoadResults
    {
        public static int PreTotal = 0;
        public static int NewTotal = 0;
        public static int Added = 0;
        public static int Updated = 0;
        public static int Dupes = 0;
        public static int Removed = 0;
        public static int Skipped = 0;

        public static void Clear()
        {
            PreTotal = 0;
            NewTotal = 0;
            Added = 0;
            Dupes = 0;
            Updated = 0;
            Removed = 0;
            Skipped = 0;
        }
        public static string Dump()
        {
            return string.Format("PreTotal: {0} NewTotal: {1} Added: {2} Dupes: {3} Updated: {4}",
                                            PreTotal,  NewTotal,     Added,     Dupes,    Updated);
        }
    }

    public class MessageIdent
    {
        public string RfcMid = "";
        public string GroupName = "";
        public string MessageId = "";
        public string Domain = "";
        public string Brand = "";
        public string LangCode = "";
        public string UniqueName = "";
        /// <summary>
        /// An empty or null id leaves every field empty; an id missing parts or a group name
        /// without three dot parts throws.
        /// </summary>
        public MessageIdent(string rfc)
        {
            if (!String.IsNullOrEmpty(rfc))
            {
                string[] mp = MailServerAPI.ParseMessageID(rfc);
                RfcMid = rfc;
                // The first part of the message id is used as a dotted group name here, not a
                // forum GUID.
                GroupName = mp[0];
                MessageId = mp[1];
                Domain = mp[2];
                string[] topParts = GroupName.Split('.');
                Brand = topParts[0];
                LangCode = topParts[1];
                UniqueName = topParts[2];
            }
        }
    }
    }
}
