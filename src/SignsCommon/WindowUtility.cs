/*
 * Sets a window's title and resize mode and places it in the middle of the screen when it opens.
 */
using System.Windows;

namespace SignsCommon
{
    public static class WindowUtility
    {
        public static void SetWindowProperties(Window window, string title, ResizeMode resizeMode)
        {
            window.Title = title;
            window.ResizeMode = resizeMode;
            window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }
}
