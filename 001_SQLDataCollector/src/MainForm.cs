/*
 * Records one usage event per run and stores it in a MySQL table. The constructor joins the
 * command-line arguments, splits them on '&' and passes up to five fields to SendFullData.
 * SendFullData adds the local date and time, the public IP, a MAC address and the Windows version,
 * builds a parameterized INSERT and runs it, and then the form closes. EntryNames is filled once,
 * while Values is rebuilt on each call; the two lists must stay in the same order because values
 * are bound to columns by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using MySql.Data.MySqlClient;
using System.Data;
using Microsoft.Win32;

namespace SQLDataCollector
{
    public partial class MainForm : Form
    {

        string ServerIP = "analytics.example";
        string UserId = "monitor";
        string Password = "<password>";
        string DatabaseName = "swanalytics";
        string TableName = "swAnalyticsTable";

        List<string> EntryNames = new List<string>();
        List<string> Values = new List<string>();
        string OutputText = "";

        /// <summary>
        /// Stops a second SendFullData call from appending the ten column names again.
        /// </summary>
        bool FirstTimeFlag = true;

        public MainForm(string[] arguments)
        {
            InitializeComponent();

            // arguments[0] is never used, because joining starts at index 1.
            if (arguments.Count() > 1)
            {
                int j;
                string joinedArguments = ""; 
                string[] parts; 
                // Example: arguments {"x","&App&Save","&v2"} join to "x &App&Save &v2 " and split
                // into ["x ","App","Save ","v2 "]. parts[0] is dropped, so the call is
                // SendFullData("App","Save ","v2 ","",""), and the trailing spaces are kept.
                for (j = 1; j < arguments.Count(); j++) { joinedArguments = joinedArguments + arguments[j] + " "; }
                parts = joinedArguments.Split('&');

                // Fields that are absent are passed as "". The branches test from the largest
                // count down, so only the first match runs.
                if (parts.Count() > 5) { SendFullData(parts[1], parts[2], parts[3], parts[4], parts[5]);}
                 else if (parts.Count() > 4) { SendFullData(parts[1], parts[2], parts[3], parts[4], "");} 
                 else if (parts.Count() > 3) { SendFullData(parts[1], parts[2], parts[3], "", "");} 
                 else if (parts.Count() > 2) { SendFullData(parts[1], parts[2], "", "", "");}
                 else if (parts.Count() > 1) { SendFullData(parts[1], "", "", "", "");} 
            }
            // Runs in the constructor, so the form closes before it is ever shown, whatever
            // SendFullData returns.
            Close();
        }


        int SendFullData(string AppName, string Function, string Data, string AppVersion, string LicenseType)
        {
            if (FirstTimeFlag)
            {
                // Add all column names
                EntryNames.Add("Date");
                EntryNames.Add("Time");
                EntryNames.Add("IPaddress");
                EntryNames.Add("UsersMacAdd");
                EntryNames.Add("WindowsVersion");
                EntryNames.Add("AppName");
                EntryNames.Add("AppVersion");
                EntryNames.Add("Function");
                EntryNames.Add("AdditionalData");
                EntryNames.Add("LicenseType");
                FirstTimeFlag = false;
            }
            Values = new List<string>();

            // get date and time
            DateTime now = DateTime.Now;
            // Parts are not zero-padded. Month 3 and day 5 give "-3-5", and 9:04:07 gives
            // "9:4:7.000000".
            string dateanswer = now.Year + "-" + now.Month + "-" + now.Day;
            string timeanswer = now.Hour + ":" + now.Minute + ":" + now.Second + ".000000";
            Values.Add(dateanswer); Values.Add(timeanswer);

            //Get IP address number
            string IpAddressNum = "0.0.0.0";
            try { IpAddressNum = (new WebClient()).DownloadString("https://api.ipify.org"); Values.Add(IpAddressNum); } catch (Exception) { Values.Add(IpAddressNum); } 

            //Get MAC address
            string NetworkMAC = (from nic in NetworkInterface.GetAllNetworkInterfaces()
                                 where (((nic.OperationalStatus == OperationalStatus.Up) &&
                                 (nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)))
                                 select nic.GetPhysicalAddress().ToString()).FirstOrDefault();
            Values.Add(NetworkMAC);
            
            //Get the Windows version
            Values.Add(GetWindowsVersion());

            //Account for less information
            if (AppName == "") { Values.Add(""); } 
            else { Values.Add(AppName); }
            // The order here is AppName, AppVersion, Function, Data, LicenseType, which matches
            // EntryNames and not the order of the parameters. Data is stored in AdditionalData.
            if (AppVersion == "") { Values.Add(""); }
            else { Values.Add(AppVersion); }
            if (Function == "") { Values.Add(""); }
            else { Values.Add(Function); }
            if (Data == "") { Values.Add(""); }
            else { Values.Add(Data); }
            if (LicenseType == "") { Values.Add(""); }
            else { Values.Add(LicenseType); }

            OutputText = "Insert into " + TableName + " (";
            for (int i = 0; i < EntryNames.Count - 1; i++) { OutputText = OutputText + EntryNames[i] + ","; }
            OutputText = OutputText + EntryNames[EntryNames.Count - 1] + ") values (";
            for (int i = 0; i < Values.Count - 1; i++) { OutputText = OutputText + "@value" + i + ","; }
            OutputText = OutputText + "@value" + (Values.Count - 1) + ")";

            string connectionString = "Server=" + ServerIP + ";Uid=" + UserId + ";pwd=" + Password + ";Database=" + DatabaseName + ";SslMode=Preferred";
            MySqlConnection cnn = new MySqlConnection(connectionString);
            // Return codes are -1 when the open fails, -2 when the insert fails, -3 and -4 when
            // cleanup fails, and 1 on success.
            if (cnn.State != System.Data.ConnectionState.Open) { try { cnn.Open(); } catch (Exception) { return -1; } }
            MySqlCommand cmd1 = new MySqlCommand();
            cmd1.Connection = cnn;
            cmd1.CommandText = OutputText;
            for (int i = 0; i < Values.Count; i++) { cmd1.Parameters.AddWithValue("@value" + i, Values[i] ?? ""); }
            try { cmd1.ExecuteNonQuery(); } catch (MySqlException) { cmd1.Dispose(); cnn.Close(); return -2; }
            try { cmd1.Dispose(); } catch (MySqlException) { return -3; }
            if (cnn.State != System.Data.ConnectionState.Closed) { try { cnn.Close(); } catch (MySqlException) { return -4; } }
            return 1;
        }


        // Returns a string for a key from the registry
        public string HKLM_GetString(string path, string key)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(path);
                if (rk == null) return "";
                // GetValue returns null for a missing value, so callers can receive null as well
                // as "".
                return (string)rk.GetValue(key);
            }
            catch { return ""; }
        }

        //This is a way to retrieve the actual name of the version of Windows including all the service pack information.
        public string GetWindowsVersion()
        {
            string ProductName = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName");
            string CSDVersion = HKLM_GetString(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CSDVersion");

            // A missing ProductName arrives as null, which passes this test, so the result is " "
            // plus CSDVersion. "Else" is returned only when the key is absent or the read threw.
            if (ProductName != "") return (ProductName + " " + CSDVersion);
            return "Else";
        }


    }
}
