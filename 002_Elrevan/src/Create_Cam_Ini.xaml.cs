/*
 * Dialog for editing the camera's IP address and port held in an ini file. It is built around an
 * IniFileInterface that the caller passes in, and it fills the text boxes from that file if the
 * file exists. Load copies values from another ini file into the boxes without writing anything.
 * Save checks both boxes and writes them back to the passed-in file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace Elrevan
{
    /// <summary>
    /// Interaction logic for Create_Cam_Ini.xaml
    /// </summary>
    public partial class Create_Cam_Ini : Window
    {
        public IniFileInterface CamIniFile;

        public Create_Cam_Ini()
        {
        }
        /// <summary>
        /// The text boxes are filled only when the file exists. Otherwise they keep the defaults
        /// from the XAML.
        /// </summary>
        public Create_Cam_Ini(IniFileInterface camIniFile)
        {
            InitializeComponent();
            CamIniFile = camIniFile;
            if (CamIniFile.FileExist())
            {
                tb_IP.Text = CamIniFile.Read("IpCamera");
                tb_Port.Text = CamIniFile.Read("PortCamera");
            }
            this.Title = Properties.Resources.TitleCreateMapIni;

        }

        private void btn_SaveDataToIniFile_Click(object sender, RoutedEventArgs e)
        {
            int portNumber;

            // A port that fails to parse and an address or port that fails the checks both show
            // the same error message, and the dialog stays open.
            if (int.TryParse(tb_Port.Text, out portNumber))
            {
                // The accepted port range is 0 to 64534 plus 1000, that is 0 through 65534,
                // because the comparison is strictly less than 65535.
                if (CheckIfStringIsIP(tb_IP.Text) && portNumber >= 0 && portNumber < 65535)
                {
                    // Each key is deleted before it is written, so the file ends up with one fresh
                    // entry per key. Setting DialogResult to true then closes a modally shown
                    // dialog and reports success to the caller.
                    CamIniFile.DeleteKey("IpCamera");
                    CamIniFile.DeleteKey("PortCamera");
                    CamIniFile.Write("IpCamera", tb_IP.Text);
                    CamIniFile.Write("PortCamera", tb_Port.Text);
                    this.DialogResult = true;
                }
                else
                {
                    MessageBox.Show(Properties.Resources.ErrorCommData, Properties.Resources.AppName);
                }
            }
            else
            {
                MessageBox.Show(Properties.Resources.ErrorCommData, Properties.Resources.AppName);

            }
        }

        private void btn_LoadIniFile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog diaLoadFile = new OpenFileDialog();
            diaLoadFile.Multiselect = false;
            diaLoadFile.DefaultExt = ".ini"; // Default file extension
            diaLoadFile.Filter = "Ini files (.ini)|*.ini"; // Filter files by extension
            diaLoadFile.InitialDirectory = System.IO.Directory.GetCurrentDirectory();
            if (diaLoadFile.ShowDialog() == true)
            {
                string fullPath = diaLoadFile.FileName;
                // The file that was picked is only read into the text boxes. CamIniFile is
                // untouched until Save succeeds, so cancelling keeps the original file as it was.
                IniFileInterface tmpIniFile = new IniFileInterface(fullPath);
                if (tmpIniFile.FileExist())
                {
                    tb_IP.Text = tmpIniFile.Read("IpCamera");
                    tb_Port.Text = tmpIniFile.Read("PortCamera");
                }

            }
        } // end Function

        private bool CheckIfStringIsIP(string Text)
        {
            string[] ipParts;
            int partValue = 0;
            ipParts = Text.Split('.');
            if (ipParts.Count() == 4)
            {
                foreach (string part in ipParts)
                {
                    if (int.TryParse(part, out partValue))
                    {
                        if (partValue >= 0 && partValue <= 255)
                        {
                            continue;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                return true;
            }
            else
            {
                return false;
            }

        }

        private void win_CreateCameraIniFile_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

    } // end class
}
