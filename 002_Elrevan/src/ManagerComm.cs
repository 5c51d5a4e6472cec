/*
 * Exchanges text messages with a manager over TCP. It listens on this workstation's address at
 * port 700 plus the workstation index, and it sends replies by opening a new connection to the
 * manager's address and port for each message. Each listening round runs on its own thread,
 * accepts one connection, parses the first non-empty line into MessageData and then stops the
 * listener. Progress shows in mode, InputFlag and ModeChangeFlag, which the listener thread sets
 * for other code to poll, and WaitForNewMessage starts the next round.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Elrevan
{
    class ManagerComm
    {
        TcpListener _server;
        Thread t;
        /// <summary>
        /// Written only through ChangeMode, so every change also raises ModeChangeFlag.
        /// </summary>
        public ServerMode mode;

        public IPAddress IpAddressWs;
        public int PortNumWs;

        private IPAddress IpAddressMan;
        private int PortNumMan;

        public bool InputFlag;
        public bool ModeChangeFlag;
        /// <summary>
        /// Makes the Start mode and its 250 ms pause happen on the first StartListenThread call
        /// only.
        /// </summary>
        private bool FirstTimeListen;
        public bool ManagerConnectionFlag;
        private bool LoggerFlag;

        public RecivedMessage MessageData;

        private string[] subs;
        private string[] data;
        
        public ManagerComm(string NewIpMan, int NewPortMan, int WorkstationIndex, string WsIpFromIni = "")
        {
            ChangeMode(ServerMode.Off);    
            string strHostName = Dns.GetHostName();
            Console.WriteLine("Local Machine's Host Name: " + strHostName);

            IPHostEntry ipHostEntry = Dns.GetHostEntry(strHostName);
            IPAddress[] ipHostAddress = ipHostEntry.AddressList;

            // An address given in the ini string wins; otherwise the first host address whose text
            // has four dot-separated parts, an IPv4 address, is used, and if none has, IpAddressWs
            // stays null from the failed TryParse.
            if (!IPAddress.TryParse(WsIpFromIni, out IpAddressWs))
            {
                for (int i = 0; i < ipHostAddress.Count();i++)
                {
                    
                    var ip = ipHostAddress[i].ToString();
                    var ipComponents = ip.Split('.');

                    if (ipComponents.Count() == 4)
                    {
                        IpAddressWs = ipHostAddress[i];
                        break;
                    }
                }
            }
            // Workstation 3, for example, listens on port 703.
            PortNumWs = 700 + WorkstationIndex;
            // Parse throws FormatException for a malformed manager address before any listener
            // starts.
            IpAddressMan = IPAddress.Parse(NewIpMan);
            PortNumMan = NewPortMan;



            StartListenThread();

        }

        public void WaitForNewMessage()
        {
            // Each round stops its own listener, so a fresh thread and TcpListener are needed for
            // the next message.
            ChangeMode(ServerMode.Off);
            StartListenThread();
        }

        public void StartListenThread()
        {
            if (!FirstTimeListen)
            {
                FirstTimeListen = true;
                ChangeMode(ServerMode.Start);
                System.Threading.Thread.Sleep(250);
            }
            // Each call starts a new thread that binds the same address and port; while an earlier
            // round is still listening, the new round's Start raises SocketException and sets
            // Error.
            t = new Thread(startListner);
            t.Start();
        }

        #region Using TCP Comm


        public void CloseListener()
        {
            // Stopping the listener while a round waits in AcceptTcpClient makes that call throw
            // SocketException, so the round ends in Error mode.
            _server.Stop();
        }

        /// <summary>
        /// Mode moves Waiting -&gt; WaitForReOpen after one message or when the manager closes or
        /// resets the connection, or to Error on a SocketException. ModeChangeFlag and InputFlag
        /// are raised for polling code and are never cleared here.
        /// </summary>
        public void startListner(object obj)
        {
            TcpClient client = null;
            try
            {
                _server = new TcpListener(IpAddressWs, PortNumWs);
                _server.Start();

                // Waiting is set only after Start succeeds, so a poller that sees Waiting knows
                // the port is bound.
                ChangeMode(ServerMode.Waiting);
                System.Threading.Thread.Sleep(250);

                //---incoming client connected---
                client = _server.AcceptTcpClient();


                //---get the incoming data through a network stream---
                StreamReader reader = new StreamReader(client.GetStream(), Encoding.ASCII);

                bool FinishedFlag = true;
                string data = null;
                while (FinishedFlag)
                {
                    data = reader.ReadLine();
                    // Empty lines are skipped as keep-alives. The first non-empty line, or the
                    // manager closing the connection, ends the session.
                    if (data == null)
                        break;
                    if (data !="") // if not a ping
                    {
                        MessageData = ParseMessage(data);
                        // MessageData is assigned before InputFlag is raised, so a poller that
                        // sees the flag finds the parsed message already in place.
                        InputFlag = true;
                        FinishedFlag = false;
                        ManagerConnectionFlag = true;   // at least once a manager connected

                        if (LoggerFlag) // Manager - Workstation message Logs
                        {
                            // The log file is opened for appending in the process's working
                            // directory and gets one raw line per message.
                            using (StreamWriter w = File.AppendText("Vf-Man_MessageLogger.txt"))
                            {
                                w.WriteLine( data);
                            }
                        }
                    }
                }
                reader.Close();
                client.Close();
                _server.Stop();
                ChangeMode(ServerMode.WaitForReOpen);
            }

            catch (SocketException)
            {
                ChangeMode(ServerMode.Error);
            }
            catch (IOException) // the manager reset the connection
            {
                client.Close();
                _server.Stop();
                ChangeMode(ServerMode.WaitForReOpen);
            }
        }

        public bool SendMessage(string textToSend)
        {
            try
            {
                // A fresh connection is opened per message, and the text is sent as ASCII exactly
                // as given, with no terminator added, before the connection closes; only
                // SocketException is turned into false.
                TcpClient tc = new TcpClient(IpAddressMan.ToString(), PortNumMan);
                NetworkStream nws = tc.GetStream();

                var bytesToSend = Encoding.ASCII.GetBytes(textToSend);

                nws.Write(bytesToSend, 0, bytesToSend.Length);
                tc.Close();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private RecivedMessage ParseMessage(string InputString)
        {
            RecivedMessage returnData = new RecivedMessage();
            returnData.FullString = InputString;
            subs = InputString.Split('/');
      
            foreach (string subset in subs)
            {      
                if (subset.Contains("sch"))
                {
                    data = subset.Split(' ');
                    int senderPort;
                    if (data.Length == 2 && int.TryParse(data[1], out senderPort))
                    {
                        returnData.SenderPortNum = senderPort;
                    }
                }
                if (subset.Contains("sip"))
                {
                    data = subset.Split(' ');
                    if (data.Length == 2)
                    {
                        returnData.SenderIpAdd = data[1];
                    }
                }
                if (subset.Contains("sname"))
                {
                    data = subset.Split(' ');
                    if (data.Length == 2)
                    {
                        returnData.SenderName = data[1];
                    }
                }
                if (subset.Contains("idwm"))
                {
                    data = subset.Split(' ');
                    int taskId;
                    if (data.Length == 2 && int.TryParse(data[1], out taskId))
                    {
                        returnData.TaskId = taskId;
                    }
                }
                if (subset.Contains("on"))
                {
                    data = subset.Split(' ');
                    int senderIndex;
                    if (data.Length == 2 && int.TryParse(data[1], out senderIndex))
                    {
                        returnData.SenderIndex = senderIndex;
                    }
                }

                // The message text is everything after the first "mess" in the whole input plus
                // one separator character, so later '/' segments stay in it: "idwm 7/mess a/b"
                // gives "a/b". A bare "mess" at the end fails the length check and leaves Message
                // unset.
                if (subset.Contains("mess"))
                {
                    int mIndex = InputString.IndexOf("mess");
                    if (mIndex >= 0 && mIndex + 5 <= InputString.Length)
                    {
                        returnData.Message = InputString.Substring(mIndex + 5);
                    }
                }
            }
            return returnData;
        }

         
        #endregion

        #region Servers Functions
        private void ChangeMode(ServerMode NewMode)
        {
            mode = NewMode;
            ModeChangeFlag = true;
        }
        #endregion
    }
}
