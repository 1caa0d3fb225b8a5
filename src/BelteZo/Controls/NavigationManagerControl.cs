/*
 * Runs a stack of screens shown inside one page, with the bottom entry as the root. Navigate
 * pushes a screen and GoBack pops one. Each calls the INavigationControl hooks on both screens,
 * and ExitingControl can veto the move. The switch then happens either at once by visibility or
 * through a storyboard whose Completed handler finishes it. IsNavigating stays true for the length
 * of a transition and makes further calls return early. OnApplyTemplate must run before an
 * animated call because it loads both storyboards, and the Loaded handler makes the page's back
 * key pop screens until only the root remains.
 */
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace BelteZo.Controls
{
    public class NavigationManagerControl : ItemsControl
    {
        /// <summary>
        /// Set for the whole of a transition, including the storyboard run, and read by Navigate,
        /// GoBack and the back-key handler to drop overlapping requests.
        /// </summary>
        public static readonly DependencyProperty IsNavigatingProperty = DependencyProperty.Register("IsNavigating", typeof(bool), typeof(NavigationManagerControl), new PropertyMetadata(false));

        private PhoneApplicationPage Page { get; set; }

        /// <summary>
        /// The top entry is the screen on display and the bottom entry is the root (FirstControl).
        /// </summary>
        private Stack<FrameworkElement> StackControls { get; set; }

        public NavigationManagerControl()
        {
            this.DefaultStyleKey = this.GetType();

            StackControls = new Stack<FrameworkElement>();

            Loaded += NavigationControl_Loaded;
        }

        /// <summary>
        /// Takes the page that is the root frame's current content at load time; if either cast
        /// fails, Page stays null and the back key is not handled here.
        /// </summary>
        private void NavigationControl_Loaded(object sender, RoutedEventArgs e)
        {
            var _RootFrame = Application.Current.RootVisual as PhoneApplicationFrame;

            if (_RootFrame != null)
            {
                this.Page = _RootFrame.Content as PhoneApplicationPage;
            }

            if (this.Page != null)
            {
                this.Page.BackKeyPress += Page_BackKeyPress;
            }
        }

        /// <summary>
        /// Cancelling the event keeps the page from leaving. It is cancelled while a transition
        /// runs and whenever a non-root screen is on top, so the page only handles the key itself
        /// when the root is showing.
        /// </summary>
        private void Page_BackKeyPress(object sender, CancelEventArgs e)
        {
            if (this.IsNavigating)
            {
                e.Cancel = true;
                return;
            }

            if (this.StackControls.Count > 0)
            {
                FrameworkElement _Control = this.StackControls.Peek();

                if (_Control != this.FirstControl)
                {
                    e.Cancel = true;

                    var _NavigationControl = (_Control as NavigationControl);

                    // A NavigationControl that asks for manual back handling keeps the cancel but
                    // gets no automatic GoBack; going back is then left to it.
                    if (_NavigationControl != null && _NavigationControl.IsManualBackKeyPress)
                    {
                        return;
                    }

                    GoBack(null, true);
                }

            }
        }

        public override void OnApplyTemplate()
        {
            // The storyboards come from the Resources of the template part named LayoutRoot, so an
            // animated Navigate or GoBack depends on this having run.
            var layoutRoot = this.GetTemplateChild("LayoutRoot") as ItemsPresenter;
            this.StoryboardEnter = (layoutRoot as FrameworkElement).Resources["StoryboardEnter"] as Storyboard;
            this.StoryboardExit = (layoutRoot as FrameworkElement).Resources["StoryboardExit"] as Storyboard;
            base.OnApplyTemplate();
        }

        public bool IsNavigating
        {
            get { return (bool)this.GetValue(IsNavigatingProperty); }
            set { this.SetValue(IsNavigatingProperty, value); }
        }

        private Storyboard StoryboardExit { get; set; }

        private Storyboard StoryboardEnter { get; set; }

        public FrameworkElement FirstControl
        {
            get
            {
                // Stack<T>.ToArray lists items from top to bottom, so the last index is the bottom
                // entry, the root.
                if (StackControls.Count > 0)
                {
                    return StackControls.ToArray()[StackControls.Count - 1];
                }

                return null;
            }

            // Only takes effect on an empty stack, so once a root exists, assigning here is
            // ignored.
            set
            {
                if (StackControls.Count == 0)
                {
                    StackControls.Push(value);
                }
            }
        }

        /// <summary>
        /// Stops the storyboard so it can be retargeted and reused. Child 1 is aimed at newControl
        /// and child 0 at oldControl, so the storyboard must have at least two DoubleAnimation
        /// children in that order.
        /// </summary>
        public void SetStoryboardTarget(Storyboard storyboard, FrameworkElement newControl, FrameworkElement oldControl)
        {
            storyboard.Stop();

            DoubleAnimation animationFrameworkElementIn = storyboard.Children[1] as DoubleAnimation;
            DoubleAnimation animationFrameworkElementOut = storyboard.Children[0] as DoubleAnimation;

            Storyboard.SetTarget(animationFrameworkElementIn, newControl);
            Storyboard.SetTarget(animationFrameworkElementOut, oldControl);
        }

        /// <summary>
        /// storyboardDuration is given to the storyboard's BeginTime, so it delays the start rather
        /// than setting the length of the animation.
        /// </summary>
        public void Navigate(FrameworkElement newControl, Action navigationCompleted = null, bool isAnimated = true, TimeSpan? storyboardDuration = null)
        {
            if (this.IsNavigating)
            {
                return;
            }

            this.IsNavigating = true;

            if (this.FirstControl == null)
            {
                // On an empty stack the new screen becomes the root: there is no screen to leave,
                // so it is only shown.
                this.FirstControl = newControl;
                newControl.Visibility = Visibility.Visible;

                if (navigationCompleted != null)
                {
                    navigationCompleted();
                }

                this.IsNavigating = false;
                return;
            }

            // The screen now on top is the one being left.
            FrameworkElement oldControl = this.StackControls.Peek();

            if (oldControl is INavigationControl)
            {
                // ExitingControl returning false cancels the move before anything has changed: the
                // stack and both screens stay as they were.
                bool success = ((INavigationControl)oldControl).ExitingControl(AnimationDirections.Naviguation);

                if (!success)
                {
                    this.IsNavigating = false;
                    return;
                }
            }

            if (newControl is INavigationControl)
            {
                ((INavigationControl)newControl).EnteringControl(AnimationDirections.Naviguation);
            }

            // The push happens before the animation, so FirstControl and Peek already reflect the
            // new screen while the transition runs.
            this.StackControls.Push(newControl);

            // Both screens ignore input until the switch is finished, so taps cannot land on a
            // half-moved screen.
            oldControl.IsHitTestVisible = false;
            newControl.IsHitTestVisible = false;

            if (isAnimated)
            {
                // The origin of (0.5, 1.5) lies below the element, so the rotation swings it
                // around a point under the screen. The origin is only set when the transform is
                // created; an element that already has a CompositeTransform keeps its own origin.
                var newTransform = this.GetOrCreateCompositeTransform(newControl, new Point(0.5, 1.5));
                var oldTransform = this.GetOrCreateCompositeTransform(oldControl, new Point(0.5, 1.5));

                oldTransform.Rotation = 0;
                // The new screen starts turned 90 degrees, and StoryboardEnter, targeted just
                // below, animates both screens from these starting angles.
                newTransform.Rotation = 90;

                newControl.Visibility = Visibility.Visible;

                // The handler removes itself on its first run, so a later navigation that reuses
                // the same storyboard does not run this completion step again.
                EventHandler postEventArgs = null;
                postEventArgs = new EventHandler((sender, e) =>
                {
                    this.StoryboardEnter.Completed -= postEventArgs;

                    if (oldControl is INavigationControl)
                    {
                        ((INavigationControl)oldControl).ExitedControl(AnimationDirections.Naviguation);
                    }

                    if (newControl is INavigationControl)
                    {
                        ((INavigationControl)newControl).EnteredControl(AnimationDirections.Naviguation);
                    }

                    oldControl.Visibility = Visibility.Collapsed;
                    oldControl.IsHitTestVisible = true;
                    newControl.IsHitTestVisible = true;

                    if (navigationCompleted != null)
                    {
                        navigationCompleted();
                    }

                    this.IsNavigating = false;
                });

                this.SetStoryboardTarget(StoryboardEnter, newControl, oldControl);
                this.StoryboardEnter.Completed += postEventArgs;
                // With no argument, the start is delayed by 300 ms.
                if (storyboardDuration == null)
                {
                    this.StoryboardEnter.BeginTime = TimeSpan.FromMilliseconds(300);
                }
                else
                {
                    this.StoryboardEnter.BeginTime = storyboardDuration;
                }
                this.StoryboardEnter.Begin();
            }
            else
            {
                newControl.Visibility = Visibility.Visible;
                oldControl.Visibility = Visibility.Collapsed;
                oldControl.IsHitTestVisible = true;
                newControl.IsHitTestVisible = true;

                if (navigationCompleted != null)
                {
                    navigationCompleted();
                }

                this.IsNavigating = false;
            }
        }

        /// <summary>
        /// A new transform replaces any RenderTransform that is not a CompositeTransform, which
        /// drops that earlier transform.
        /// </summary>
        private CompositeTransform GetOrCreateCompositeTransform(FrameworkElement element, Point? renderTransformOrigin)
        {
            CompositeTransform compositeTransform = element.RenderTransform as CompositeTransform;

            if (compositeTransform == null)
            {
                compositeTransform = new CompositeTransform();
                element.RenderTransform = compositeTransform;
                if (renderTransformOrigin.HasValue)
                {
                    element.RenderTransformOrigin = renderTransformOrigin.Value;
                }
            }

            return compositeTransform;
        }

        /// <summary>
        /// Leaves only the root and the current screen on the stack, then makes one animated
        /// GoBack, so the user sees a single transition straight to the root. For example, the
        /// stack A,B,C,D with A at the bottom becomes A,D, and GoBack then shows A. B and C are
        /// dropped without calling their hooks.
        /// </summary>
        public void GoBackRoot(Action navigationCompleted)
        {
            // Nothing happens when the stack is empty or the root is already on top.
            if (this.FirstControl != null && this.StackControls.Peek() != this.FirstControl)
            {
                var _Current = this.StackControls.Pop();
                var _First = this.FirstControl;

                this.StackControls.Clear();
                this.StackControls.Push(_First);
                this.StackControls.Push(_Current);

                this.GoBack(navigationCompleted, true);
            }
        }

        public void GoBack(Action navigationCompleted, bool isAnimated, TimeSpan? storyboardDuration = null)
        {
            // The root screen is never popped: with it alone on the stack there is nowhere to go
            // back to.
            if (this.IsNavigating || this.FirstControl == null || this.StackControls.Count < 2)
            {
                return;
            }

            this.IsNavigating = true;

            // The popped screen is pushed back if it refuses to exit, so a veto leaves the stack
            // as it was.
            FrameworkElement oldControl = this.StackControls.Pop();

            if (oldControl is INavigationControl)
            {
                bool success = ((INavigationControl)oldControl).ExitingControl(AnimationDirections.GoBack);

                if (!success)
                {
                    this.StackControls.Push(oldControl);
                    this.IsNavigating = false;
                    return;
                }
            }

            // After the pop, the screen below becomes the one to show.
            FrameworkElement newControl = this.StackControls.Peek();

            if (newControl is INavigationControl)
            {
                ((INavigationControl)newControl).EnteringControl(AnimationDirections.GoBack);
            }

            if (isAnimated)
            {
                var newTransform = this.GetOrCreateCompositeTransform(newControl, new Point(0.5, 1.5));
                var oldTransform = this.GetOrCreateCompositeTransform(oldControl, new Point(0.5, 1.5));

                oldTransform.Rotation = 0;
                // The screen coming back starts at -90 degrees, the opposite side from Navigate's
                // 90, so the motion runs the other way.
                newTransform.Rotation = -90;

                newControl.Visibility = Visibility.Visible;
                oldControl.IsHitTestVisible = false;
                newControl.IsHitTestVisible = false;

                EventHandler postEventArgs = null;
                postEventArgs = new EventHandler((sender, e) =>
                {
                    this.StoryboardExit.Completed -= postEventArgs;

                    if (oldControl is INavigationControl)
                    {
                        ((INavigationControl)oldControl).ExitedControl(AnimationDirections.GoBack);
                    }

                    if (newControl is INavigationControl)
                    {
                        ((INavigationControl)newControl).EnteredControl(AnimationDirections.GoBack);
                    }

                    oldControl.Visibility = Visibility.Collapsed;
                    oldControl.IsHitTestVisible = true;
                    newControl.IsHitTestVisible = true;

                    if (navigationCompleted != null)
                    {
                        navigationCompleted();
                    }

                    this.IsNavigating = false;
                });

                // The order of arguments is swapped compared with Navigate: child 1 of
                // StoryboardExit is aimed at the screen leaving and child 0 at the one returning.
                this.SetStoryboardTarget(StoryboardExit, oldControl, newControl);
                this.StoryboardExit.Completed += postEventArgs;
                // A start delay, as in Navigate: 300 ms by default, or the storyboardDuration
                // argument.
                this.StoryboardExit.BeginTime = storyboardDuration ?? TimeSpan.FromMilliseconds(300);
                this.StoryboardExit.Begin();
            }
            else
            {
                // Without animation the switch completes at once, and the completion callback runs
                // before this method returns.
                newControl.Visibility = Visibility.Visible;
                oldControl.Visibility = Visibility.Collapsed;
                oldControl.IsHitTestVisible = true;
                newControl.IsHitTestVisible = true;

                if (navigationCompleted != null)
                {
                    navigationCompleted();
                }

                this.IsNavigating = false;
            }
        }
    }
}
