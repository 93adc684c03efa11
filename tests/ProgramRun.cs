using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ForumsStub;
using Xunit;

namespace zalnoRa.Tests
{
    /// <summary>
    /// Runs the program in this process as Program.Main does (a Form1, then Application.Run on
    /// the UI thread), in a new working folder holding the settings and tests/data's
    /// all.newsgroups, against the forum stand-in serving tests/data.
    /// </summary>
    public class ProgramRun : IDisposable
    {
        static List<ServiceHost> service;
        public static string Data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        // Mono's WinForms runs every BackgroundWorker event on the thread that made the first
        // control in the process, so all runs, and every control a test makes, share this thread.
        static Control ui;
        static int loopsEnded;

        public static T OnUi<T>(Func<T> f)
        {
            lock (typeof(ProgramRun))
            {
                if (ui == null)
                {
                    ManualResetEvent ready = new ManualResetEvent(false);
                    Thread thread = new Thread(() =>
                    {
                        ui = new Control();
                        ui.CreateControl();
                        ready.Set();
                        while (true)
                        {
                            Application.Run();
                            loopsEnded++;
                        }
                    });
                    thread.IsBackground = true;
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    ready.WaitOne();
                }
            }
            return (T)ui.Invoke(f);
        }

        public Form1 Form;
        public int Port;

        public ProgramRun(int port, params string[] settings)
        {
            if (service == null)
                service = ForumsService.Start(Data);
            Port = port;
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "zalnoRa.tests." + Guid.NewGuid().ToString("N"))).FullName;
            File.Copy(Path.Combine(Data, "all.newsgroups"), "all.newsgroups");
            File.WriteAllLines(MySettings.SETTINGS_FILE, new[] { "IPAddress=127.0.0.1", "PortNumber=" + port }.Concat(settings));
            Form = OnUi(() => new Form1());
        }

        public T OnForm<T>(Func<T> f)
        {
            return (T)Form.Invoke(f);
        }

        public string[] Status
        {
            get { return OnForm(() => Form.lbStatus.Items.Cast<string>().ToArray()); }
        }

        public void Click(string button)
        {
            OnForm(() => { ((Button)Form.Controls[button]).PerformClick(); return 0; });
        }

        public void SignIn(bool signedIn)
        {
            if (Form1.LiveId.LoginReady() != signedIn)
                Click("btnLogin");
            Assert.Equal(signedIn, Form1.LiveId.LoginReady());
        }

        /// <summary>
        /// Puts the settings that tests change back to those of the settings file.
        /// </summary>
        public void ResetSettings()
        {
            MySettings fresh = MySettings.Load();
            foreach (FieldInfo f in typeof(MySettings).GetFields().Where(f => !f.IsLiteral))
                f.SetValue(Form.mySettings, f.GetValue(fresh));
        }

        public static bool WaitFor(Func<bool> condition, int ms = 20000)
        {
            for (int waited = 0; !condition(); waited += 50)
            {
                if (waited > ms)
                    return false;
                Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Closes the window; true when Application.Run has ended.
        /// </summary>
        public bool Close()
        {
            int ended = loopsEnded;
            Form.BeginInvoke(new Action(Form.Close));
            return WaitFor(() => loopsEnded > ended);
        }

        public void Dispose()
        {
            if (!Form.IsDisposed)
                Close();
        }
    }

    public class ProgramFixture : ProgramRun
    {
        public ProgramFixture() : base(11932)
        {
        }
    }

    [CollectionDefinition("program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// A newsreader's side of one NNTP session.
    /// </summary>
    public class Nntp : IDisposable
    {
        public TcpClient Tcp;
        StreamReader reader;
        public string Greeting;

        public Nntp(int port)
        {
            Assert.True(ProgramRun.WaitFor(() =>
            {
                try { Tcp = new TcpClient("127.0.0.1", port); return true; }
                catch (SocketException) { return false; }
            }), "no server on port " + port);
            Tcp.ReceiveTimeout = 30000;
            reader = new StreamReader(Tcp.GetStream(), Encoding.ASCII);
            Greeting = reader.ReadLine();
        }

        public void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            Tcp.GetStream().Write(bytes, 0, bytes.Length);
        }

        public string ReadLine()
        {
            return reader.ReadLine();
        }

        /// <summary>
        /// Sends a command and returns the first line of the answer.
        /// </summary>
        public string Send(string command)
        {
            Write(command + "\r\n");
            return reader.ReadLine();
        }

        /// <summary>
        /// The lines of a multi-line answer, up to the "." line.
        /// </summary>
        public List<string> Lines()
        {
            List<string> lines = new List<string>();
            for (string s = reader.ReadLine(); s != "."; s = reader.ReadLine())
            {
                Assert.NotNull(s);
                lines.Add(s);
            }
            return lines;
        }

        /// <summary>
        /// Posts an article; returns the answer to it.
        /// </summary>
        public string Post(string article)
        {
            Assert.StartsWith("340", Send("POST"));
            Write(article + "\r\n.\r\n");
            return reader.ReadLine();
        }

        public void Dispose()
        {
            Tcp.Close();
        }
    }
}
