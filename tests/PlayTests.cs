/*
 * Tests that play a game on GamePage and then read the console state saved in a slot file. Play
 * opens a game from the jump list and returns its id, Press sends a held touch followed by a
 * release, and State splits the slot file into fields. Snapshot forces a save by stopping the
 * CogWheel, so a test can compare the state before and after a press without leaving the page.
 * Touch points are fixed screen pixels for the pad zones, the buttons, pause and reset.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Input.Touch;
using PhoneHost;
using Xunit;

namespace SonicJewels.Tests
{
    /// <summary>Job 9: playing a game on the console stand-in.</summary>
    public class PlayTests
    {
        /// <summary>The console's state as saved in a slot: marker x, y, colour, frames.</summary>
        private static string[] State(string id, int slot = 0)
        {
            // ASCII text such as "124 92 FFFFFF n", split at spaces into x, y, colour and frame
            // count.
            return System.Text.Encoding.ASCII.GetString(Phone.Read("States/" + id + "-" + slot + ".sav")).Trim().Split(' ');
        }

        /// <summary>Saves the running console's state now, as leaving does.</summary>
        private static string[] Snapshot(Host host, string id)
        {
            // Stopping the CogWheel writes slot 0, which State then reads.
            host.Invoke(() => ((GamePage)host.Frame.Content).CogWheel.Stop());
            return State(id);
        }

        private static void Press(Host host, float x, float y, int milliseconds = 300)
        {
            host.Touch(1, x, y, TouchLocationState.Pressed);
            // The touch is held for the given time so frames run while it is pressed; the pause
            // after release lets the release be handled.
            Thread.Sleep(milliseconds);
            host.Touch(1, x, y, TouchLocationState.Released);
            Thread.Sleep(100);
        }

        private static string Play(Host host, string name = "Ftrack")
        {
            host.Tap("create");
            host.Select("JumpList", name);
            host.Tap("play");
            Assert.IsType<GamePage>(host.Invoke(() => host.Frame.Content));
            // The id is found by matching each .gg file's row name, since several games can exist.
            return Phone.Files("Games/*.gg").Single(f => Phone.Row(f.Replace(".gg", "")).Name == name).Replace(".gg", "");
        }

        [Fact]
        public void PlayMovesTheMarkerAndLeavingSavesTimesStateAndScreenshot()
        {
            using (var host = Phone.Start())
            {
                string id = Play(host);
                // (200, 595) lies in the middle-right pad zone, which spans x 154 to 224 and y 560
                // to 630 under the grid used in the pad test.
                Press(host, 200, 595);
                host.Back();
                Assert.True(host.Shows("GamePage"));
                string[] state = State(id);
                // A move to the right raises x above its start of 124 while y stays at 92.
                Assert.True(int.Parse(state[0]) > 124);
                Assert.Equal("92", state[1]);
                // The frame count must be even here; after frame skip 3 is chosen, the landscape
                // test expects a multiple of 4.
                Assert.Equal(0, long.Parse(state[3]) % 2);
                Assert.True(Phone.Row(id).TotalPlayedTick > 0);
                Assert.True(Phone.Row(id).LastPlayedTime > DateTime.Now.AddMinutes(-1));
                var screenshot = new BitmapImage();
                screenshot.SetSource(new MemoryStream(Phone.Read("Games/" + id + "-0.jpg")));
                Assert.Equal(new[] { 256, 192 }, new[] { screenshot.PixelWidth, screenshot.PixelHeight });

                // Playing again and leaving without any touch keeps x but adds frames.
                host.Tap("play");
                host.Back();
                string[] again = State(id);
                Assert.Equal(state[0], again[0]);
                Assert.True(long.Parse(again[3]) > long.Parse(state[3]));
            }
        }

        [Fact]
        public void PadZonesButtonsPauseAndResetDriveTheConsole()
        {
            using (var host = Phone.Start())
            {
                string id = Play(host);
                for (int row = 0; row < 3; row++)
                    for (int column = 0; column < 3; column++)
                    {
                        string[] before = Snapshot(host, id);
                        // Each zone is a 70 px square starting at x 14 and y 490, so column c, row
                        // r is centred at (49 + 70c, 525 + 70r); e.g. column 2, row 1 is (189,
                        // 595).
                        Press(host, 14 + 35 + 70 * column, 490 + 35 + 70 * row);
                        string[] after = Snapshot(host, id);
                        // Column 0 must lower x, column 1 keep it and column 2 raise it, and rows
                        // do the same for y, so the centre zone moves nothing.
                        Assert.Equal(column - 1, Math.Sign(int.Parse(after[0]) - int.Parse(before[0])));
                        Assert.Equal(row - 1, Math.Sign(int.Parse(after[1]) - int.Parse(before[1])));
                    }
                Press(host, 300, 600);
                Assert.Equal("FF0000", Snapshot(host, id)[2]);
                Press(host, 420, 600);
                Assert.Equal("0000FF", Snapshot(host, id)[2]);

                // (280, 760) toggles pause. While paused, a right press leaves x unchanged; after
                // the second toggle, the press moves it.
                Press(host, 280, 760);
                string[] paused = Snapshot(host, id);
                Press(host, 200, 595);
                Assert.Equal(paused[0], Snapshot(host, id)[0]);
                Press(host, 280, 760);
                Press(host, 200, 595);
                Assert.NotEqual(paused[0], Snapshot(host, id)[0]);

                // Reset at (190, 760) asks first: Cancel keeps the position, OK restores 124, 92,
                // FFFFFF.
                host.Answer(MessageBoxResult.Cancel);
                Press(host, 190, 760);
                Assert.NotEqual("124", Snapshot(host, id)[0]);
                host.Answer(MessageBoxResult.OK);
                Press(host, 190, 760);
                Assert.Equal(new[] { "124", "92", "FFFFFF" }, Snapshot(host, id).Take(3));
            }
        }

        [Fact]
        public void LandscapeAndFrameSkipOfTheSettingsTakeEffectInTheFullVersion()
        {
            using (var host = Phone.Start(paid: true))
            {
                host.Tap("settings");
                host.Select("ScreenOrientationListPicker", "landscape");
                host.Select("FrameListPicker", "3");
                host.Back();
                string id = Play(host);
                Assert.Equal(PageOrientation.LandscapeLeft, host.Invoke(() => ((GamePage)host.Frame.Content).Orientation));
                // In landscape the right pad point is (192, 374), not the portrait (200, 595).
                Press(host, 12 + 180, 268 + 106);
                host.Back();
                string[] state = State(id);
                Assert.True(int.Parse(state[0]) > 124);
                Assert.Equal(0, long.Parse(state[3]) % 4);
            }
        }

        [Fact]
        public void TurningThePhoneMovesTheTouchZones()
        {
            using (var host = Phone.Start(paid: true))
            {
                host.Tap("settings");
                host.Select("ScreenOrientationListPicker", "both");
                host.Back();
                string id = Play(host);
                // Turning to landscape must move the zones: the portrait point leaves x at 124 and
                // the landscape point raises it.
                host.Rotate(PageOrientation.LandscapeRight);
                Press(host, 200, 595);
                Assert.Equal("124", Snapshot(host, id)[0]);
                Press(host, 12 + 180, 268 + 106);
                Assert.True(int.Parse(Snapshot(host, id)[0]) > 124);
            }
        }

        [Fact]
        public void AGameThatCantStartSaysWhyAndGoesBack()
        {
            using (var host = Phone.Start())
            {
                string id = Phone.Files("Games/*").Single().Replace(".gg", "");
                host.Tap("create");
                host.Select("JumpList", "Ftrack");
                host.Tap("codes");
                // An invalid code makes play show its message and stay on GamePage.
                host.Type("TextBoxCheatCode0", "nope");
                host.Tap("activate codes");
                host.Tap("apply codes");
                host.AppBar("play");
                Assert.Contains("message: Invalid Game Genie code 'nope'", host.Output);
                Assert.True(host.Shows("GamePage"));

                host.Tap("activate codes");
                host.Tap("apply codes");
                using (var store = Phone.Store) store.DeleteFile("Games/" + id + ".gg");
                host.AppBar("play");
                // The message now names the missing ROM, so the codes no longer stop the start.
                Assert.Contains("message: ROM not found: Games/" + id + ".gg", host.Output);
                Assert.True(host.Shows("GamePage"));
                // A failed start leaves no state file and no LastPlayedTime.
                Assert.Empty(Phone.Files("States/*"));
                Assert.Null(Phone.Row(id).LastPlayedTime);
            }
        }

        [Fact]
        public void ATileStartsThePlayPageOfItsGameOrAnEmptyOneForADeletedGame()
        {
            string id;
            using (var host = Phone.Start())
                id = Phone.Files("Games/*").Single().Replace(".gg", "");
            using (var host = Phone.Start(newPhone: false, uri: "/GamePage.xaml?Id=" + id))
            {
                // A ScreenWidth of 256 means the console runs the game; -1 for an unknown id means
                // an empty page, and back from it still exits without a crash.
                Assert.Equal(256, host.Invoke(() => ((GamePage)host.Frame.Content).CogWheel.ScreenWidth));
                host.Back();
                Assert.True(host.HasExited);
                // Leaving a page started from a tile still records LastPlayedTime.
                Assert.NotNull(Phone.Row(id).LastPlayedTime);
            }
            using (var host = Phone.Start(newPhone: false, uri: "/GamePage.xaml?Id=DEADBEEF-1"))
            {
                Assert.Equal(-1, host.Invoke(() => ((GamePage)host.Frame.Content).CogWheel.ScreenWidth));
                host.Back();
                Assert.True(host.HasExited);
                Assert.Null(host.Crash);
            }
        }
    }
}
