/*
 * Maintains a comma-separated list of newsgroups in a file and turns it into WinForms trees.
 * AppendGroups and AppendGroupsNew turn each result in a ForumNewsGroupsContainer into a record
 * with MakeAllNewsGroupsRecord, which Base64-encodes the description with EncodeDescription. They
 * then append the records to their own file under one shared lock. ViewNewsGroupFile and
 * ViewNewsGroupFileByLanguage read AllNewsgroupsFile back, split its dotted first field, and build
 * three-level trees whose leaf tags are TreeNodeTagData. The remaining helpers ask the forums
 * service for a message's discussion and parse a compact date-time string.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Text;

using Cymeren;

using zalnoRa.msforums.ForumsServiceReference;

namespace zalnoRa.msforums
{
	public class NewsGroupLib
	{
		/// <summary>
		/// Static, so both append methods share one lock on every thread; as a plain lock it orders
		/// appends only within this process.
		/// </summary>
		private static readonly object allNewsgroupsLock = new object();
		public static readonly String utf8Prefix = "=?utf-8?B?";
		/// <summary>
		/// Empty input returns an empty string, not a bare prefix, and null input throws on Length.
		/// Base64 output has no commas, so an encoded description cannot split the record; for
		/// example "Hi" gives bytes 48 69 and then "=?utf-8?B?SGk=".
		/// </summary>
		public static String EncodeDescription(string desc)
		{
			string ret = "";
			if (desc.Length > 0)
			{
				var bytes = Encoding.UTF8.GetBytes(desc);
				ret += utf8Prefix + Convert.ToBase64String(bytes);
			}
			return ret;
		}
		/// <summary>
		/// Reverses EncodeDescription by decoding the text after the prefix as Base64 UTF-8. Text
		/// without the prefix, including an empty field, comes back unchanged, and malformed Base64
		/// after the prefix throws FormatException.
		/// </summary>
		public static string DecodeDescription(string desc)
		{
			if (desc.StartsWith(utf8Prefix))
			{
				var bytes = Convert.FromBase64String(desc.Substring(utf8Prefix.Length));
				desc = Encoding.UTF8.GetString(bytes);
			}
			return desc;
		}
		/// <summary>
		/// Builds one line: brand.language.name,forumId,maxIndex,description,timestamp,0. Dots are
		/// removed from UniqueName so that the first field always splits into exactly three parts
		/// when the file is read back. A dtBinary of -1 means "now".
		/// </summary>
		public static String MakeAllNewsGroupsRecord(string brand, ForumNewsGroup ng, long dtBinary)
		{
			if (dtBinary == -1)
				dtBinary = DateTime.UtcNow.ToBinary();

			string ngName = ng.UniqueName.Replace(".", "");
			string title = string.Format("{0}.{1}.{2}", brand, ng.Language, ngName);

			// The sixth field is always the literal "0"; the tree readers use only fields 0, 1 and
			// 3.
			return string.Format("{0},{1},{2},{3},{4},{5}",
				title,
				ng.ForumId,
				ng.MaxNNTPMessageIndex,
				EncodeDescription(ng.Description),
				dtBinary,
				"0");
		}
		/// <summary>
		/// Call with nStart = 0 to delete the current file
		/// </summary>
		public static int AppendGroups(string sBrand, ForumNewsGroupsContainer ngc, int nStart = 0)
		{
			var sFile = Constants.AllNewsgroupsFile;
			// Passing the previous return value as nStart keeps the file and continues the count.
			// For example, two containers of 50 records, called with 0 and then 50, return 50 and
			// then 100 and leave one file of 100 lines.
			if (nStart == 0)
			{
				wcHelperLib.DeleteFile(sFile);
			}

			int n = nStart;
			var sb = "";
			// Taken once before the loop, so every record from one call carries the same
			// timestamp.
			var dt = DateTime.UtcNow.ToBinary();
			for (int i = 0; i < ngc.TotalRecords; i++)
			{
				n++;
				sb += MakeAllNewsGroupsRecord(sBrand, ngc.Results[i], dt) + Environment.NewLine;
			}
			// The whole batch goes out in one append while the lock is held, so lines from
			// concurrent calls of either method do not interleave.
			lock (allNewsgroupsLock)
				File.AppendAllText(sFile, sb);
			return n;
		}

		/// <summary>
		/// Call with nStart = 0 to delete the current file
		/// </summary>
		public static int AppendGroupsNew(string sBrand, ForumNewsGroupsContainer ngc, int nStart = 0)
		{
			// Same steps as AppendGroups but writes NewNewsgroupsFile, under the same lock object.
			var sFile = Constants.NewNewsgroupsFile;
			if (nStart == 0)
			{
				wcHelperLib.DeleteFile(sFile);
			}

			int n = nStart;
			var sb = "";
			var dt = DateTime.UtcNow.ToBinary();
			for (int i = 0; i < ngc.TotalRecords; i++)
			{
				n++;
				sb += MakeAllNewsGroupsRecord(sBrand, ngc.Results[i], dt) + Environment.NewLine;
			}
			lock (allNewsgroupsLock)
				File.AppendAllText(sFile, sb);
			return n;
		}

		/// <summary>
		/// Store display information in the tag for posting on forum screen
		/// </summary>
		public class TreeNodeTagData
		{
			/// <summary>
			/// The constructor does not set Forum, so it stays null unless assigned later.
			/// </summary>
			public Forum Forum;
			public String NewsGroup = "";
			public string Brand = "";
			public string Desc = "";
			public string ForumId = "";

			/// <summary>
			/// The tree readers pass the whole dotted first field as _newsgroup, field 1 as
			/// _forumid, and field 3 still Base64-encoded as _desc.
			/// </summary>
			public TreeNodeTagData(string _brand, string _newsgroup, string _forumid, string _desc)
			{
				NewsGroup = _newsgroup;
				Brand = _brand;
				Desc = _desc;
				ForumId = _forumid;
			}
		}

		public static TreeView ViewNewsGroupFile(TreeView tv)
		{
			tv.Nodes.Clear();

			try
			{
				var fName = Constants.AllNewsgroupsFile;
				using (var sr = new StreamReader(fName, Encoding.UTF8))
				{
					var sep = new char[] { ',' };
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						string[] v = line.Split(sep);
						// Only lines with at least three fields are used; one with no description
						// gets an empty one. Any exception stops the load, shows the message, and
						// keeps the nodes added so far.
						if (v.Length > 2)
						{
							// Any dot-separated parts after the third are ignored.
							var v0 = v[0].Split('.');

							var brand = v0[0];
							var lang = v0[1];
							string ng = v0[2];

							// This is a root branch containing brands
							bool bBrand = true;
							// The root nodes are scanned for the brand, then that brand's children
							// for the language. The inner break and the outer breaks leave both
							// loops, so bBrand stays true only when no root matched. Leaf names
							// are not checked, so a repeated line adds a duplicate leaf.
							for (int i = 0; i < tv.Nodes.Count; i++)
							{
								if (v0[0].CompareTo(tv.Nodes[i].Text) == 0)
								{
									bBrand = false;
									var brandNode = tv.Nodes[i];
									bool bNewLanguage = true;
									// Find the language
									for (int j = 0; j < brandNode.Nodes.Count; j++)
									{
										if (v0[1].CompareTo(brandNode.Nodes[j].Text) == 0)
										{
											// New Group, same brand and same language
											brandNode.Nodes[j].Nodes.Add(ng).Tag = new TreeNodeTagData(brand, v[0], v[1], v.Length > 3 ? v[3] : "");
											bNewLanguage = false;
											break;
										}
									}

									if (!bNewLanguage) // for found language
										break;

									// Create language node
									var langNode = brandNode.Nodes.Add(lang);

									// Create newgroup node
									var ngNode = langNode.Nodes.Add(ng);
									ngNode.Tag = new TreeNodeTagData(brand, v[0], v[1], v.Length > 3 ? v[3] : "");
									break;
								}
							}
							// New root branch
							if (bBrand)
							{
								var oBrand = tv.Nodes.Add(brand);

								// Create language node
								var langNode = oBrand.Nodes.Add(lang);
								var ngNode = langNode.Nodes.Add(ng);
								ngNode.Tag = new TreeNodeTagData(brand, v[0], v[1], v.Length > 3 ? v[3] : "");

							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			// Runs even after an exception and sorts every level alphabetically, so the order of
			// lines in the file does not matter.
			tv.Sort();
			return tv;
		}

		/// <summary>
		/// Same algorithm as ViewNewsGroupFile with the first two levels swapped: languages at the
		/// root, brands below them, newsgroups as leaves.
		/// </summary>
		public static TreeView ViewNewsGroupFileByLanguage(TreeView tv)
		{
			tv.Nodes.Clear();

			try
			{
				var fName = Constants.AllNewsgroupsFile;
				using (var sr = new StreamReader(fName, Encoding.UTF8))
				{
					var sep = new char[] { ',' };
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						string[] v = line.Split(sep);
						if (v.Length > 2)
						{
							var v0 = v[0].Split('.');

							var brand = v0[0];
							var lang = v0[1];
							string ng = v0[2];

							// This is a root branch containing languages
							bool bLanguage = true;
							for (int i = 0; i < tv.Nodes.Count; i++)
							{
								if (v0[1].CompareTo(tv.Nodes[i].Text) == 0)
								{
									bLanguage = false;
									var langNode = tv.Nodes[i];
									bool bBrand = true;
									// Find the brand
									for (int j = 0; j < langNode.Nodes.Count; j++)
									{
										if (v0[0].CompareTo(langNode.Nodes[j].Text) == 0)
										{
											// New Group, same language and same brand
											langNode.Nodes[j].Nodes.Add(ng).Tag = new TreeNodeTagData(brand, v[0], v[1], v.Length > 3 ? v[3] : "");
											bBrand = false;
											break;
										}
									}

									if (!bBrand) // for found brand
										break;

									// Create brand node
									var brandNode = langNode.Nodes.Add(brand);

									// Create newgroup node
									var ngNode = brandNode.Nodes.Add(ng);
									ngNode.Tag = new TreeNodeTagData(brand, v[0], v[1], v.Length > 3 ? v[3] : "");
									break;
								}
							}
							// New root branch
							if (bLanguage)
							{
								var oLang = tv.Nodes.Add(lang);

								// Create brand node
								var brandNode = oLang.Nodes.Add(brand);
								var ngNode = brandNode.Nodes.Add(ng);
								ngNode.Tag = new TreeNodeTagData(brand, v[0], v[1], v.Length > 3 ? v[3] : "");
							}
						}
					}
				}

			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message);
			}
			tv.Sort();
			return tv;
		}

		/// <summary>
		/// A malformed GUID string, a service exception and a null message all return Guid.Empty,
		/// so the caller cannot tell these cases apart.
		/// </summary>
		public static Guid GetDiscussionIdById(IForumsService fs, string forumid, string msgid)
		{
			try
			{
				Guid ForumId = new Guid(forumid);
				Guid MessageId = new Guid(msgid);

				var bm = fs.GetMessage(ForumId, MessageId);
				if (bm != null)
				{
					return bm.DiscussionId;
				}
			}
			catch (Exception) { }
			return Guid.Empty;
		}
		/// <summary>
		/// Expects "[YY]YYMMDD HHMMSS" optionally followed by "GMT" in any case. Each six- or
		/// eight-digit group is split arithmetically; for example, 134500 gives 134500/10000 = 13,
		/// remainder 4500, then 45, then 0.
		/// </summary>
		public static DateTime GetNewGroupsDate(string sdt, DateTimeKind wantKind = DateTimeKind.Utc)
		{
			string s = sdt.Trim();
			string[] sp = s.Split(' ');
			if (sp.Length < 2)
				throw new Exception("Insufficient parameters provided");

			var itemCnt = sp[0].Length;
			if (itemCnt != 8 && itemCnt != 6)
				throw new Exception("Illegal Date - [YY]YYMMDD required");
			int n = Convert.ToInt32(sp[0]);
			int s1 = n / 10000;
			n -= s1 * 10000;
			int s2 = n / 100;
			n -= s2 * 100;
			int s3 = n;
			// A two-digit year no greater than the last two digits of the current year falls in
			// the current century; a larger one falls in the previous century.
			if (itemCnt == 6)
			{
				// Hack
				int year = DateTime.Now.Year / 100 * 100;
				if (s1 <= DateTime.Now.Year - year)
					s1 += year;
				else
					s1 += year - 100;
			}
			// Extra spaces between tokens produce empty tokens, which fail this length check.
			if (sp[1].Length != 6)
				throw new Exception("Illegal time - HHMMSS required");
			n = Convert.ToInt32(sp[1]);
			int t1 = n / 10000;
			n -= t1 * 10000;
			int t2 = n / 100;
			n -= t2 * 100;
			int t3 = n;
			bool utc = false;
			if (sp.Length > 2)
				utc = sp[2].ToLower() == "gmt";
			// An out-of-range month, day, hour, minute or second makes this constructor throw.
			// Without "GMT" the value is read as local time.
			var dt = new DateTime(s1, s2, s3, t1, t2, t3, utc ? DateTimeKind.Utc : DateTimeKind.Local);
			// With wantKind Unspecified, neither conversion applies and the value keeps the kind
			// it was parsed with.
			if (dt.Kind == DateTimeKind.Local && wantKind == DateTimeKind.Utc)
				return dt.ToUniversalTime();
			if (dt.Kind == DateTimeKind.Utc && wantKind == DateTimeKind.Local)
				return dt.ToLocalTime();
			return dt;
		}
		/// <summary>
		/// Calls the throwing overload; any exception returns false and leaves dt at
		/// DateTime.MinValue.
		/// </summary>
		public static bool GetNewGroupsDate(string sdt, out DateTime dt, DateTimeKind wantKind = DateTimeKind.Utc)
		{
			dt = DateTime.MinValue;
			try
			{
				dt = GetNewGroupsDate(sdt, wantKind);
				return true;
			}
			catch (Exception) { }
			return false;
		}

	}
}
