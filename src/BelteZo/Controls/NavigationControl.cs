/*
 * A base UserControl for screens that are swapped in and out by an outer page. Each control keeps
 * its own ApplicationBar as a resource of its root content element. The navigation hooks put that
 * bar on MainPage.Current when the control has been entered, and clear it when the control starts
 * exiting. A subclass that returns true from IsManualApplicationBar manages the bar itself. Text
 * helpers look the bar up again on every call.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using SonicJewels;

namespace BelteZo.Controls
{
    public class NavigationControl : UserControl, INavigationControl
    {
        public NavigationControl()
        {
            // The default key matches a resource named "ApplicationBar" in the content's
            // resources, so a subclass only sets this for a differently named bar.
            this.ApplicationBarName = "ApplicationBar";
        }

        public string ApplicationBarName { get; set; }

        public ApplicationBar ApplicationBar
        {
            // Nothing is cached: each read runs the resource lookup again, so swapping the
            // resource is picked up at once.
            get { return GetApplicationBar(this.ApplicationBarName); }
        }

        /// <summary>
        /// Renames the icon button at position index of the bar's Buttons collection in place and
        /// returns it so the caller can change it further.
        /// </summary>
        public ApplicationBarIconButton SetApplicationBarIconButtonText(int index, string text)
        {
            ApplicationBarIconButton button = GetApplicationBarIconButton(index);
            button.Text = text;
            return button;
        }

        public ApplicationBarIconButton GetApplicationBarIconButton(int index)
        {
            return this.ApplicationBar.Buttons[index] as ApplicationBarIconButton;
        }

        public void AddAdControl(Grid gridParent, string adUnitId)
        {
            int count = gridParent.Children.Count;
        }

        public void RemoveAdControl(Grid gridParent)
        {
            
        }

        public ApplicationBarMenuItem SetApplicationBarMenuItemText(int index, string text)
        {
            ApplicationBarMenuItem button = GetApplicationBarMenuItem(index);
            button.Text = text;
            return button;
        }
        public ApplicationBarMenuItem GetApplicationBarMenuItem(int index)
        {
            return this.ApplicationBar.MenuItems[index] as ApplicationBarMenuItem;
        }

        /// <summary>
        /// Returns null when this control's ApplicationBarName is null or when Content is not a
        /// FrameworkElement. Otherwise it returns whatever the content's resources hold under
        /// applicationBarName, as an ApplicationBar, or null if the key is missing or of another
        /// type.
        /// </summary>
        public ApplicationBar GetApplicationBar(string applicationBarName)
        {
            if (this.ApplicationBarName != null)
            {
                FrameworkElement layout = this.Content as FrameworkElement;
                if (layout != null)
                {
                    return layout.Resources[applicationBarName] as ApplicationBar;
                }
            }
            return null;
        }

        public virtual void EnteringControl(AnimationDirections direction) { }
        /// <summary>
        /// Only runs after the enter animation, so the bar appears once the control is in place. It
        /// is skipped when the content is not a FrameworkElement.
        /// </summary>
        public virtual void EnteredControl(AnimationDirections direction)
        {
            FrameworkElement layout = this.Content as FrameworkElement;
            if (layout != null)
            {
                if (!this.IsManualApplicationBar)
                    MainPage.Current.ApplicationBar = this.ApplicationBar;
            }
        }
        /// <summary>
        /// Returning true lets the exit go ahead; overrides can return false to cancel it. The
        /// shared bar is removed before the exit animation runs.
        /// </summary>
        public virtual bool ExitingControl(AnimationDirections direction)
        {
            if (!this.IsManualApplicationBar)
                MainPage.Current.ApplicationBar = null;
            return true;
        }
        public virtual void ExitedControl(AnimationDirections direction) { }

        public PhoneApplicationPage Page
        {
            get
            {
                // Casts straight through the root visual, so this throws if RootVisual is not a
                // PhoneApplicationFrame or its content is not a PhoneApplicationPage.
                return (PhoneApplicationPage)((PhoneApplicationFrame)Application.Current.RootVisual).Content;
            }
        }

        public virtual bool IsManualBackKeyPress { get { return false; } }
        public virtual bool IsManualApplicationBar { get { return false; } }
    }
}
