using System;
using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Linq;
using SonicJewels.ViewModels;
using System.Windows.Threading;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.GamerServices;
using BelteZo.Tools;
using SonicJewels.Crypto;
using Microsoft.Phone.Marketplace;

namespace SonicJewels
{
    public partial class App : Application
    {
        private static ViewModels.MainViewModel _MainViewModel = null;
        /// <summary>
        /// The view model is created lazily on first access. Its Version is set once, at that time.
        /// </summary>
        public static ViewModels.MainViewModel MainViewModel
        {
            get
            {
                if (_MainViewModel == null)
                {
                    _MainViewModel = new MainViewModel();
                    _MainViewModel.Version = VersionHelper.GetVersion().ToString(3);
                }
                return _MainViewModel;
            }
        }

        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set;  }

        /// <summary>
        /// Gets the global <see cref="Microsoft.Xna.Framework.Content.ContentManager"/> instance.
        /// </summary>
        public Microsoft.Xna.Framework.Content.ContentManager Content { get; private set; }

        /// <summary>
        /// Ticks the XNA FrameworkDispatcher every frame, which XNA services need to work inside
        /// Silverlight.
        /// </summary>
        public Microsoft.Xna.Framework.GameTimer FrameworkDispatcherTimer { get; private set; }

        /// <summary>
        /// Gets the <see cref="AppServiceProvider"/> containing all services provided by this instance.
        /// </summary>
        public AppServiceProvider Services { get; private set; }

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {            
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;
            
            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // XNA setup
            InitializeXnaApplication();
        }

        #region Detect wheter this application is a trial or a full version !

        /// <summary>
        /// Returns true if this app is delivered as trial !
        /// </summary>
        public static bool IsTrial { get; private set; }
        /// <summary>
        /// A stored friend code unlocks the full version without a license check. Otherwise the
        /// Marketplace license decides.
        /// </summary>
        private void DetermineIsTrail()
        {
            var friendCode = IsolatedStorageHelper.GetSetting("IsFriendCode") as string;
            if (CryptoData.IsFriend(friendCode))
            {
                IsTrial = false;
            }
            else
            {
                var licenseInformation = new LicenseInformation();
                IsTrial = licenseInformation.IsTrial();
            }
        }

        #endregion

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // IsTrial is recomputed on both launch and activation, so a purchase or friend code
            // takes effect when the app returns.
            DetermineIsTrail();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            DetermineIsTrail();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Shows the error message but does not set e.Handled, so the runtime still treats the
            // exception as unhandled.
            System.Windows.MessageBox.Show("An error is occured during the execution of the app ! Sorry for the inconvenient !\n" + e.ExceptionObject.Message, "Sonic's Jewels", System.Windows.MessageBoxButton.OK);
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            // The root visual is set on the first navigation, so the splash screen stays until the
            // first page is ready.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(System.Object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion

        #region XNA application initialization

        private void InitializeXnaApplication()
        {
            // Create the services container.
            Services = new AppServiceProvider();

            // Attach all the graphics device services.
            foreach (var item in ApplicationLifetimeObjects)
            {
                // Registers the SharedGraphicsDeviceManager declared in App.xaml so the
                // ContentManager can find the graphics device.
                if (item is Microsoft.Xna.Framework.Graphics.IGraphicsDeviceService)
                {
                    Services.AddService(typeof(Microsoft.Xna.Framework.Graphics.IGraphicsDeviceService), item);
                }
            }

            // Create the content manager.
            Content = new Microsoft.Xna.Framework.Content.ContentManager(Services, "Content");

            // Initialize the FrameworkDispatcher.
            FrameworkDispatcherTimer = new Microsoft.Xna.Framework.GameTimer();
            // The timer must be started for XNA callbacks such as Guide message boxes to complete.
            FrameworkDispatcherTimer.FrameAction += FrameworkDispatcherFrameAction;
            FrameworkDispatcherTimer.Start();
        }

        /// <summary>
        /// This handler is invoked each frame by the FrameworkDispatcher.
        /// </summary>
        private void FrameworkDispatcherFrameAction(object sender, EventArgs e)
        {
            // This dispatches events and other callbacks from the XNA framework.
            Microsoft.Xna.Framework.FrameworkDispatcher.Update();
        }

        #endregion

        /// <summary>
        /// Ask for buying if trial !
        /// </summary>
        /// <returns>Returns true if the 'Cancel' button is pressed !</returns>
        public static bool AskForBuyingIfTrial(string message)
        {
            // Returns true whenever the app is a trial, whichever button is chosen. Callers use
            // this to abort the action.
            if (IsTrial)
            {
                string buyText = "Buy now !";
                IAsyncResult asyncResult = Microsoft.Xna.Framework.GamerServices.Guide.BeginShowMessageBox("Sonic's Jewels", message, new string[] { buyText, "Cancel" }, 0, MessageBoxIcon.Alert, null, null);
                // Blocks the calling thread until the user answers. The FrameworkDispatcher timer
                // drives the message box.
                asyncResult.AsyncWaitHandle.WaitOne();
                int? oresult = Microsoft.Xna.Framework.GamerServices.Guide.EndShowMessageBox(asyncResult);
                // Choosing "Buy now !" (index 0) opens the Marketplace page for the app. A null
                // result, such as a dismissal, would throw on .Value.
                if (oresult.Value == 0)
                {
                    var task = new MarketplaceDetailTask();
                    task.Show();
                }
                return true;
            }
            return false;
        }
    }
}
