using SignsCommon;
using System;
using System.IO;
using System.Windows;

namespace APP.PeltelinSigns.Forms
{
    /// <summary>
    /// Asks for a saved assembly file; path stays empty unless OK is pressed.
    /// </summary>
    public partial class OpenAssembly : Window
    {
        public string path = string.Empty;

        public OpenAssembly()
        {
            InitializeComponent();
        }

        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
                dialog.Filter = "Assembly files (*.xml)|*.xml|All files (*.*)|*.*";
                // The browse folder setting is where assembly files are looked for first.
                if (Directory.Exists(Dralelin.Properties.Settings.Default.userBrowse))
                {
                    dialog.InitialDirectory = Dralelin.Properties.Settings.Default.userBrowse;
                }
                if (dialog.ShowDialog(this) == true)
                {
                    tbPath.Text = dialog.FileName;
                }
            }
            catch (Exception exception)
            {
                AppLogger.Log("OpenAssembly - btnBrowse_Click: " + exception.Message);
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            path = tbPath.Text.Trim();
            DialogResult = true;
        }
    }
}
