using System.Windows;
using System.Windows.Controls;

namespace SignsCommon
{
    public static class UserControlUtility
    {
        /// <summary>
        /// Gives the control the system's window colours.
        /// </summary>
        public static void SetTheme(UserControl control)
        {
            control.Background = SystemColors.WindowBrush;
            control.Foreground = SystemColors.ControlTextBrush;
        }
    }
}
