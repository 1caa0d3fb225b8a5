/*
 * Drives the app through its phone host to check game import: downloads typed as URLs, the
 * extension filter on download addresses, how signing in or out on the sign-in and settings pages
 * decides which import page opens, browsing and downloading from the cloud drive, and the trial's
 * limits. Drive fills a fresh temporary folder and points PHONE_SKYDRIVE at it, so the app's cloud
 * drive reads those files, and Dispose deletes the folder after the test. Results are checked
 * through the host's message log, its Dump of the visible page and the games MainDataContext
 * saves.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using PhoneHost;
using SonicJewels.Models;
using Xunit;

namespace SonicJewels.Tests
{
    /// <summary>Jobs 10 to 12: importing by URL and from the cloud drive, signing in and out.</summary>
    public class ImportTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so every test gets its own folder
        /// name; the folder itself exists only once Drive runs.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), "drive-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }

        /// <summary>A cloud drive folder: Sub/ with Deep.gg, Alpha.sms, Beta.GG, notes.txt.</summary>
        private string Drive()
        {
            Directory.CreateDirectory(Path.Combine(root, "Sub"));
            File.WriteAllBytes(Path.Combine(root, "Sub", "Deep.gg"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(root, "Alpha.sms"), new byte[] { 4, 5 });
            File.WriteAllBytes(Path.Combine(root, "Beta.GG"), new byte[] { 6 });
            File.WriteAllText(Path.Combine(root, "notes.txt"), "not a game");
            // The environment variable is process-wide and stays set after the test; each test
            // that needs a drive calls Drive, which points it at that test's own root.
            Environment.SetEnvironmentVariable("PHONE_SKYDRIVE", root);
            return root;
        }

        private static string[] Listed(Host host, string list)
        {
            // Scans the Dump text for the first line naming #list, then keeps the "- " item lines
            // right after it with the marker removed; e.g. lines "ListBox #ListBoxSkyDrive", "  -
            // Sub", "  - Alpha.sms", "Button ..." give Sub and Alpha.sms, and a list not found
            // gives an empty array.
            return host.Dump().Split('\n').SkipWhile(l => !l.Contains("#" + list)).Skip(1).TakeWhile(l => l.Trim().StartsWith("- ")).Select(l => l.Trim().Substring(2)).ToArray();
        }

        private static void Download(Host host, string url)
        {
            // Expects the import page to be showing, since it types into that page's URL box and
            // taps its Download button.
            host.Type("TextBoxUrl", url);
            host.Tap("Download");
        }

        [Fact]
        public void UrlsOfGamesAreDownloadedOnceAndOtherTextIsRefused()
        {
            string root = Drive();
            using (var host = Phone.Start(paid: true))
            {
                host.Tap("import");
                Download(host, new Uri(Path.Combine(root, "Alpha.sms")).AbsoluteUri);
                Download(host, new Uri(Path.Combine(root, "Sub", "Deep.gg")).AbsoluteUri);
                // Downloading Alpha a second time reports success again, making three success
                // messages in all, while the saved games still hold a single Alpha.
                Download(host, new Uri(Path.Combine(root, "Alpha.sms")).AbsoluteUri);
                // A relative path is refused as a bad url, a .txt file by the extension check, and
                // a missing file fails when it is read.
                Download(host, "games/Alpha.sms");
                Download(host, new Uri(Path.Combine(root, "notes.txt")).AbsoluteUri);
                Download(host, new Uri(Path.Combine(root, "Missing.gg")).AbsoluteUri);
                Assert.Equal(3, host.Output.Split('\n').Count(l => l.StartsWith("message: File Downloaded and added in the phone !")));
                Assert.Contains("message: Bad url !", host.Output);
                Assert.Contains("message: Error during downloading ! / Only .sms and.gg extensions are allowed !", host.Output);
                Assert.Contains("message: Error during downloading ! / Could not find file", host.Output);
                // Ftrack, which no download here adds, is expected among the games from the start.
                Assert.Equal(new[] { "Alpha", "Deep", "Ftrack" }, MainDataContext.LoadGames().Select(g => g.Name).OrderBy(n => n));
                host.Back();
                host.Tap("create");
                Assert.Contains("- Alpha", host.Dump());
                Assert.Empty(Phone.Files("Downloads/*"));
            }
            // Restarting with newPhone: false keeps the three saved games; without paid: true the
            // trial applies, already past its limit of one game, so Beta is refused and the count
            // stays at three.
            using (var host = Phone.Start(newPhone: false))
            {
                host.Tap("import");
                Download(host, new Uri(Path.Combine(root, "Beta.GG")).AbsoluteUri);
                Assert.Contains("message: You can't download more than 1 game(s) in the trial version !", host.Output);
                Assert.Equal(3, MainDataContext.LoadGames().Count);
            }
        }

        [Fact]
        public void DownloadsAcceptOnlyGameExtensionsWhateverTheirCaseOrQuery()
        {
            using (var host = Phone.Start())
            {
                Func<string, bool> allowed = url =>
                {
                    try
                    {
                        host.Invoke(() => App.MainViewModel.DownloadUriFile(new Uri(url)));
                        return true;
                    }
                    catch (Exception ex)
                    {
                        Assert.Equal("Only .sms and.gg extensions are allowed !", ex.Message);
                        return false;
                    }
                };
                Assert.True(allowed("file:///nowhere/Game.SMS?dl=1"));
                Assert.True(allowed("file:///nowhere/Game.gg"));
                Assert.False(allowed("file:///nowhere/Game.zip?dl=1"));
                Assert.False(allowed("file:///nowhere/Game"));
                // The ?dl=1 query does not end up in the stored extension: once the download has
                // finished, Alpha is saved with .sms.
                Assert.True(allowed(new Uri(Path.Combine(Drive(), "Alpha.sms")).AbsoluteUri + "?dl=1"));
                host.WaitIdle();
                Assert.Equal(".sms", MainDataContext.LoadGames().Single(g => g.Name == "Alpha").Extension);
            }
        }

        [Fact]
        public void TheSignInButtonSignsInOnTheSignInPageAndOutAndInOnTheSettings()
        {
            Drive();
            using (var host = Phone.Start())
            {
                // Signing in from the import page leads on to ImportPage; signing out in the
                // settings brings the sign-in page back on the next import, and signing in there
                // opens ImportPage directly again.
                host.Tap("import");
                host.Tap("Sign in");
                Assert.True(host.Shows("ImportPage"));
                host.Back();
                host.Tap("settings");
                host.Tap("Sign out");
                host.Back();
                host.Tap("import");
                Assert.True(host.Shows("ImportSignInPage"));
                host.Back();
                host.Tap("settings");
                host.Tap("Sign in");
                host.Back();
                host.Tap("import");
                Assert.True(host.Shows("ImportPage"));
            }
        }

        [Fact]
        public void TheCloudDriveListsFoldersAndGamesAndDownloadsThem()
        {
            Drive();
            using (var host = Phone.Start(paid: true))
            {
                host.Tap("import");
                host.Tap("Sign in");
                // Folders and game files are listed in this order, and notes.txt is left out
                // because it is not a game.
                Assert.Equal(new[] { "Sub", "Alpha.sms", "Beta.GG" }, Listed(host, "ListBoxSkyDrive"));
                host.Select("ListBoxSkyDrive", "Sub");
                Assert.Equal(new[] { "Deep.gg" }, Listed(host, "ListBoxSkyDrive"));
                Assert.Contains("Pivot #Pivot \"Sub\"", host.Dump());
                // Refresh reloads the current folder, Sub, rather than returning to the root; the
                // app bar's back button climbs one level.
                host.AppBar("refresh");
                Assert.Equal(new[] { "Deep.gg" }, Listed(host, "ListBoxSkyDrive"));
                host.AppBar("back");
                Assert.Equal(new[] { "Sub", "Alpha.sms", "Beta.GG" }, Listed(host, "ListBoxSkyDrive"));

                // On the paid version selecting a file downloads it at once, so Beta becomes the
                // last saved game.
                host.Select("ListBoxSkyDrive", "Beta.GG");
                Assert.Equal("Beta", MainDataContext.LoadGames().Last().Name);
                // The Cancel answer goes to the re-download prompt that the second selection
                // raises, so Beta is not fetched again.
                host.Answer(MessageBoxResult.Cancel);
                host.Select("ListBoxSkyDrive", "Beta.GG");
                Assert.Contains("message: This file has been already downloaded ! Do you want to download it again ? -> Cancel", host.Output);
                // The downloaded pivot lists files by their drive name, and selecting one opens
                // its game page.
                host.Tap("downloaded");
                Assert.Equal(new[] { "Beta.GG" }, Listed(host, "ListBoxDownloaded"));
                host.Select("ListBoxDownloaded", "Beta.GG");
                Assert.True(host.Shows("GamePage"));
                Assert.Contains("#TextBlockTitle \"Beta\"", host.Dump());
            }
        }

        [Fact]
        public void TheTrialDownloadsOneFileAtATime()
        {
            Drive();
            using (var host = Phone.Start())
            {
                // Ftrack is deleted first, the OK given ahead of the delete answering its
                // confirmation, so the trial starts with no games and its one-game limit leaves
                // room for Alpha.
                host.Tap("create");
                host.Select("JumpList", "Ftrack");
                host.Answer(MessageBoxResult.OK);
                host.AppBar("delete");
                host.Back();
                host.Tap("import");
                host.Tap("Sign in");
                // Both selections happen in one UI-thread call, so Beta is chosen while Alpha's
                // download is still under way and is refused as a second download at the same
                // time.
                host.Invoke(() =>
                {
                    var list = (System.Windows.Controls.ListBox)host.Find("ListBoxSkyDrive");
                    var files = list.ItemsSource.Cast<SonicJewels.ViewModels.SkyDriveElementViewModel>().ToList();
                    list.SelectedItem = files.Single(f => f.Name == "Alpha.sms");
                    list.SelectedItem = files.Single(f => f.Name == "Beta.GG");
                });
                host.WaitIdle();
                Assert.Contains("message: Only one game can be downloaded at the same time on trial version ! Retry later !", host.Output);
                Assert.Equal(new[] { "Alpha" }, MainDataContext.LoadGames().Select(g => g.Name));
                // Selected again once Alpha has finished, Beta now meets the one-game trial limit
                // instead.
                host.Select("ListBoxSkyDrive", "Beta.GG");
                Assert.Contains("message: You can't download more than 1 game(s)", host.Output);
                Assert.Single(MainDataContext.LoadGames());
            }
        }
    }
}
