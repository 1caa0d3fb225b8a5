/*
 * Extension methods that start a one-animation Storyboard on a UIElement's double property and
 * return it already running. FadeIn and FadeOut pass fixed Opacity endpoints to AnimateDouble,
 * which builds the animation, applies an optional start delay, attaches a one-shot completion
 * callback and calls Begin.
 */
namespace BelteZo.Extenders
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Animation;

    using System.Windows.Controls;

    public static class AnimationExtender
    {
        public static Storyboard AnimateDouble(this UIElement element, double from, double to, string propertyName, double durationInMilliseconds = 500, Action<UIElement> completed = null, double? beginTimeInMilliseconds = null)
        {
            var storyboard = new Storyboard();

            storyboard.Duration = new Duration(TimeSpan.FromMilliseconds(durationInMilliseconds));

            var doubleAnimation = new DoubleAnimation { From = from, To = to };
            // The animation and its storyboard share one duration, so Completed fires when the
            // value reaches to.
            doubleAnimation.Duration = storyboard.Duration;

            Storyboard.SetTarget(doubleAnimation, element);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(propertyName));

            storyboard.Children.Add(doubleAnimation);

            if (beginTimeInMilliseconds != null)
            {
                storyboard.BeginTime = TimeSpan.FromMilliseconds((double)beginTimeInMilliseconds);
            }

            EventHandler handlerCompleted=null;
            handlerCompleted=(sender, e) =>
            {
                // The handler detaches itself first, so a storyboard that is begun again later
                // does not call completed a second time.
                storyboard.Completed -= handlerCompleted;

                if (completed != null)
                {
                    completed(element);
                }
            };

            storyboard.Completed += handlerCompleted;

            storyboard.Begin();

            return storyboard;
        }

        public static Storyboard FadeIn(this UIElement element, Action<UIElement> completed = null, double from = 0, double durationInMilliseconds = 500, double? beginTimeInMilliseconds = null)
        {
            return element.AnimateDouble(from, 1, "Opacity", durationInMilliseconds, completed, beginTimeInMilliseconds);
        }

        public static Storyboard FadeOut(this UIElement element, Action<UIElement> completed = null, double to = 0, double durationInMilliseconds = 500, double? beginTimeInMilliseconds = null)
        {
            // FadeOut always starts from 1, whatever the element's current opacity is.
            return element.AnimateDouble(1, to, "Opacity", durationInMilliseconds, completed, beginTimeInMilliseconds);
        }
    }
}
