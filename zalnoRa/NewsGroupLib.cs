/*
 * Writes newsgroup and forum listings fetched from the forum service providers into
 * comma-separated text files and rebuilds Windows Forms tree views from the combined listing.
 * MakeTreeViews and GetNewNewsGroups page through every provider's brands and hand each page to
 * AppendGroups or AppendGroupsNew, passing the count written so far so that only the first page
 * deletes the old file. Each line holds the dotted brand.language.group name, the forum ID, the
 * highest NNTP message index and an optional Base64 description, the layout MimeConvert.LoadCache
 * reads. The two view methods parse the combined file into brand-first or language-first trees.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using zalnoRa.msforums;
using System.Text;
using zalnoRa.msforums.ForumsServiceReference;
	
namespace zalnoRa
{      

    public class NewsGroupLib
    {
        /// <summary>
        /// Writes one group to a per-brand, per-language file, deleting it first when nStart is 0;
        /// for brand "b" and language "en-us" the file is "b.en-us.newsgroups". Returns 0 whenever
        /// it does not throw.
        /// </summary>
        public static int AppendGroups(string sBrand, ForumNewsGroup ng, int nStart = 0)
        {
            string sFileName = string.Format("{0}.{1}.newsgroups", sBrand, ng.Language);
            if (nStart == 0)
                wcHelperLib.DeleteFile(sFileName);

            using (StreamWriter sw = new StreamWriter(sFileName, true))
            {
                // Dots are removed from the unique name so that, as long as brand and language
                // contain none, the dotted name splits into exactly three parts: "a.b" becomes
                // "ab".
                string s1 = ng.UniqueName.Replace(".", "");
                string s0 = string.Format("{0}.{1}.{2}", sBrand, ng.Language, s1);

                string s = string.Format("{0},{1},", s0, ng.ForumId);
                s += string.Format("{0},", ng.MaxNNTPMessageIndex);
                // The description is UTF-8, then Base64 behind a "=?utf-8?B?" prefix; Base64 has
                // no commas, so it stays one field. A null Description throws here and in the
                // matching checks of the other writers.
                if (ng.Description.Length > 0)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(ng.Description);
                    s += "=?utf-8?B?" + Convert.ToBase64String(bytes);
                }

                sw.WriteLine(s);
            }
            return 0;
        }

        /// <summary>
        /// Writes one forum to "{brand}.{language}.forums", its name followed by the group type
        /// right-aligned in two characters, the private and locked flags and " |", then forum ID,
        /// display name and encoded description.
        /// </summary>
        public static int AppendForum(string sBrand, BriefForum ng, int nStart = 0)
        {
            string fName = string.Format("{0}.{1}.forums", sBrand, ng.Language);
            if (nStart == 0)
                wcHelperLib.DeleteFile(fName);

            using (StreamWriter sw = new StreamWriter(fName, true))
            {
                string s1 = ng.UniqueName.Replace(".", "");
                string s0 = string.Format("{0}.{1}.{2} {3,2} {4} {5} |", sBrand, ng.Language, s1, ng.GroupType, ng.IsPrivate, ng.IsLocked);
                string s = s0 + ",";
                s += ng.ForumId + ",";
                s += ng.DisplayName + ",";
                if (ng.Description.Length > 0)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(ng.Description);
                    s += "=?utf-8?B?" + Convert.ToBase64String(bytes);
                }
                sw.WriteLine(s);
            }
            return 0;
        }

        /// <summary>
        /// Writes a whole page to the combined listing file. The loop takes TotalRecords as the
        /// number of entries in Results, so Results must hold at least that many.
        /// </summary>
        public static int AppendGroups(string sBrand, ForumNewsGroupsContainer ngc, int nStart = 0)
        {
            string fileName = Form1.ALL_NEWSGROUPS_FILE;
            if (nStart == 0)
                wcHelperLib.DeleteFile(fileName);

            using (StreamWriter sw = new StreamWriter(fileName, true))
            {
                for (int i = 0; i < ngc.TotalRecords; i++)
                {// go through all lines
                    ForumNewsGroup ng = ngc.Results[i];

                    string s1 = ng.UniqueName.Replace(".", "");
                    string s0 = string.Format("{0}.{1}.{2}", sBrand, ng.Language, s1);
                    string s = s0 + ",";
                    s += ng.ForumId + ",";
                    s += ng.MaxNNTPMessageIndex + ",";
                    if (ng.Description.Length > 0)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(ng.Description);
                        s += "=?utf-8?B?" + Convert.ToBase64String(bytes);
                    }
                    sw.WriteLine(s);
                }
            }
            return 0;
        }

        /// <summary>
        /// Same line layout as the container overload of AppendGroups, written to a fixed file name
        /// in the current directory, separate from the full listing.
        /// </summary>
        public static int AppendGroupsNew(string sBrand, ForumNewsGroupsContainer ngc, int nStart = 0)
        {
            string fileName = "All-New.newsgroups";
            if (nStart == 0)
                wcHelperLib.DeleteFile(fileName);

            using (StreamWriter sw = new StreamWriter(fileName, true))
            {
                for (int i = 0; i < ngc.TotalRecords; i++)
                {// go through all lines
                    ForumNewsGroup ng = ngc.Results[i];

                    string s1 = ng.UniqueName.Replace(".", "");
                    string s0 = string.Format("{0}.{1}.{2}", sBrand, ng.Language, s1);
                    string s = s0 + ",";
                    s += ng.ForumId + ",";
                    s += ng.MaxNNTPMessageIndex + ",";
                    if (ng.Description.Length > 0)
                    {
                        byte[] bytes = Encoding.UTF8.GetBytes(ng.Description);
                        s += "=?utf-8?B?" + Convert.ToBase64String(bytes);
                    }
                    sw.WriteLine(s);
                }
            }
            return 0;
        }

        /// <summary>
        /// Rebuilds the tree as brand, then language, then group, setting each group node's Tag to
        /// the raw fourth field, description still encoded, or empty. Each level is a linear search
        /// with case-sensitive CompareTo, and duplicate group lines add duplicate leaves. Any error
        /// shows its message, and the nodes added before it remain, still sorted.
        /// </summary>
        public static TreeView ViewNewsGroupFile(TreeView tv)
        {
            tv.Nodes.Clear();
            try
            {
                using (var stream = new StreamReader(Form1.ALL_NEWSGROUPS_FILE, Encoding.UTF8))
                {
                    char[] DELIMITERS = new char[] { ',' };
                    string s;
                    while ((s = stream.ReadLine()) != null)
                    {
                        {
                            string[] parts = s.Split(DELIMITERS, 4);
                            if (parts.Length > 2)
                            {
                                // A name with fewer than three dot parts throws at ss[1] or ss[2]
                                // and ends the read through the catch.
                                string[] ss = parts[0].Split(new char[] { '.' });
                                //we will search the first tree for the current brand if not add it.
                                bool bNewBrand = true;
                                // For "b.en-us.g1" then "b.de-de.g2", the first line creates
                                // b/en-us/g1; the second finds b, finds no de-de, and adds
                                // b/de-de/g2 below it.
                                for (int i = 0; i < tv.Nodes.Count; i++)
                                {
                                    //the brand node exists
                                    if (ss[0].CompareTo(tv.Nodes[i].Text) == 0)
                                    {
                                        bNewBrand = false;
                                        TreeNode tn0 = tv.Nodes[i];
                                        bool bNewLanguage = true;
                                        int z;
                                        for (z = 0; z < tn0.Nodes.Count; z++)
                                        {
                                            // language node exists, EN-US, etc....
                                            if (ss[1].CompareTo(tn0.Nodes[z].Text) == 0)
                                            {
                                                tn0.Nodes[z].Nodes.Add(ss[2]).Tag = parts.Length > 3 ? parts[3] : "";
                                                bNewLanguage = false;
                                                break;
                                            }
                                        }

                                        if (!bNewLanguage) //No point creating a node that already exists
                                            break;

                                        //the brand exists but the language does not
                                        TreeNode tn1 = tn0.Nodes.Add(ss[1]);
                                        TreeNode tn2 = tn1.Nodes.Add(ss[2]);
                                        tn2.Tag = parts.Length > 3 ? parts[3] : "";
                                        // Both branches end the brand search with bNewBrand false,
                                        // so no second top-level node is made.
                                        break;

                                    }
                                }

                                if (bNewBrand)
                                {
                                    TreeNode tn = tv.Nodes.Add(ss[0]);
                                    TreeNode tn1 = tn.Nodes.Add(ss[1]);
                                    TreeNode tn2 = tn1.Nodes.Add(ss[2]);
                                    tn2.Tag = parts.Length > 3 ? parts[3] : "";
                                }
                            }


                        }

                    }


                }//end stream reader


            }
            catch (Exception e0)
            {
                MessageBox.Show(e0.Message);
            }
            // Sort orders nodes at every level alphabetically, so the file's line order does not
            // shape the display.
            tv.Sort();
            return tv;
        }

        /// <summary>
        /// Same parse as ViewNewsGroupFile with the top two levels swapped; for "b.en-us.g1" and
        /// "c.en-us.g2" both brands end up under one en-us node.
        /// </summary>
        public static TreeView ViewNewsGroupFileByLanguage(TreeView tv)
        {
            tv.Nodes.Clear();
            try
            {
                using (var stream = new StreamReader(Form1.ALL_NEWSGROUPS_FILE, Encoding.UTF8))
                {
                    char[] DELIMITERS = new char[] { ',' };
                    string s;
                    while ((s = stream.ReadLine()) != null)
                    {
                        {
                            string[] parts = s.Split(DELIMITERS, 4);
                            if (parts.Length > 2)
                            {
                                string[] ss = parts[0].Split(new char[] { '.' });
                                string sBrand = ss[0];
                                string sLanguage = ss[1];
                                string sGroup = ss[2];

                                //we will search the first tree for the current language if not add it.
                                bool bNewLanguage = true;
                                for (int i = 0; i < tv.Nodes.Count; i++)
                                {
                                    //the language node exists
                                    if (sLanguage.CompareTo(tv.Nodes[i].Text) == 0)
                                    {
                                        bNewLanguage = false;
                                        TreeNode tn0 = tv.Nodes[i];
                                        bool bNewBrand = true;
                                        int z;
                                        for (z = 0; z < tn0.Nodes.Count; z++)
                                        {
                                            // brand node exists
                                            if (sBrand.CompareTo(tn0.Nodes[z].Text) == 0)
                                            {
                                                tn0.Nodes[z].Nodes.Add(ss[2]).Tag = parts.Length > 3 ? parts[3] : "";
                                                bNewBrand = false;
                                                break;
                                            }
                                        }

                                        if (!bNewBrand) //No point creating a node that already exists
                                            break;

                                        //the language exists but the brand does not
                                        TreeNode tn1 = tn0.Nodes.Add(sBrand);
                                        TreeNode tn2 = tn1.Nodes.Add(sGroup);
                                        tn2.Tag = parts.Length > 3 ? parts[3] : "";
                                        break;

                                    }
                                }

                                if (bNewLanguage)
                                {
                                    TreeNode tn = tv.Nodes.Add(sLanguage);
                                    TreeNode tn1 = tn.Nodes.Add(sBrand);
                                    TreeNode tn2 = tn1.Nodes.Add(sGroup);
                                    tn2.Tag = parts.Length > 3 ? parts[3] : "";
                                }
                            }


                        }

                    }


                }//end stream reader


            }
            catch (Exception e0)
            {
                MessageBox.Show(e0.Message);
            }
            tv.Sort();
            return tv;
        }

        /// <summary>
        /// Refetches every group of every brand from each provider and rewrites the full listing
        /// page by page. Providers are indexed up to the length of ServiceList, so Providers must
        /// have at least that many entries. Returns the tree view it was given, unchanged.
        /// </summary>
        public static TreeView MakeTreeViews(System.ComponentModel.BackgroundWorker worker, TreeView tv, string wildmat, bool ShowDesc = false, bool ShowNew = false)
        {
            try
            {
                int iCount = 0;

                for (int k = 0; k < Form1.ServiceList.Length; ++k)
                {

                    MicrosoftForumsService mfs = Form1.msForums.Providers[k];
                    IForumsService ifs = mfs.Service;
                    foreach (string sb in mfs.Brands)
                    {
                        string sb0 = sb.ToLower();
                        // A reported maximum of 0 falls back to 100 records per page.
                        int nMax = ifs.GetMaxReturnPageSize();
                        int iStart = 0;
                        int iPageSize = nMax != 0 ? nMax : 100;
                        // The only exit is a page with zero records; iStart grows by one per page
                        // while iCount grows by the records written.
                        while (true)
                        {
                            ForumNewsGroupsContainer ngc = ifs.GetAllForumNewsGroupsByBrand(sb0, iStart, iPageSize);
                            if (ngc.TotalRecords == 0)
                                break;
                            // iCount is 0 only before the first written page of the whole run, so
                            // only that call deletes the old file and later brands and providers
                            // append.
                            AppendGroups(sb0, ngc, iCount);
                            // The worker must have WorkerReportsProgress set, or ReportProgress
                            // throws; the tree view travels as the user state.
                            worker.ReportProgress(1, tv);
                            iStart++;
                            iCount += ngc.TotalRecords;
                        }


                    }

                }
            }
            catch (Exception)
            {
                throw; // the caller must not take a partly written file for a whole one
            }
            
            return tv;
        }

        /// <summary>
        /// Same paging as MakeTreeViews, but asks only for groups new since three months before the
        /// current UTC time and writes them through AppendGroupsNew.
        /// </summary>
        public static TreeView GetNewNewsGroups(System.ComponentModel.BackgroundWorker worker, TreeView tv, string wildmat, bool ShowDesc = false, bool ShowNew = false)
        {
            try
            {
                int iCount = 0;

                for (int k = 0; k < Form1.ServiceList.Length; ++k)
                {

                    IForumsService ifs = Form1.msForums.Providers[k].Service;
                    foreach (string b in Form1.msForums.Providers[k].Brands)
                    {
                        string sBrand = b.ToLower();
                        int iStart = 0;
                        int iPageSize = ifs.GetMaxReturnPageSize();
                        iPageSize = iPageSize != 0 ? iPageSize : 100;

                        while (true)
                        {
                            // The cutoff is recomputed for every page, so pages of one run can use
                            // cutoffs a moment apart.
                            DateTime dt = DateTime.UtcNow;
                            dt = dt.AddMonths(-3);
                            ForumNewsGroupsContainer ngs = ifs.GetAllNewForumNewsGroupsByBrand(sBrand, iStart, iPageSize, dt);
                            if (ngs.TotalRecords == 0)
                                break;
                            AppendGroupsNew(sBrand, ngs, iCount);
                            worker.ReportProgress(1, tv);
                            iStart++;
                            iCount += ngs.TotalRecords;
                        }


                    }

                }


            }
            catch (Exception)
            {
                throw; // the caller must not take a partly written file for a whole one
            }

            return tv;
        }

        /// <summary>
        /// Parses both IDs as GUIDs and returns the discussion ID of the message the service
        /// reports. Badly formatted or null IDs, any service error and a null message all give
        /// Guid.Empty.
        /// </summary>
        public static Guid GetDiscussionIdById(IForumsService fs, string forumid, string msgid)
        {
            try
            {
                Guid f0 = new Guid(forumid);
                Guid m0 = new Guid(msgid);
                BriefMessage bm = fs.GetMessage(f0, m0);
                if (bm != null)
                    return bm.DiscussionId;

            }
            catch (Exception)
            {

            }
            return Guid.Empty;
        }//end discussion id

    }
}
