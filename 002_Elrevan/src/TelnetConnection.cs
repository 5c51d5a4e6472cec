/*
 * Wraps a TCP connection for a line-based Telnet login and command exchange, sending ASCII and
 * reading whatever bytes have arrived. Reads are timed rather than delimited: Read keeps
 * collecting until a 100 ms pause brings nothing new, so callers wait before reading to let a
 * reply arrive.
 */
using System;
using System.Net.Sockets;
using System.Linq;
using System.Text;
using System.Windows;





namespace Elrevan
{
    class TelnetConnection
    {
        TcpClient tcpSocket;
        private int TimeOutMs = 100;

        public void Close()
        {
            this.tcpSocket.Close();
        }

        public TelnetConnection(string Hostname, int Port)
        {
            try
            {
                tcpSocket = new TcpClient(Hostname, Port);
                
            }
            catch (Exception)
            {
                // A failed connect shows an error box and ends the whole process with exit code 0,
                // so callers never get an unconnected instance back.
                System.Windows.MessageBox.Show(Elrevan.Properties.Resources.ErrorTelNetComm, Elrevan.Properties.Resources.AppName);
                System.Environment.Exit(0);
            }
        }

        /// <summary>
        /// Expects "User:", then "Password:", then "User Logged In", each in the reply read after
        /// the previous write; any mismatch returns false and leaves the socket open.
        /// </summary>
        public bool Login(string Username, string Password)
        {
                string s = Read();

             // Enter Username
                if (!s.Contains("User:"))
                    return false;

                WriteLine(Username+"\r");
                s = Read();

             // Enter Password
                if (!s.Contains("Password:"))
                    return false;

                WriteLine(Password + "\r");
                s = Read();

             // Log In- Check
                if (s.Contains("User Logged In"))
                    return true;
                return false;
        }

        public void WriteLine(string cmd)
        {
            Write(cmd + "\n");
        }

        public void Write(string cmd)
        {
            if (!tcpSocket.Connected) return;

            byte[] buf = System.Text.Encoding.ASCII.GetBytes(cmd.Replace("\0xFF", "\0xFF\0xFF"));
            tcpSocket.GetStream().Write(buf, 0, buf.Length);
        }

        public string Read()
        {
            if (!tcpSocket.Connected) return null;
            StringBuilder sb = new StringBuilder();
            
            do
            {
                // Each byte is cast straight to a char; the outer loop sleeps 100 ms and repeats
                // only if more bytes came in meanwhile, so an empty string means nothing arrived
                // in that window.
                while (tcpSocket.Available > 0)
                {
                    int i = tcpSocket.GetStream().ReadByte();
                    sb.Append((char)i);
                }
                System.Threading.Thread.Sleep(TimeOutMs);
            } while (tcpSocket.Available > 0);

            return sb.ToString();
        }

        public bool IsConnected
        {
            get { return tcpSocket.Connected; }
        }


    }


}
