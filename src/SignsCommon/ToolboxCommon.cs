using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace SignsCommon
{
    public static class ToolboxCommon
    {
        /// <summary>
        /// Flashes the control's text: green for a step to take, red for a missing entry, fading back
        /// to the normal text colour. color is the animated property path, e.g. "Foreground.Color".
        /// </summary>
        public static void HighlightStep(Control control, string color, bool isStep = false)
        {
            control.Foreground = new SolidColorBrush(SystemColors.ControlTextColor);
            ColorAnimation animation = new ColorAnimation(isStep ? Colors.Green : Colors.Red, SystemColors.ControlTextColor, new Duration(TimeSpan.FromSeconds(3)));
            Storyboard storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            Storyboard.SetTarget(animation, control);
            Storyboard.SetTargetProperty(animation, new PropertyPath(color));
            storyboard.Begin();
        }
    }
}
