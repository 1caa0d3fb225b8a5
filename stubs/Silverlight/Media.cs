// Stand-in for System.Windows.Media and Media.Animation: colours, brushes and transforms as plain
// values; a storyboard waits its time on the UI thread, then sets each animation's To and completes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Markup;
using System.Windows.Threading;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public class ImageSource : DependencyObject { }

    public class Transform : DependencyObject { }

    public class CompositeTransform : Transform
    {
        public double Rotation { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal string TargetName;
        internal PropertyPath TargetProperty;

        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }

        internal TimeSpan Length
        {
            get { return (BeginTime ?? TimeSpan.Zero) + (Duration.HasTimeSpan ? Duration.TimeSpan : TimeSpan.Zero); }
        }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    [ContentProperty("Children")]
    public class Storyboard : Timeline
    {
        private Dispatcher.Timer timer;

        public Storyboard() { Children = new List<Timeline>(); }

        public List<Timeline> Children { get; private set; }

        public event EventHandler Completed;

        public static void SetTarget(Timeline timeline, DependencyObject target) { timeline.Target = target; }
        public static void SetTargetName(Timeline timeline, string name) { timeline.TargetName = name; }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { timeline.TargetProperty = path; }

        public void Begin()
        {
            Stop();
            TimeSpan length = Duration.HasTimeSpan ? Duration.TimeSpan : Children.Select(c => c.Length).DefaultIfEmpty(TimeSpan.Zero).Max();
            timer = Dispatcher.Current.AddTimer((BeginTime ?? TimeSpan.Zero) + length, Complete, false);
        }

        /// <summary>
        /// Silverlight's Stop also returns the animated properties to their base values; here it
        /// only cancels the pending timer, so To values already set by a finished run stay in
        /// place.
        /// </summary>
        public void Stop()
        {
            if (timer != null) Dispatcher.Current.RemoveTimer(timer);
            timer = null;
        }

        private void Complete()
        {
            timer = null;
            foreach (var animation in Children.OfType<DoubleAnimation>())
            {
                object target = animation.Target;
                if (target == null && animation.TargetName != null && ScopeOwner != null)
                    target = ScopeOwner.FindName(animation.TargetName);
                // Silverlight's Begin throws when a TargetName or TargetProperty can't be
                // resolved; here such an animation is skipped silently, From is never applied, and
                // animations that are not DoubleAnimation do nothing.
                if (target != null && animation.To.HasValue && animation.TargetProperty != null)
                    SetPath(target, animation.TargetProperty.Path, animation.To.Value);
            }
            if (Completed != null) Completed(this, EventArgs.Empty);
        }

        /// <summary>Sets "Opacity" or "(UIElement.RenderTransform).(CompositeTransform.Rotation)" where it resolves.</summary>
        private static void SetPath(object target, string path, double value)
        {
            string[] names = Regex.Matches(path, @"\(([^)]*)\)|([^.()]+)")
                .Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value.Split('.').Last() : m.Groups[2].Value)
                .ToArray();
            for (int i = 0; i < names.Length && target != null; i++)
            {
                PropertyInfo property = target.GetType().GetProperty(names[i]);
                if (property == null) return;
                if (i < names.Length - 1) target = property.GetValue(target, null);
                else property.SetValue(target, Convert.ChangeType(value, property.PropertyType), null);
            }
        }
    }
}
