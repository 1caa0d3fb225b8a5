// Stand-in for the Live SDK (Microsoft.Live, Microsoft.Live.Controls). Sign-in is a plain button;
// the cloud drive, a server that can't be had here, is a local folder named by the PHONE_SKYDRIVE
// setting (default ./SkyDrive). Events come on the UI thread.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Microsoft.Live
{
    public enum LiveConnectSessionStatus { Unknown = 0, Connected = 1, NotConnected = 2 }

    public class LiveConnectSession
    {
        internal LiveConnectSession() { }
    }

    public class LiveOperationCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal LiveOperationCompletedEventArgs(IDictionary<string, object> result, Exception error, object userState)
            : base(error, false, userState)
        {
            Result = result;
        }

        public IDictionary<string, object> Result { get; private set; }
    }

    public class LiveDownloadProgressChangedEventArgs : EventArgs
    {
        internal LiveDownloadProgressChangedEventArgs(double percentage, object userState)
        {
            ProgressPercentage = percentage;
            UserState = userState;
        }

        public double ProgressPercentage { get; private set; }
        public object UserState { get; private set; }
    }

    public class LiveDownloadCompletedEventArgs : AsyncCompletedEventArgs
    {
        internal LiveDownloadCompletedEventArgs(Stream result, Exception error, object userState)
            : base(error, false, userState)
        {
            Result = result;
        }

        public Stream Result { get; private set; }
    }

    /// <summary>Lists and downloads from the local folder that stands for the cloud drive.</summary>
    public class LiveConnectClient
    {
        public LiveConnectClient(LiveConnectSession session)
        {
            if (session == null) throw new ArgumentNullException("session");
        }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;
        public event EventHandler<LiveDownloadProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<LiveDownloadCompletedEventArgs> DownloadCompleted;

        private static string Root
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("PHONE_SKYDRIVE");
                return Path.GetFullPath(string.IsNullOrEmpty(root) ? "SkyDrive" : root);
            }
        }

        /// <summary>The real path of "folder.a/b" or "file.a/b.gg", or null when it isn't one of the drive's.</summary>
        private static string Resolve(string id, string kind)
        {
            if (id == "me/skydrive" && kind == "folder.") return Root;
            if (id == null || !id.StartsWith(kind)) return null;
            string path = Path.GetFullPath(Path.Combine(Root, id.Substring(kind.Length)));
            return path.StartsWith(Root + Path.DirectorySeparatorChar) ? path : null;
        }

        private static string Id(string kind, string path)
        {
            return kind + Path.GetRelativePath(Root, path).Replace(Path.DirectorySeparatorChar, '/');
        }

        public void GetAsync(string path, object userState)
        {
            string folder = path.EndsWith("/files") ? Resolve(path.Substring(0, path.Length - "/files".Length), "folder.") : null;
            Dispatcher.Current.Post(() =>
            {
                IDictionary<string, object> result = null;
                Exception error = null;
                if (folder == null || !Directory.Exists(folder))
                {
                    error = new Exception("The resource " + path + " doesn't exist.");
                }
                else
                {
                    // Each item carries only id, name and type here. The real Live service also
                    // returns fields such as size and the created and updated times.
                    var data = new List<object>();
                    foreach (string dir in Directory.GetDirectories(folder).OrderBy(d => d))
                        data.Add(new Dictionary<string, object> { { "id", Id("folder.", dir) }, { "name", Path.GetFileName(dir) }, { "type", "folder" } });
                    foreach (string file in Directory.GetFiles(folder).OrderBy(f => f))
                        data.Add(new Dictionary<string, object> { { "id", Id("file.", file) }, { "name", Path.GetFileName(file) }, { "type", "file" } });
                    result = new Dictionary<string, object> { { "data", data } };
                }
                if (GetCompleted != null) GetCompleted(this, new LiveOperationCompletedEventArgs(result, error, userState));
            });
        }

        public void DownloadAsync(string path, object userState)
        {
            string file = path.EndsWith("/content") ? Resolve(path.Substring(0, path.Length - "/content".Length), "file.") : null;
            Dispatcher.Current.Post(() =>
            {
                if (file == null || !File.Exists(file))
                {
                    if (DownloadCompleted != null) DownloadCompleted(this, new LiveDownloadCompletedEventArgs(null, new Exception("The resource " + path + " doesn't exist."), userState));
                    return;
                }
                var content = new MemoryStream(File.ReadAllBytes(file));
                // The whole file is read before a single progress event at 100 is raised. The real
                // client raises progress events as the bytes arrive.
                if (DownloadProgressChanged != null) DownloadProgressChanged(this, new LiveDownloadProgressChangedEventArgs(100, userState));
                if (DownloadCompleted != null) DownloadCompleted(this, new LiveDownloadCompletedEventArgs(content, null, userState));
            });
        }
    }
}

namespace Microsoft.Live.Controls
{
    public class LiveConnectSessionChangedEventArgs : EventArgs
    {
        internal LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session)
        {
            Status = status;
            Session = session;
        }

        public LiveConnectSessionStatus Status { get; private set; }
        public LiveConnectSession Session { get; private set; }
        /// <summary>
        /// Error is never set, since sign-in here can't fail. The real control puts the failure's
        /// exception here.
        /// </summary>
        public Exception Error { get; private set; }
    }

    /// <summary>A tap signs in (Connected and a session), or out when signed in (NotConnected).</summary>
    public class SignInButton : Button
    {
        private LiveConnectSession session;

        public SignInButton() { Content = "Sign in"; }

        /// <summary>
        /// The scopes are stored but never used: a tap always connects. The real button asks the
        /// user to grant these permissions at sign-in.
        /// </summary>
        public string Scopes { get; set; }

        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;

        protected override void OnClick()
        {
            base.OnClick();
            session = session == null ? new LiveConnectSession() : null;
            Content = session == null ? "Sign in" : "Sign out";
            if (SessionChanged != null)
                SessionChanged(this, new LiveConnectSessionChangedEventArgs(session == null ? LiveConnectSessionStatus.NotConnected : LiveConnectSessionStatus.Connected, session));
        }
    }

}
