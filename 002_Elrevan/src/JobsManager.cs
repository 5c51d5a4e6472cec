/*
 * Builds the list of job files stored on the camera by reading its FTP directory listing through
 * the CameraConnection held in ConnectionClass, which must be set before FindAllJobsOnTheCamera is
 * called. A file counts as a job when its name ends in "job" or "JOB" and starts with a number
 * from 1 to 999, which GetJobIdFromName parses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;


namespace Elrevan
{
    class JobsManager
    {

        private List<string> CamerasJobsList;
        public CameraConnection ConnectionClass;


        public JobsManager()
        {
            CamerasJobsList = new List<string>();
        }


        public List<string> FindAllJobsOnTheCamera()
        {
            if (!ConnectionClass.ConnectionStatus)
                return new List<string>();

            // FTP session //
            try
            {
                // If the request or login fails before the listing is read, the reset below is
                // skipped and the previous list is returned after the message box.
                var requestDir = (FtpWebRequest)WebRequest.Create(ConnectionClass.FtpAddress);
                requestDir.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
                requestDir.Credentials = new NetworkCredential(ConnectionClass.ftpUsername, ConnectionClass.ftpPassword);

                using (var response = (FtpWebResponse)requestDir.GetResponse())
                {
                    Stream responseStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(responseStream);

                    string line;
                    string[] curLineDetails;
                    string FileName = "";

                    CamerasJobsList = new List<string>();
                    while ((line = reader.ReadLine()) != null)
                    {

                        curLineDetails = line.Split(' ');

                        // The name is taken as the last space-separated field of the detail line,
                        // so a name containing spaces keeps only its final word.
                        FileName = curLineDetails[curLineDetails.Count() - 1];

                        // Only the exact suffixes "job" and "JOB" match; "Job" is skipped.
                        if (FileName.Length >= 3 && ((FileName.Substring(FileName.Length - 3) == "job") || (FileName.Substring(FileName.Length - 3) == "JOB")))
                        {
                             int JobInx = GetJobIdFromName(FileName);
                            if (JobInx >= 1 && JobInx <= 999)
                            {
                                CamerasJobsList.Add(FileName);
                            }
                        }
                    }
                }
            }

            catch (Exception)
            {
                System.Windows.MessageBox.Show(Elrevan.Properties.Resources.JobsServerException, Elrevan.Properties.Resources.AppName);
            }
            return CamerasJobsList;

        }

        public int GetJobIdFromName(string JobName)
        {
            // Reads only the leading digits: "012_weld.job" gives 0, then 1, then 12, and stops at
            // '_', returning 12; a name that does not start with a digit returns -1.
            int num = -1;
            bool endOfNumber = false;
            int cnt = 0;
            while (!endOfNumber && cnt < JobName.Length)
            {
                if (Char.IsDigit(JobName[cnt]))
                {
                    if (cnt ==0) num = 0;
                    num = num * 10 + (JobName[cnt] - '0');
                }
                else
                {
                    endOfNumber = true;
                }
                cnt++;
            }
            return num;
        }
       
    }
}
