/*
 * Starts a background worker on the form, logging its progress and completion. The worker reports
 * progress 0, sleeps ten seconds, and reports 2. On 0, the handler invokes the form's list-item
 * delegate with "HELLO" and logs. On 2, it logs a progress line. The delegate must be assigned
 * before the worker runs, because the progress handler invokes it.
 */
using System;
using System.Net.Sockets;
using System.ComponentModel;
using System.Threading;
using Cymeren;

namespace zalnoRa
{
    class ServerBackgroundWorker : BackgroundWorker
    {
	    public ServerBackgroundWorker()
	    {
	    }
    }
    public class CNTTPServer
    {
	    public static void StartNNTPServer(Form1 frm)
	    {
		    frm.myDelegate = new Form1.AddListItem(frm.AddListItemMethod);
		    frm.log("* Starting NNTP Server (NEW)");
		    ServerBackgroundWorker bw = new ServerBackgroundWorker();
		    bw.WorkerReportsProgress = true;
		    bw.WorkerSupportsCancellation = true;
		    bw.DoWork += delegate(object sender, DoWorkEventArgs e)
		    {
			    var worker = sender as ServerBackgroundWorker;
			    worker.ReportProgress(0);
			    Thread.Sleep(10000);
			    worker.ReportProgress(2);
			    return;
		    };
		    bw.ProgressChanged += delegate(object sender, ProgressChangedEventArgs e)
		    {
			    if (e.ProgressPercentage == 0)
			    {
				    frm.Invoke(frm.myDelegate, "HELLO");
				    frm.log("NNTPServer: Progress 0");
				    return;
			    }
			    if (e.ProgressPercentage == 2)
			    {
				    frm.log("NNTPServer: Progress 1");
			    }
		    };
		    bw.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
		    {
			    frm.log("NNTPServer: Completed");
		    };
		    // Returns immediately; the work runs on a thread-pool thread.
		    bw.RunWorkerAsync();
	    }
    }
}
