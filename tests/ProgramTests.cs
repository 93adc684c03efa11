using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using zalnoRa.msforums;
using Xunit;

namespace zalnoRa.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsStatusServesClientsAndEndsOnClose()
        {
            using (ProgramRun run = new ProgramRun(11931, "IdleTimeoutMins=5"))
            {
                Assert.True(ProgramRun.WaitFor(() => run.Status.Length == 3));
                Assert.Equal(new[] { "* Starting NNTP Server: 127.0.0.1:11931", "- Idle Timeout enabled: 5 mins", "- Waiting for clients" }, run.Status);
                Assert.Equal(new[] { "wshttp", "wshttp_answers" }, Constants.msForums.Providers.Select(p => p.ServiceName));
                Assert.Same(Form1.LiveId, Constants.msForums.LiveId);
                using (Nntp nntp = new Nntp(run.Port))
                {
                    Assert.Equal("200 " + Form1.COPYRIGHT_ZALNORA + " - " + Form1.PRODUCT_VERSION + " NNTP Server Ready", nntp.Greeting);
                    Assert.True(ProgramRun.WaitFor(() => run.OnForm(() => run.Form.txtConnectsCurrent.Text) == "1"));
                    Assert.Equal("100 help text follows", nntp.Send("HELP"));
                    Assert.Contains("XOVER", nntp.Lines());
                    Assert.Equal("205 closing connection - goodbye!", nntp.Send("QUIT"));
                    Assert.Null(nntp.ReadLine());
                }
                Assert.True(ProgramRun.WaitFor(() => run.OnForm(() => run.Form.txtConnectsCurrent.Text) == "0"));
                Assert.Equal("1", run.OnForm(() => run.Form.txtConnectsTotal.Text));
                Assert.Contains(run.Status, s => s.StartsWith("* [SID: 1] client started: 127.0.0.1:"));
                Assert.Contains("* [SID: 1] Disconnecting", run.Status);

                Assert.True(run.Close(), "Application.Run did not end");
                Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", run.Port));
            }
        }
    }

    [Collection("program")]
    public class SessionTests
    {
        ProgramFixture fx;

        public SessionTests(ProgramFixture fixture)
        {
            fx = fixture;
            fx.ResetSettings();
        }

        [Fact]
        public void LoginButtonSignsInAndOut()
        {
            const string refused = "400 Microsoft Live ID Authentication Required";
            fx.SignIn(false);
            using (Nntp nntp = new Nntp(fx.Port))
            {
                Assert.Equal(refused, nntp.Send("LIST"));
                Assert.Equal(refused, nntp.Send("GROUP devforums.en-US.general"));
                Assert.Equal(refused, nntp.Send("NEWGROUPS 20250101 000000"));
                Assert.Equal(refused, nntp.Send("SLAVE"));

                fx.Click("btnLogin");
                Assert.Equal("Logout", fx.OnForm(() => fx.Form.Controls["btnLogin"].Text));
                Assert.Equal(Environment.UserName, Form1.LiveId.UserName);
                Assert.Equal("215 list of newsgroups follows", nntp.Send("LIST"));
                nntp.Lines();

                fx.Click("btnLogin");
                Assert.Equal("Login", fx.OnForm(() => fx.Form.Controls["btnLogin"].Text));
                Assert.Equal(refused, nntp.Send("LIST"));
            }
        }
    }
}
