using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using PhoneHost;
using SonicJewels.Models;

namespace SonicJewels.Tests
{
    /// <summary>Starts the app on the phone stand-in as the start command does, and reads its store.</summary>
    internal static class Phone
    {
        internal static Host Start(bool newPhone = true, string uri = null, string userId = null, bool paid = false)
        {
            Environment.SetEnvironmentVariable("PHONE_ANID", userId);
            Microsoft.Phone.Marketplace.LicenseInformation.Paid = paid;
            return Host.Start(() => new App(), uri, newPhone);
        }

        internal static IsolatedStorageFile Store { get { return IsolatedStorageFile.GetUserStoreForApplication(); } }

        internal static byte[] Read(string path)
        {
            using (var store = Store)
            using (var stream = store.OpenFile(path, FileMode.Open))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        internal static void Write(string path, byte[] content)
        {
            using (var store = Store)
            {
                store.CreateDirectory(Path.GetDirectoryName(path));
                using (var stream = store.OpenFile(path, FileMode.Create))
                    stream.Write(content, 0, content.Length);
            }
        }

        internal static string[] Files(string pattern)
        {
            using (var store = Store) return store.GetFileNames(pattern).OrderBy(f => f).ToArray();
        }

        internal static Game Row(string id) { return MainDataContext.ReadGame(id); }

        /// <summary>The screen of MainPage's navigation that is shown.</summary>
        internal static bool Shows(this Host host, string screen) { return host.Dump().Contains("      " + screen + "\n") || host.Dump().Contains("      " + screen + " #"); }
    }
}
