using SignsCommon;
using System;
using System.Linq;
using System.Windows;

namespace APP.PeltelinSigns.Forms
{
    /// <summary>
    /// Removes labels left in the drawing after their assembly, panel or post was deleted.
    /// </summary>
    public partial class WindowCleanUp : Window
    {
        public WindowCleanUp()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A label whose Id no longer finds an element is deleted; deleting a label also removes
        /// its shape through the add-in's delete handler.
        /// </summary>
        private void btnCleanUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int count = 0;
                foreach (long id in BraviLia.PeltelinSigns.GetLabelIdsFromDrawing().Distinct())
                {
                    if (BraviLia.ElementUtility.FindElementById(id) == null)
                    {
                        count += BraviLia.PeltelinSigns.DeleteLabelIdsFromDrawing(id).Count;
                    }
                }
                tbResult.Text = string.Format("{0} label(s) removed.", count);
            }
            catch (Exception exception)
            {
                AppLogger.Log("WindowCleanUp - btnCleanUp_Click: " + exception.Message);
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
