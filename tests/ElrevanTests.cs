/*
 * Exercises the manager link, the camera link, job-id parsing and the INI file, using loopback
 * sockets and a temporary folder. The ManagerComm tests poll its mode and flags through WaitFor
 * rather than sleeping a fixed time. Each of those tests calls CloseListener in finally, so its
 * port is released even when an assertion fails. The camera and manager peers are TcpListeners on
 * ports the system assigns, and their numbers are read back from LocalEndpoint.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Elrevan;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The classes of 002_Elrevan that do not touch WPF, run under Mono. Each test listens on its
    /// own port, as the workstation index gives 700 + index.
    /// </summary>
    public class ElrevanTests
    {
        /// <summary>
        /// Polls up to 100 times at 50 ms, about five seconds. It then checks once more, so a
        /// condition that turns true on the last sleep still passes and one that never does fails
        /// the test.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void ManagerCommReceivesTheManagersMessage()
        {
            // The third argument, 41, gives the listening port 741 (700 + 41), which is asserted
            // before the test connects to it.
            ManagerComm comm = new ManagerComm("127.0.0.1", 0, 41, "127.0.0.1");
            try
            {
                Assert.Equal(741, comm.PortNumWs);
                // The test connects only once the mode shows Waiting, so the connection does not
                // race the listener start.
                WaitFor(() => comm.mode == ServerMode.Waiting);
                using (TcpClient manager = new TcpClient("127.0.0.1", 741))
                {
                    // Traced fields: "sname MANAGER" sets SenderName, "idwm 12" sets TaskId, "sch
                    // 5" sets SenderPortNum, "on 1" sets SenderIndex and "sip" sets SenderIpAdd.
                    // Message keeps everything after "mess ", including the closing "//". The
                    // leading newline does not disturb the parse.
                    byte[] line = Encoding.ASCII.GetBytes("\nVB //cs 3//on 1//idwm 12//sch 5//sip 127.0.0.1//sname MANAGER//mess INITIALIZE//\n");
                    manager.GetStream().Write(line, 0, line.Length);
                    // The flag is awaited while the connection is still open inside the using
                    // block.
                    WaitFor(() => comm.InputFlag);
                }
                Assert.Equal("MANAGER", comm.MessageData.SenderName);
                Assert.Equal(12, comm.MessageData.TaskId);
                Assert.Equal(5, comm.MessageData.SenderPortNum);
                Assert.Equal(1, comm.MessageData.SenderIndex);
                Assert.Equal("127.0.0.1", comm.MessageData.SenderIpAdd);
                Assert.Equal("INITIALIZE//", comm.MessageData.Message);
                // Once a message has been taken, the mode moves on to WaitForReOpen instead of
                // going straight back to Waiting.
                WaitFor(() => comm.mode == ServerMode.WaitForReOpen);
            }
            finally
            {
                comm.CloseListener();
            }
        }

        [Fact]
        public void ManagerCommListensAgainAfterAManagerLeavesWithoutAMessage()
        {
            ManagerComm comm = new ManagerComm("127.0.0.1", 0, 43, "127.0.0.1");
            try
            {
                // A manager that closes at once, then one that resets the connection mid-line.
                foreach (bool reset in new[] { false, true })
                {
                    WaitFor(() => comm.mode == ServerMode.Waiting);
                    using (TcpClient manager = new TcpClient("127.0.0.1", 743))
                    {
                        // "VB //cs 3" is nine characters. Writing 0 bytes gives a peer that sends
                        // nothing, and writing 9 gives a partial line with no newline.
                        manager.GetStream().Write(Encoding.ASCII.GetBytes("VB //cs 3"), 0, reset ? 9 : 0);
                        if (reset)
                            manager.LingerState = new LingerOption(true, 0);
                        manager.Client.Close();
                    }
                    // Both kinds of departure leave the mode in WaitForReOpen, and
                    // WaitForNewMessage is what returns it to Waiting for the next pass.
                    WaitFor(() => comm.mode == ServerMode.WaitForReOpen);
                    // As the driver's GUI timer does.
                    comm.WaitForNewMessage();
                }
                WaitFor(() => comm.mode == ServerMode.Waiting);
                using (TcpClient manager = new TcpClient("127.0.0.1", 743))
                {
                    // This line has no leading newline, and Message is still "QCR//fn 12//", taken
                    // after "mess ".
                    byte[] line = Encoding.ASCII.GetBytes("VB //sname MANAGER//mess QCR//fn 12//\n");
                    manager.GetStream().Write(line, 0, line.Length);
                    WaitFor(() => comm.InputFlag);
                }
                Assert.Equal("QCR//fn 12//", comm.MessageData.Message);
            }
            finally
            {
                comm.CloseListener();
            }
        }

        [Fact]
        public void ManagerCommSendsToTheManager()
        {
            TcpListener manager = new TcpListener(IPAddress.Loopback, 0);
            manager.Start();
            int port = ((IPEndPoint)manager.LocalEndpoint).Port;
            // The second argument is the port the manager listens on. Index 42 keeps this test's
            // own listener off ports 741 and 743.
            ManagerComm comm = new ManagerComm("127.0.0.1", port, 42, "127.0.0.1");
            try
            {
                WaitFor(() => comm.mode == ServerMode.Waiting);
                Assert.True(comm.SendMessage("VB //mess DEVICEISREADY//"));
                // One connection carries the text and is closed after it.
                using (TcpClient client = manager.AcceptTcpClient())
                {
                    client.GetStream().ReadTimeout = 5000;
                    // ReadToEnd returns only when the sender closes, so an exact match also shows
                    // the connection closed right after the text. ReadTimeout bounds the wait at
                    // five seconds.
                    Assert.Equal("VB //mess DEVICEISREADY//", new StreamReader(client.GetStream(), Encoding.ASCII).ReadToEnd());
                }
                // No second connection is waiting, so one send opened exactly one connection.
                Assert.False(manager.Pending());
                manager.Stop();
                // With the manager stopped, the send reports false rather than throwing.
                Assert.False(comm.SendMessage("VB //mess DEVICEISOFF//"));
            }
            finally
            {
                manager.Stop();
                comm.CloseListener();
            }
        }

        [Fact]
        public void CameraConnectionReadsTheResultPort()
        {
            TcpListener camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            int port = ((IPEndPoint)camera.LocalEndpoint).Port;
            // This thread plays the camera: it accepts one connection and writes the single byte
            // "1", which ConnectTocameraPort returns as its string.
            Thread answer = new Thread(() =>
            {
                using (TcpClient client = camera.AcceptTcpClient())
                    client.GetStream().Write(Encoding.ASCII.GetBytes("1"), 0, 1);
            });
            answer.Start();
            try
            {
                CameraConnection connection = new CameraConnection("127.0.0.1", port);
                Assert.True(connection.CheckConnection());
                connection.CameraMode = CameraMode.Online;
                Assert.Equal("1", connection.ConnectTocameraPort());
            }
            finally
            {
                // The join is bounded, so a thread still blocked in AcceptTcpClient cannot hang
                // the test.
                answer.Join(5000);
                camera.Stop();
            }
        }

        [Fact]
        public void CameraConnectionRefusesWithoutPingOrOnlineMode()
        {
            // Port 1 is never contacted here. Before CheckConnection the refusal concerns the
            // connection; after a successful check it concerns the mode, so the connection is
            // tested first.
            CameraConnection connection = new CameraConnection("127.0.0.1", 1);
            Assert.Equal("Camera isn't connected", connection.ConnectTocameraPort());
            Assert.True(connection.CheckConnection());
            Assert.Equal("Set camera mode to online", connection.ConnectTocameraPort());
        }

        [Fact]
        public void CameraConnectionGivesPortErrWhenTheResultPortFails()
        {
            // Port 1 answers the ping's address but refuses the connection.
            CameraConnection refused = new CameraConnection("127.0.0.1", 1);
            refused.CheckConnection();
            refused.CameraMode = CameraMode.Online;
            // A refused connection yields "PortErr".
            Assert.Equal("PortErr", refused.ConnectTocameraPort());


            // This listener is started but never accepts or writes, so a connection can be made
            // yet no result arrives. That case also yields "PortErr".
            TcpListener camera = new TcpListener(IPAddress.Loopback, 0);
            camera.Start();
            try
            {
                CameraConnection connection = new CameraConnection("127.0.0.1", ((IPEndPoint)camera.LocalEndpoint).Port);
                connection.CheckConnection();
                connection.CameraMode = CameraMode.Online;
                Assert.Equal("PortErr", connection.ConnectTocameraPort());
            }
            finally
            {
                camera.Stop();
            }
        }

        [Fact]
        public void JobIdIsTheLeadingNumberOfTheName()
        {
            JobsManager jobs = new JobsManager();
            // "045x" gives 45 because the leading zero is dropped and the reading stops at the
            // first non-digit. "part.job" has no leading digit, so it gives -1.
            Assert.Equal(45, jobs.GetJobIdFromName("045x"));
            Assert.Equal(-1, jobs.GetJobIdFromName("part.job"));
            // A QCR's "fn 12" gives a name made only of digits, and a missing fn gives "".
            Assert.Equal(12, jobs.GetJobIdFromName("12"));
            Assert.Equal(-1, jobs.GetJobIdFromName(""));
        }

        [Fact]
        public void IniFileWritesReadsAndDeletesKeys()
        {
            // A unique folder per run, removed with its contents in finally.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                IniFileInterface ini = new IniFileInterface(Path.Combine(dir, "map.ini"));
                Assert.False(ini.FileExist());
                // Before any write the file does not exist, and Read gives "".
                Assert.Equal("", ini.Read("RemoteIP", "COMMMANAGER"));

                ini.Write("RemoteIP", "127.0.0.1", "COMMMANAGER");
                ini.Write("RemotePort", "800", "COMMMANAGER");
                // With no section given, the key goes under the default section, so it stays apart
                // from COMMMANAGER, as the assertion on IpCamera under COMMMANAGER shows.
                ini.Write("IpCamera", "127.0.0.2");
                // Writing an existing key replaces 800 with 801 in place rather than adding a
                // second RemotePort line.
                ini.Write("RemotePort", "801", "COMMMANAGER");
                Assert.True(ini.FileExist());
                Assert.Equal("127.0.0.1", ini.Read("RemoteIP", "COMMMANAGER"));
                Assert.Equal("801", ini.Read("RemotePort", "COMMMANAGER"));
                Assert.Equal("127.0.0.2", ini.Read("IpCamera"));
                Assert.Equal("", ini.Read("IpCamera", "COMMMANAGER"));
                Assert.Equal("", ini.Read("PortCamera"));

                ini.DeleteKey("RemoteIP", "COMMMANAGER");
                Assert.Equal("", ini.Read("RemoteIP", "COMMMANAGER"));
                // A fresh instance reads straight from disk. This shows the writes were saved and
                // DeleteKey removed only RemoteIP.
                Assert.Equal("801", new IniFileInterface(Path.Combine(dir, "map.ini")).Read("RemotePort", "COMMMANAGER"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
