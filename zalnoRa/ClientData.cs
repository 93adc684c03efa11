/*
 * Holds the state of one NNTP client connection and writes its protocol responses. Responses are
 * encoded as ASCII and written synchronously to the connection's stream. SendLog first records
 * each response in a shared session trace file when tracing is enabled, then sends it. The
 * group-selection reply and the newsgroup listing read from a comma-separated cache file or page
 * through the forum service providers. The listing batches output lines into blocks before
 * sending.
 */
using System.Net.Sockets;
using zalnoRa.msforums;
using Cymeren;
using System.Threading;
using zalnoRa.msforums.ForumsServiceReference;
using System.Collections.Generic;
using System.IO;
using System;

namespace zalnoRa
{
	public class ClientData : TcpClient
	{
		public bool ReaderMode;
		public bool UserAuthenticated;
		public bool LoginRequired;
		public bool AnonymousAllowed = true;
		public bool SlaveMode;
		/// <summary>
		/// -1 until SetGroupResponse selects a group.
		/// </summary>
		public int currentGroup = -1;
		public string currentGroupName = "";
		public uint CurrentGroupLastArticleNumber;
		public MailServerAPI.TConfDesc currentConfDesc;
		public MySettings userOptions;
		public ForumNewsGroup LastForumNewsGroup;
		public BriefMessage LastBriefMessage;
		public uint nCommandCount;
		public uint nServerResponses;
		public uint SessionId;
		public Form1 MainWindow;
		public string LastMessageId = string.Empty;
		private static readonly object sessionLogLock = new object();
		public ClientData(Socket tcp, uint _SessionId, MySettings opts, Form1 _frm)
		{
			MainWindow = _frm;
			SessionId = _SessionId;
			userOptions = opts;
			Client = tcp;
		}
		/// <summary>
		/// Succeeds when the Live ID login is ready; otherwise it sends a 400 reply and returns
		/// false. The dwRetCode argument does not change which reply is sent.
		/// </summary>
		public bool CheckLogin(uint dwRetCode = 480)
		{
			if (Form1.LiveId.LoginReady()) return true;
			SendLog("400 Microsoft Live ID Authentication Required\r\n");
			return false;
		}

		/// <summary>
		/// Completes an asynchronous write; AsyncState must be the NetworkStream that began it.
		/// </summary>
		public static void myWriteCallBack(IAsyncResult ar)
		{
			NetworkStream ntc = (NetworkStream)ar.AsyncState;
			ntc.EndWrite(ar);
		}
		/// <summary>
		/// Characters outside ASCII are replaced during encoding. Returns the byte count written.
		/// </summary>
		public int Send(string s)
		{
			var bytes = System.Text.Encoding.ASCII.GetBytes(s);
			NetworkStream networkStream = GetStream();
			networkStream.Write(bytes, 0, bytes.Length);
			return bytes.Length;
		}
		public int Send(string fmt, params object[] v)
		{
			return Send(string.Format(fmt, v));
		}
		/// <summary>
		/// Logs with tag "S" before sending, so the trace shows the response even if the write then
		/// throws.
		/// </summary>
		public int SendLog(string fmt, params object[] v)
		{
			SessionLog("S", fmt, v);
			return (Send(string.Format(fmt, v)));
		}
		/// <summary>
		/// The prefix joins session, command and response counters, each padded to four digits:
		/// session 7, command 12, response 3 gives "0007.0012.0003". The response counter advances
		/// only while tracing is enabled. Any file error is swallowed so logging never interrupts
		/// the session.
		/// </summary>
		public void SessionLog(string sTag, string fmt, params object[] v)
		{
			if (!userOptions.EnableSessionTrace) return; // Disabled
				nServerResponses++;
			string s1 = string.Format("{0}.{1}.{2}", SessionId.ToString().PadLeft(4, '0') , nCommandCount.ToString().PadLeft(4, '0'), nServerResponses.ToString().PadLeft(4, '0'));
			try
			{
				// Sessions share one log file opened with FileShare.ReadWrite; one lock for all
				// sessions keeps their appends apart.
				lock (sessionLogLock)
				{
					using (StreamWriter outfile = new StreamWriter(File.Open(Form1.SESSION_LOG_FILE, FileMode.Append, FileAccess.Write, FileShare.ReadWrite)))
					{
						string s2 = string.Format("[{0}] {1} {2}: {3}", s1, DateTime.Now.ToString("yyyyMMdd HH:mm:ss.fff"), sTag,string.Format(fmt, v));
						outfile.Write(s2);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Records the group as current and replies 211 with count, low, high and name. The count
		/// is high minus low plus one: low 5, high 9 gives 5. Always returns true.
		/// </summary>
		public bool SetGroupResponse(MailServerAPI.TConfDesc cd)
		{
			currentConfDesc = cd;
			currentGroup = (int)cd.Number;
			currentGroupName = MailServerAPI.MakeGroupName(cd);
			CurrentGroupLastArticleNumber = cd.HighNumber;
			uint lo = cd.LowNumber;
			uint hi = cd.HighNumber;
			uint n = (cd.HighNumber - cd.LowNumber) + 1;
			SendLog("211 {0} {1} {2} {3}\r\n", n, lo, hi, currentGroupName);
			return true;
		}
		/// <summary>
		/// Sends the 231 or 215 header, then the group lines, then the "." terminator. A failure
		/// part-way still sends the terminator. Returns false, after a 250 ms pause, only when
		/// EnableListCloseSession is set.
		/// </summary>
		public bool ListNewsGroups(string wildmat, bool ShowDesc = false, bool ShowNew = false)
		{
			if (ShowNew)
				SendLog("231 list of new newsgroups follows\r\n");
			else
				SendLog("215 list of newsgroups follows\r\n");
			if (userOptions.UseListCache)
			{
				try
				{
					// Each cache line is comma-separated: field 0 is the group, field 2 the high
					// article number, field 3 an encoded description.
					using (StreamReader sr = new StreamReader(Constants.AllNewsgroupsFile))
					{
						char[] delimiters = new char[] { ',' };
						string sout = "";
						int block_size = userOptions.SendTransferBlockSize;
						string line;
						const int delay_factor = 50;
						const int LINES_PER_PAUSE = delay_factor;
						int linesUntilPause = LINES_PER_PAUSE;
						while ((line = sr.ReadLine()) != null)
						{
							bool matched = true;
							string desc = "";
							string group = "";
							string[] arrInfo = line.Split(delimiters);
							group = arrInfo[0];
							if (wildmat.Length > 0)
								matched = Cymeren.wcHelperLib.FileMaskMatch(group, wildmat);
							if (matched)
							{
								if (ShowDesc)
								{
									string decodedDescription = arrInfo.Length > 3 ? NewsGroupLib.DecodeDescription(arrInfo[3]) : "";
									if (arrInfo.Length > 1)
										desc = " " + decodedDescription;
								}
								else
								{
									uint lo = 1;
									uint hi = Convert.ToUInt32(arrInfo[2]);
									desc = string.Format(" {0} {1} y", hi, lo);
								}
								sout += string.Format("{0}{1}\r\n", group, desc);
								// A block size of -1 sends every line at once and sleeps 50 ms
								// after every 50 sends. A positive size sends once the buffer
								// reaches it. Zero holds everything for the final flush.
								if (block_size == -1 || (block_size > 0 && sout.Length >= block_size))
								{
									SendLog("{0}", sout);
									sout = "";
									linesUntilPause--;
									if ((block_size == -1) && (delay_factor > 0) && (linesUntilPause <= 0))
									{
										Thread.Sleep(delay_factor);
										linesUntilPause = LINES_PER_PAUSE;
									}

								}
							}
						}
						if (sout.Length > 0)
						{
							SendLog("{0}", sout);
						}
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				string sout = "";
				int block_size = 4096;
				string line = string.Empty;
				try
				{
					int grand = 0;
					for (int isvc = 0; isvc < Constants.ServiceList.Length; isvc++)
					{
						var svc = Constants.msForums.Providers[isvc].Service;
						foreach (var thebrand in Constants.msForums.Providers[isvc].Brands)
						{
							string brand = thebrand.ToLower();
							// Pre-filters by brand. When the wildmat has a dot, its first segment
							// must be "*" or equal the brand: "foo.*" skips every brand but "foo".
							if (wildmat.Length > 0)
							{
								char[] delimiters = new char[] { '.' };
								string[] arrInfo = wildmat.ToLower().Split(delimiters);
								if (arrInfo.Length > 1)
								{
									if ((arrInfo[0] != "*") && (brand.ToLower() != arrInfo[0]))
										continue; // skip
								}
							}
							int max_pages = userOptions.RefreshPageSize;
							int pageindex = 0;
							// A RefreshPageSize of 0 falls back to the service's maximum page
							// size.
							int page_size = (max_pages != 0) ? max_pages : svc.GetMaxReturnPageSize();
							for (; ; )
							{
								var envelope = svc.GetAllForumNewsGroupsByBrand(brand, pageindex, page_size);
								// Paging stops at the first page reporting zero total records.
								if (envelope.TotalRecords == 0)
								{
									break; // at the top
								}
								NewsGroupLib.AppendGroups(brand, envelope, grand);
								List<ForumNewsGroup> resultsOut = new List<ForumNewsGroup>(envelope.Results);
								foreach (ForumNewsGroup result in resultsOut)
								{
									string group = string.Format("{0}.{1}.{2}", brand, result.Language, result.UniqueName);
									if (ShowDesc)
									{
										string desc = result.Description;
										desc = desc.Replace("\r\n", " ");
										line = string.Format("{0} {1}", group, desc);
									}
									else
									{
										// Listed as "group high 1 y", using the forum's highest
										// NNTP message index.
										line = string.Format("{0} {1} {2} {3}", group, result.MaxNNTPMessageIndex, 1, "y");
									}
									bool matched = true;
									if (wildmat.Length > 0)
										matched = Cymeren.wcHelperLib.FileMaskMatch(group, wildmat);
									if (matched)
									{
										if (block_size == 0) // unlimited
										{
											SendLog("{0}\r\n", line);

										}
										else
										{
											string newline = string.Format("{0}\r\n", line);
											// Flushes before adding a line that would push the
											// buffer past 4096 characters, so a block exceeds that
											// only when one line alone does.
											if ((sout.Length + newline.Length) > block_size)
											{
												SendLog("{0}", sout);
												sout = "";
											}
											sout += newline;
										}
									}
								}
								pageindex++;
								// Running count of groups passed to AppendGroups as the next
								// page's starting offset.
								grand += envelope.Results.Length;
							}
						}
						if (sout.Length > 0)
						{
							SendLog("{0}", sout);
							sout = "";
						}
					}
					if (sout.Length > 0)
					{
						SendLog("{0}", sout);
						sout = "";
					}
				}
				catch (Exception)
				{
				}
			}
			SendLog(".\r\n");
			if (userOptions.EnableListCloseSession)
			{
				Thread.Sleep(250); // Give time for the client to receive, this does not delay the next user
				return false;
			}
			return true;
		}
	}
}
