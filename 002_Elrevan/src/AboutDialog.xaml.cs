/*
 * About window that shows the executing assembly's version number and closes when its close button
 * is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Reflection;

namespace Elrevan
{
    /// <summary>
    /// Interaction logic for AboutDialog.xaml
    /// </summary>
    public partial class AboutDialog : Window
    {
        public AboutDialog()
        {
            InitializeComponent();

            // SET APP VERSION.
            string _Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            lblVerNum.Content = "Version - " + _Version;
        }

        #region "FORM BUTTONS"
        private void btnCloseAbout_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion

    }

}
