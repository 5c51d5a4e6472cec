/*
 * Tracks whether a camera is reachable and what mode it is in, and talks to it over three
 * channels: ICMP ping, a raw TCP port and a Telnet session on port 23. CheckConnection sets
 * ConnectionStatus, and every other method returns early while it is false, so CheckConnection
 * must be called first. SetCameraMode and SetWorkingJob share one Telnet connection that is opened
 * and logged in on first use. CameraMode changes only when the camera's reply to a mode command
 * contains "1". FtpAddress and the FTP credentials are public so other code can list the camera's
 * files.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;


namespace Elrevan
{
    class CameraConnection
    {
        /// <summary>
        /// Set only by CheckConnection, so a true value stays until the next ping replaces it.
        /// </summary>
        public bool ConnectionStatus;
        /// <summary>
        /// Set when login succeeds; after a failed login, the next Telnet call opens a new
        /// connection and tries again.
        /// </summary>
        public bool TelnetConnected;
        private string IPadd;
        public string FtpAddress;
        private int CameraPort;
        private TelnetConnection tc;
        /// <summary>
        /// Changed only by SetCameraMode; ConnectTocameraPort refuses to run unless this is Online.
        /// </summary>
        public CameraMode CameraMode;
        public string ftpUsername = "admin";
        public string ftpPassword = "";
        private string telnetUsername = "admin";
        private string telnetPassword = "";
        


        public CameraConnection(string NewIpAdd, int  NewPortNum)

        {
            IPadd = NewIpAdd;
            this.CameraPort = NewPortNum;
            FtpAddress = "ftp://" + IPadd;
        }
        
        public Boolean CheckConnection()
        {
          Ping pingclass = new Ping();
          PingReply reply = pingclass.Send(IPadd);
        
            if (reply.Status == IPStatus.Success)
            {
                ConnectionStatus = true;
            }
            else
            {
                ConnectionStatus = false;
            }
          return ConnectionStatus;
        }

        public string ConnectTocameraPort()
        {
            if(!ConnectionStatus)
            {
                return "Camera isn't connected";
            }
            if (CameraMode != CameraMode.Online)
            {
                return "Set camera mode to online";
            }
            string Res = "";
            TcpClient client = null;
           try
            {
                   client = new TcpClient(IPadd, CameraPort);

                   NetworkStream stream = client.GetStream();
                   // Reads one chunk of at most 256 bytes, whatever arrives first; a silent port
                   // times out after 5 seconds with IOException, which becomes "PortErr".
                   stream.ReadTimeout = 5000;

                   Byte[] data = new Byte[256];
                   int count = stream.Read(data, 0, data.Length);

                   // Translate data
                   Res = System.Text.Encoding.ASCII.GetString(data, 0, count);

                   stream.Close();
                   client.Close();
            }
            catch (System.IO.IOException)
            {
                client.Close();
                return "PortErr";
            }
            catch (SocketException) // the connection was refused or failed
            {
                // Thrown by the TcpClient constructor when the connect fails, so client is still
                // null here and nothing is closed.
                return "PortErr";
            }
            return Res;
        }

        public string SetCameraMode(int Set=-1)
        {
            if (!ConnectionStatus)
                return "";
            string LineRead = "";
            if (!TelnetConnected)
            {

                // The 500 ms pause gives the camera time to send its login prompt before Login
                // reads it.
                tc = new TelnetConnection(IPadd, 23);
                System.Threading.Thread.Sleep(500);
                TelnetConnected = tc.Login(telnetUsername, telnetPassword);
            }
            if (TelnetConnected)
            {  
                // The offline branch is tested first, so Set 1 or an Online mode sends SO0, and
                // only otherwise do Set 2 or an offline mode send SO1; with the default Set of -1
                // the call toggles between Online and offline.
                if (CameraMode == CameraMode.Online || Set==1) // Set to offline
                {

                    tc.WriteLine("SO0\r");
                    
                    // WriteLine appends "\n", so the camera receives "SO0\r\n"; the 300 ms wait
                    // lets the reply arrive before the single Read.
                    System.Threading.Thread.Sleep(300);
                    LineRead = tc.Read();
                    if(LineRead.Contains("1"))
                    {
                        CameraMode = CameraMode.offline;
                        return LineRead;
                    }
                }
                else if (CameraMode == CameraMode.offline || Set ==2)// Set to online
                {

                    tc.WriteLine("SO1\r");
                    
                    System.Threading.Thread.Sleep(300);
                    LineRead = tc.Read();
                    if(LineRead.Contains("1"))
                    {
                        CameraMode = CameraMode.Online;
                        return LineRead;
                    }
                }
            }
            return LineRead;
        }

        public string SetWorkingJob(int JobIndex)
        {
            string LineRead = "";
            if (!ConnectionStatus)
                return "";
                        
            if (!TelnetConnected)
            {
                
                tc = new TelnetConnection(IPadd, 23);
                System.Threading.Thread.Sleep(500);
                TelnetConnected = tc.Login(telnetUsername, telnetPassword);
            }
            if (TelnetConnected)
            {
                // For JobIndex 5 the command is "SJ5\r", which goes out as "SJ5\r\n" after
                // WriteLine.
                string cmd = "SJ" + JobIndex.ToString() + '\r';

                tc.WriteLine(cmd);

                // The reply is polled once a second, up to 25 times, stopping at the first
                // non-empty read; that text is returned whether or not it contains "1".
                int t = 25;
                while (t-- > 0 && LineRead == "")
                {
                    System.Threading.Thread.Sleep(1000);
                    LineRead = tc.Read();
                }
                if (LineRead.Contains("1"))
                {
                    return LineRead;
                }
            }
            return LineRead;
        }
    }
}
