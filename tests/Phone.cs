/*
 * Helpers shared by the tests. Start sets the PHONE_ANID variable and the licence flag, then
 * starts a Host with a factory for a new App. Read, Write and Files each open the application's
 * isolated store for a single call. Games adds and plays games through App.MainViewModel inside
 * host.Invoke, and the tests then check rows with Row and screens with Shows.
 */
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
            // Setting null removes the variable, so a start without userId leaves no user id for
            // the app.
            Environment.SetEnvironmentVariable("PHONE_ANID", userId);
            // Paid is a static setting, so each start overwrites the licence chosen by the one
            // before.
            Microsoft.Phone.Marketplace.LicenseInformation.Paid = paid;
            return Host.Start(() => new App(), uri, newPhone);
        }

        /// <summary>
        /// Each get returns a new store object, which the caller disposes with using.
        /// </summary>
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
                // The folder is created first, so writing e.g. "Downloads/x.gg" works even before
                // the Downloads folder exists.
                store.CreateDirectory(Path.GetDirectoryName(path));
                // FileMode.Create replaces any existing file.
                using (var stream = store.OpenFile(path, FileMode.Create))
                    stream.Write(content, 0, content.Length);
            }
        }

        internal static string[] Files(string pattern)
        {
            // Names are sorted so tests can compare whole arrays in a stable order.
            using (var store = Store) return store.GetFileNames(pattern).OrderBy(f => f).ToArray();
        }

        /// <summary>A JPEG of the given size, as the play page saves its screenshots.</summary>
        internal static byte[] Jpeg(int width, int height, System.Windows.Media.Color? fill = null)
        {
            var bitmap = new System.Windows.Media.Imaging.WriteableBitmap(width, height);
            if (fill.HasValue) System.Windows.Media.Imaging.WriteableBitmapExtensions.Clear(bitmap, fill.Value);
            using (var stream = new MemoryStream())
            {
                // Quality 80, orientation 0.
                System.Windows.Media.Imaging.Extensions.SaveJpeg(bitmap, stream, width, height, 0, 80);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Reads the row from MainDataContext, not through the view model.
        /// </summary>
        internal static Game Row(string id) { return MainDataContext.ReadGame(id); }

        /// <summary>The screen of MainPage's navigation that is shown.</summary>
        internal static bool Shows(this Host host, string screen)
        {
            string dump = host.Dump();
            // The name must end its line or be followed by " #", so a longer screen name that
            // begins with it doesn't match.
            return dump.Contains("      " + screen + "\n") || dump.Contains("      " + screen + " #");
        }
    }
}

namespace SonicJewels.Tests
{
    using PhoneHost;
    using SonicJewels.ViewModels;

    internal static class Games
    {
        /// <summary>Adds a game as a download does: the file in Downloads/, then the app's CreateGame.</summary>
        internal static GameViewModel Add(Host host, string fileName, params byte[] content)
        {
            Phone.Write("Downloads/" + fileName, content);
            // CreateGame runs inside Invoke, and WaitIdle lets the work it queues finish before
            // the game is returned.
            var game = host.Invoke(() => App.MainViewModel.CreateGame("Downloads/" + fileName));
            host.WaitIdle();
            return game;
        }

        /// <summary>Records play on a game as the play page does when it's left.</summary>
        internal static void Played(Host host, GameViewModel game, System.DateTime last, long ticks)
        {
            host.Invoke(() =>
            {
                // Both fields are set and then the row is written, so tests get play history
                // without opening the play page.
                game.LastPlayedTime = last;
                game.TotalPlayedTick = ticks;
                App.MainViewModel.WriteGame(game);
            });
        }
    }
}
