/*
 * Runs an action once after a delay in milliseconds, using an empty Storyboard whose BeginTime is
 * that delay. Its Completed handler unhooks itself before calling the action, so the action fires
 * only once.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

namespace BelteZo.Tools
{
    public class ExpressTimer
    {
        public static void Execute(double millisecondsBeforeExecution, Action action)
        {
            var storyboard = new Storyboard();
            EventHandler completed = null;
            completed = (sender, e) =>
            {
                storyboard.Completed -= completed;
                action();
            };
            storyboard.BeginTime = TimeSpan.FromMilliseconds(millisecondsBeforeExecution);
            storyboard.Completed += completed;
            storyboard.Begin();     
        }
    }
}
