/*
 * Tests that drive the app through the Host returned by Phone.Start, reading each screen as text
 * through Dump and the isolated store through Phone's helpers. The first test starts the app twice
 * and keeps the game id from the first run, so it can check that the second run, started with
 * newPhone false, still finds that one game. The other tests work with navigation: one builds a
 * NavigationManagerControl directly, and one taps and presses back until the host reports that the
 * app has exited.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using BelteZo.Controls;
using SonicJewels.Models;
using Xunit;

namespace SonicJewels.Tests
{
    /// <summary>Jobs 1 and 2: launching and moving between the screens.</summary>
    public class LaunchTests
    {
        [Fact]
        public void FirstLaunchInstallsTheBundledGameAndALaterLaunchReusesIt()
        {
            // The id is declared outside both using blocks so the file found on the first start
            // can be compared with what the second start shows.
            string id;
            using (var host = Phone.Start(userId: "A=TESTUSER"))
            {
                string screen = host.Dump();
                Assert.Contains("\"version 1.0.0\"", screen);
                Assert.Contains("[A=TESTUSER]", screen);
                Assert.Contains("#BuyButton \"buy\"", screen);
                Assert.Contains("AdControl", screen);
                Assert.DoesNotContain("continue", screen);
                using (var store = Phone.Store)
                    Assert.All(new[] { "Games", "States", "Datas", "Downloads" }, d => Assert.True(store.DirectoryExists(d)));
                // Single throws unless Datas holds exactly one file.
                Assert.Equal("Datas/database.sdf", "Datas/" + Phone.Files("Datas/*").Single());
                string file = Phone.Files("Games/*").Single();
                // The id is the game file name without .gg, and the same id keys the row that
                // Phone.Row reads.
                id = file.Replace(".gg", "");
                Assert.Equal(new byte[32768], Phone.Read("Games/" + file));
                Assert.Equal("Ftrack", Phone.Row(id).Name);
            }
            using (var host = Phone.Start(newPhone: false))
            {
                host.Tap("create");
                // Counts the lines that are exactly "- Ftrack" once trimmed, so a second install
                // would make the count 2.
                Assert.Equal(1, host.Dump().Split('\n').Count(l => l.Trim() == "- Ftrack"));
                Assert.Equal(new[] { id + ".gg" }, Phone.Files("Games/*"));
                Assert.Equal(id, MainDataContext.LoadGames().Single().Id);
                // userId is left null on this start, so PHONE_ANID is cleared.
                Assert.DoesNotContain("A=TESTUSER", host.Dump());
            }
        }

        [Fact]
        public void TheFirstScreenNavigatedToIsShownAsTheRootThatGoBackKeeps()
        {
            using (var host = Phone.Start())
            {
                host.Invoke(() =>
                {
                    var navigation = new NavigationManagerControl();
                    var root = new Grid { Visibility = Visibility.Collapsed };
                    // Navigating to the first screen must make the collapsed root visible, and
                    // GoBack with nothing behind it must keep it as FirstControl.
                    navigation.Navigate(root, null, false);
                    Assert.Equal(Visibility.Visible, root.Visibility);
                    navigation.GoBack(null, false);
                    Assert.Same(root, navigation.FirstControl);
                });
            }
        }

        [Fact]
        public void ScreensOpenAndTheBackKeyReturnsThenLeaves()
        {
            using (var host = Phone.Start())
            {
                host.Tap("create");
                Assert.True(host.Shows("GameListPage"));
                host.Tap("f");
                // The z button must be present but disabled; one back press removes it and stays
                // on GameListPage.
                Assert.Contains("Button \"z\" (disabled)", host.Dump());
                host.Back();
                Assert.True(host.Shows("GameListPage"));
                Assert.DoesNotContain("Button \"z\"", host.Dump());
                host.Back();
                Assert.True(host.Shows("StartPage"));

                host.Tap("settings");
                Assert.True(host.Shows("SettingsPage"));
                host.Back();
                host.Tap("import");
                Assert.True(host.Shows("ImportSignInPage"));
                host.Tap("Sign in");
                Assert.True(host.Shows("ImportPage"));
                host.Back();
                Assert.True(host.Shows("StartPage"));
                // Once signed in, a later import skips ImportSignInPage.
                host.Tap("import");
                Assert.True(host.Shows("ImportPage"));
                host.Back();
                // The first back from ImportPage lands on StartPage, and only the next back, on
                // the root screen, exits the app.
                Assert.False(host.HasExited);
                host.Back();
                Assert.True(host.HasExited);
                Assert.Null(host.Crash);
                // Carriage returns are removed first, so the line ending of the output doesn't
                // matter.
                Assert.EndsWith("app closed\n", host.Output.Replace("\r", ""));
            }
        }
    }
}
