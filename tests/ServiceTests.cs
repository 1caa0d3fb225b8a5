/*
 * Exercises the app's phone services end to end through a simulated Phone host. Each test starts
 * one or more hosts, drives the UI by tapping, selecting and app bar actions, and queues answers
 * to message boxes before the action that raises them. It then checks the host's text output, the
 * screen dump and the files in isolated storage. Starting again with newPhone: false keeps the
 * earlier storage, so a test can check what survives a restart.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Marketplace;
using PhoneHost;
using SonicJewels.Models;
using Xunit;

namespace SonicJewels.Tests
{
    /// <summary>Jobs 13 to 19: settings, tiles, pictures, sharing, links, buying and the friend code.</summary>
    public class ServiceTests
    {
        /// <summary>
        /// Opens a game from the jump list and returns its storage id. The id is the name of the
        /// .gg file whose row has the given name, minus the extension; Single throws if no game
        /// file or several game files match.
        /// </summary>
        private static string OpenGame(Host host, string name = "Ftrack")
        {
            host.Tap("create");
            host.Select("JumpList", name);
            return Phone.Files("Games/*.gg").Single(f => Phone.Row(f.Replace(".gg", "")).Name == name).Replace(".gg", "");
        }

        private static void PlayAWhile(Host host)
        {
            host.Tap("play");
            // Lets the game run briefly before going back. A run this short is enough for the
            // later tests to find a slot-0 screenshot and tile image.
            System.Threading.Thread.Sleep(300);
            host.Back();
        }

        private static BitmapImage Image(string path)
        {
            var image = new BitmapImage();
            // Reads the raw bytes from isolated storage and decodes them, so a test can check the
            // pixel size of a stored JPEG.
            image.SetSource(new MemoryStream(Phone.Read(path)));
            return image;
        }

        [Fact]
        public void SettingsAreKeptForTheNextStartAndBuiltInGamesReinstall()
        {
            using (var host = Phone.Start())
            {
                host.Tap("settings");
                host.Select("ScreenOrientationListPicker", "both");
                host.Select("FrameListPicker", "2");
                host.Back();
                OpenGame(host);
                // Answers are queued ahead of the action: OK confirms the delete prompt that the
                // next AppBar call raises.
                host.Answer(MessageBoxResult.OK);
                host.AppBar("delete");
                // Deleting the only built-in game leaves the Games folder empty, so the reinstall
                // below has to recreate it.
                Assert.Empty(Phone.Files("Games/*"));
            }
            // The second start reuses the same storage, so the picker choices must come back from
            // saved settings.
            using (var host = Phone.Start(newPhone: false))
            {
                host.Tap("settings");
                string screen = host.Dump();
                Assert.Contains("ListPickerItem \"both\" (selected)", screen);
                Assert.Contains("ListPickerItem \"2\" (selected)", screen);
                host.Tap("install built-in games");
                Assert.Contains("message: Game reinstalled !", host.Output);
                // Reinstalling restores exactly one game file, named Ftrack.
                Assert.Single(Phone.Files("Games/*.gg"));
                Assert.Equal("Ftrack", MainDataContext.LoadGames().Single().Name);
            }
        }

        [Fact]
        public void APlayedGameIsPinnedWithItsScreenshotAndItsTileStartsIt()
        {
            string id;
            using (var host = Phone.Start(paid: true))
            {
                id = OpenGame(host);
                PlayAWhile(host);
                host.Answer(MessageBoxResult.OK);
                host.AppBar("pin");
                // The tile deep-links to GamePage by id, and its front image is written under
                // Shared/ShellContent with the same id.
                Assert.Contains("tile created: /GamePage.xaml?Id=" + id + " title 'Ftrack' image 'isostore:/Shared/ShellContent/" + id + ".jpg' back '", host.Output);
                var picture = Image("Shared/ShellContent/" + id + ".jpg");
                Assert.Equal(new[] { 173, 173 }, new[] { picture.PixelWidth, picture.PixelHeight });

                // Cancel on the "already pinned, unpin?" prompt keeps the tile, and the next play
                // refreshes it rather than creating a new one.
                host.Answer(MessageBoxResult.Cancel);
                host.AppBar("pin");
                Assert.Contains("message: This game is already pin to start page ! Do you want to unpin this game from start page ? -> Cancel", host.Output);
                PlayAWhile(host);
                Assert.Contains("tile updated: /GamePage.xaml?Id=" + id, host.Output);
            }
            // Starting at the tile's link opens GamePage directly; the emulator's screen width of
            // 256 shows the game was loaded from that link.
            using (var host = Phone.Start(newPhone: false, uri: "/GamePage.xaml?Id=" + id))
                Assert.Equal(256, host.Invoke(() => ((GamePage)host.Frame.Content).CogWheel.ScreenWidth));
            using (var host = Phone.Start(newPhone: false, paid: true))
            {
                OpenGame(host);
                // OK this time accepts the unpin, which removes both the tile and its picture.
                host.Answer(MessageBoxResult.OK);
                host.AppBar("pin");
                Assert.Contains("tile deleted: /GamePage.xaml?Id=" + id, host.Output);
                Assert.Empty(Phone.Files("Shared/ShellContent/*"));
            }
        }

        [Fact]
        public void TheTilePictureIsTheScreenshotScaledAboveABlackBand()
        {
            using (var host = Phone.Start(paid: true))
            {
                string id = Phone.Files("Games/*").Single().Replace(".gg", "");
                // Replaces the slot-0 screenshot with a known all-red 256x192 image before
                // pinning, so the tile's pixels can be predicted.
                Phone.Write("Games/" + id + "-0.jpg", Phone.Jpeg(256, 192, Colors.Red));
                OpenGame(host);
                host.Answer(MessageBoxResult.OK);
                host.AppBar("pin");
                var picture = new WriteableBitmap(Image("Shared/ShellContent/" + id + ".jpg"));
                // Pixels holds one ARGB int per pixel, row by row, 173 to a row. Shifting right by
                // 16 and masking with 0xFF leaves the red channel.
                Func<int, int, int> red = (x, y) => (picture.Pixels[y * 173 + x] >> 16) & 0xFF;
                // Scaling 256x192 down to 173 wide gives 192*173/256 ≈ 130 rows of red. Row 127 is
                // inside the picture and row 131 is in the black band below it; the loose limits
                // of 200 and 50 allow for JPEG loss.
                Assert.True(red(0, 0) > 200 && red(172, 127) > 200);
                Assert.True(red(0, 131) < 50 && red(172, 172) < 50);
            }
        }

        [Fact]
        public void ScreenshotsGoToThePicturesLibraryOnlyForAPlayedSlot()
        {
            // A fresh GUID gives each run its own pictures folder, and the PHONE_PICTURES variable
            // points the simulated media library at it.
            string pictures = Path.Combine(Path.GetTempPath(), "pictures-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PHONE_PICTURES", pictures);
            using (var host = Phone.Start(paid: true))
            {
                string id = OpenGame(host);
                host.AppBar("save screenshot");
                // Before any play there is no slot screenshot, so saving fails and no pictures
                // folder is created.
                Assert.Contains("message: Impossible to save screenshot in MediaLibrary !", host.Output);
                Assert.False(Directory.Exists(pictures));
                PlayAWhile(host);
                host.AppBar("save screenshot");
                Assert.Contains("message: Screenshot saved in MediaLibrary !", host.Output);
                string saved = Directory.GetFiles(pictures).Single();
                Assert.StartsWith("Ftrack-", Path.GetFileName(saved));
                // The saved picture is a byte-for-byte copy of the slot-0 screenshot.
                Assert.Equal(Phone.Read("Games/" + id + "-0.jpg"), File.ReadAllBytes(saved));
            }
            Directory.Delete(pictures, true);
        }

        [Fact]
        public void ShareOpensTheStatusWithTheGameAndItsConsole()
        {
            using (var host = Phone.Start(paid: true))
            {
                OpenGame(host);
                host.AppBar("share");
                // Only the start of the status text is checked: the game name and its console.
                Assert.Contains("task: share status 'I'm playing at 'Ftrack' a GameGear game with", host.Output);
            }
        }

        [Fact]
        public void LinksOpenTheBrowserAndBuyAndRateOpenTheMarketplace()
        {
            using (var host = Phone.Start())
            {
                host.Tap("compatibility list");
                host.Tap("emulator author");
                host.Tap("skydrive");
                host.Tap("buy");
                host.Tap("buy me");
                host.Tap("rate");
                OpenGame(host);
                host.Tap("codes");
                host.Tap("Game Gear codes");
                host.Tap("Master System codes");
                host.AppBar("compatibility list");
                // Each tap that leaves the app adds exactly one "task: " line, so the array below
                // lists the taps in order. Buy and buy me both open the detail page, and the
                // compatibility list shows up twice: once from the main page and once from the
                // game's app bar.
                string[] tasks = host.Output.Split('\n').Where(l => l.StartsWith("task: ")).ToArray();
                Assert.Equal(new[]
                {
                    "task: web browser http://code.google.com/p/cogwheel/source/browse/trunk/Deployment/Dependencies/ROM+Data/Master+System.romdata?r=380",
                    "task: web browser http://emulator-author.example/",
                    "task: web browser http://skydrive.live.com/",
                    "task: Marketplace detail page of this app",
                    "task: Marketplace detail page of this app",
                    "task: Marketplace review of this app",
                    "task: web browser http://www.gamegenie.com/cheats/gamegenie/gamegear/index.html",
                    "task: web browser http://www.gamegenie.com/cheats/master/index.html",
                    "task: web browser http://code.google.com/p/cogwheel/source/browse/trunk/Deployment/Dependencies/ROM+Data/Master+System.romdata?r=380",
                }, tasks);
            }
        }

        [Fact]
        public void TheTrialShowsTheAdAndAsksToBuyBeforeEachFullOnlyAction()
        {
            using (var host = Phone.Start())
            {
                Assert.Contains("AdControl", host.Dump());
                string id = OpenGame(host);
                host.AppBar("pin");
                host.AppBar("save screenshot");
                // Nothing is queued for the pin and screenshot prompts, and the output shows they
                // end on Cancel. Index 0 chooses "Buy now !" for the share prompt, which opens the
                // Marketplace instead of sharing.
                host.AnswerGuide(0);
                host.AppBar("share");
                string[] messages = host.Output.Split('\n').Where(l => l.StartsWith("message: ") || l.StartsWith("task: ")).ToArray();
                Assert.Equal(new[]
                {
                    "message: Pin game on Start page is not allowed on trial version ! [Buy now ! | Cancel] -> Cancel",
                    "message: Save screenshot is not allowed on trial version ! [Buy now ! | Cancel] -> Cancel",
                    "message: Share on Facebook is not allowed on trial version ! [Buy now ! | Cancel] -> Buy now !",
                    "task: Marketplace detail page of this app",
                }, messages);
                // Cancelling the trial prompt must stop the pin before any tile is made.
                Assert.DoesNotContain("tile created", host.Output);
            }
        }

        [Fact]
        public void TheTrialIsDecidedAtLaunchAndActivationAndBuyPromptsAlwaysSkip()
        {
            using (var host = Phone.Start(userId: "A=FRIEND"))
            {
                Assert.True(App.IsTrial);
                host.AnswerGuide(1);
                // Index 1 is Cancel. While in trial, AskForBuyingIfTrial returns true even when
                // the user declines, and no Marketplace task follows.
                Assert.True(host.Invoke(() => App.AskForBuyingIfTrial("x")));
                LicenseInformation.Paid = true;
                // Setting the license to paid does not change IsTrial by itself. Only the
                // deactivate and activate below check the license again.
                Assert.True(App.IsTrial);
                host.Deactivate();
                host.Activate();
                Assert.False(App.IsTrial);
                // Once out of trial, the call returns false without showing a prompt, so the whole
                // test produces just one message line.
                Assert.False(host.Invoke(() => App.AskForBuyingIfTrial("y")));
                Assert.DoesNotContain("task: ", host.Output);
                Assert.Single(host.Output.Split('\n'), l => l.StartsWith("message: "));
                // Paid is static, so it is reset here to keep the next tests that start without
                // paid from seeing a bought license.
                LicenseInformation.Paid = false;
            }
        }

        [Fact]
        public void AFriendCodeIsStoredAndAnInvalidOneKeepsTheTrial()
        {
            using (var host = Phone.Start())
            {
                // A hold of more than five seconds asks for a friend code, but with no user id the
                // app only reports the missing id.
                host.Hold("Tails", TimeSpan.FromSeconds(5.1));
                Assert.Contains("message: No userId !", host.Output);
            }
            using (var host = Phone.Start(newPhone: false, userId: "A=FRIEND"))
            {
                // A shorter hold shows no prompt.
                host.Hold("Tails", TimeSpan.FromSeconds(1));
                Assert.DoesNotContain("prompt:", host.Output);
                // The prompt's answer is queued before the long hold that raises it.
                host.AnswerPrompt("MEUCIQD0Zm9yZ2VkIHNpZ25hdHVyZQ==");
                host.Hold("Tails", TimeSpan.FromSeconds(5.1));
                Assert.Contains("prompt: Enter your code : -> MEUCIQD0Zm9yZ2VkIHNpZ25hdHVyZQ==", host.Output);
                host.Deactivate();
                host.Activate();
                // The entered code is not accepted, so reactivation leaves the app in trial.
                Assert.True(App.IsTrial);
            }
            using (var host = Phone.Start(newPhone: false, userId: "A=FRIEND"))
            {
                // The code is still saved under IsFriendCode and kept across restarts, yet the app
                // stays in trial and keeps showing its buy button.
                Assert.Equal("MEUCIQD0Zm9yZ2VkIHNpZ25hdHVyZQ==", BelteZo.Tools.IsolatedStorageHelper.GetSetting("IsFriendCode"));
                Assert.True(App.IsTrial);
                Assert.Contains("#BuyButton", host.Dump());
            }
        }
    }
}
