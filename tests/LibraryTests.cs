/*
 * Tests of the game library. Each one starts the app through Phone.Start, adds games with
 * Games.Add, fakes play history with Games.Played, then taps through the list and game pages.
 * Results are checked both in the dump text and in the stored rows and files. Most of these tests
 * pass paid true, and the slot test restarts unpaid to check that slot commands are refused there.
 * Tests that use the bundled game get its id from the single file in Games.
 */
using System;
using System.Linq;
using System.Windows;
using SonicJewels.Models;
using Xunit;

namespace SonicJewels.Tests
{
    /// <summary>Jobs 3 to 8: the game list, Continue, renaming, deleting, save slots and codes.</summary>
    public class LibraryTests
    {
        private static string[] ListItems(string screen, string list)
        {
            // Skips to the line that holds "#" plus the list name, then takes the following lines
            // while they start with "- " and strips that prefix. For example the lines
            // "#ListBoxLastGames", "  - Game 6", "  - Game 5", "Button" give Game 6 and Game 5. A
            // list that is missing gives an empty array.
            return screen.Split('\n').SkipWhile(l => !l.Contains("#" + list)).Skip(1).TakeWhile(l => l.Trim().StartsWith("- ")).Select(l => l.Trim().Substring(2)).ToArray();
        }

        [Fact]
        public void GameListShowsRecentFavouritesAndAllGamesSortedByLetter()
        {
            using (var host = Phone.Start(paid: true))
            {
                var start = new DateTime(2026, 1, 1);
                for (int i = 1; i <= 6; i++)
                    Games.Played(host, Games.Add(host, "Game " + i + ".sms", (byte)i), start.AddDays(i), i % 3 == 0 ? 0 : 1000 * i);
                // These two games are never played, so they appear only in the letter list.
                Games.Add(host, "10 x.gg", 10);
                Games.Add(host, "9 x.gg", 9);
                host.Tap("create");
                string screen = host.Dump();
                // Newest first, and only five of the six played games: Game 1, the oldest, drops
                // out.
                Assert.Equal(new[] { "Game 6", "Game 5", "Game 4", "Game 3", "Game 2" }, ListItems(screen, "ListBoxLastGames"));
                // Games 3 and 6, which have zero ticks, are left out. The order 5, 4, 2, 1 runs
                // descending both by ticks and by last played.
                Assert.Equal(new[] { "Game 5", "Game 4", "Game 2", "Game 1" }, ListItems(screen, "ListBoxFavoriteGames"));
                // Trimmed lines joined with "|" check the order across lines: in the # group 9 x
                // comes before 10 x, so the numbers sort numerically, and that group comes before
                // the f group.
                Assert.Contains("Button \"#\"|ListBox|- 9 x|- 10 x|Button \"f\"|ListBox|- Ftrack|Button \"g\"", string.Join("|", screen.Split('\n').Select(l => l.Trim())));

                host.Select("ListBoxFavoriteGames", "Game 4");
                Assert.Contains("#TextBlockTitle \"Game 4\"", host.Dump());
                host.Back();
                host.Select("JumpList", "10 x");
                Assert.Contains("#TextBlockTitle \"10 x\"", host.Dump());
            }
            using (var host = Phone.Start(newPhone: false))
            {
                host.Tap("create");
                // Unlike ListItems, this collects every "- " line after #JumpList, across all
                // letter groups. Only the bundled game is expected on this unpaid restart.
                Assert.Equal(new[] { "Ftrack" }, host.Dump().Split('\n').SkipWhile(l => !l.Contains("#JumpList")).Where(l => l.Trim().StartsWith("- ")).Select(l => l.Trim()).Select(l => l.Substring(2)));
            }
        }

        [Fact]
        public void ContinueOpensTheLastPlayedGame()
        {
            using (var host = Phone.Start(paid: true))
            {
                Games.Played(host, Games.Add(host, "Older.sms", 1), new DateTime(2026, 1, 1), 10);
                // Newest has the later LastPlayedTime, and continue is checked on a fresh start,
                // so it has to come from what the first start wrote.
                Games.Played(host, Games.Add(host, "Newest.gg", 2), new DateTime(2026, 2, 1), 10);
            }
            using (var host = Phone.Start(newPhone: false, paid: true))
            {
                host.Tap("continue");
                Assert.True(host.Shows("GamePage"));
                Assert.Contains("#TextBlockTitle \"Newest\"", host.Dump());
            }
        }

        [Fact]
        public void RenameSavesTheTrimmedNameAndUpdatesTheTile()
        {
            using (var host = Phone.Start(paid: true))
            {
                string id = Phone.Files("Games/*").Single().Replace(".gg", "");
                host.Tap("create");
                host.Select("JumpList", "Ftrack");
                // Answer is set before the action that raises the message box it replies to.
                host.Answer(MessageBoxResult.OK);
                host.AppBar("pin");
                host.Tap("edit name");
                host.Type("TextBoxTitle", "  Speedy  ");
                // The second tap on edit name commits the text, and both the row and the tile
                // title must hold it trimmed.
                host.Tap("edit name");
                // The row is polled with WaitFor rather than read once, since it's expected to be
                // written after the tap.
                host.WaitFor(() => Phone.Row(id).Name == "Speedy");
                Assert.Contains("tile updated: /GamePage.xaml?Id=" + id + " title 'Speedy'", host.Output);

                host.Tap("edit name");
                host.Type("TextBoxTitle", "Renamed ");
                // Pressing back while editing also commits the trimmed name and stays on GamePage.
                host.Back();
                Assert.True(host.Shows("GamePage"));
                Assert.Contains("#TextBlockTitle \"Renamed\"", host.Dump());
                host.WaitFor(() => Phone.Row(id).Name == "Renamed");
            }
        }

        [Fact]
        public void DeleteRemovesTheRowTheFilesAndTheTile()
        {
            using (var host = Phone.Start(paid: true))
            {
                var game = Games.Add(host, "Doomed.sms", 7);
                // The other game files are recorded so the test can check that only this game's
                // files are deleted.
                var kept = Phone.Files("Games/*").Where(f => !f.StartsWith(game.Id)).ToArray();
                // A screenshot and two slot states for this game, all of which the delete must
                // remove.
                Phone.Write("Games/" + game.Id + "-0.jpg", Phone.Jpeg(256, 192));
                Phone.Write("States/" + game.Id + "-0.sav", new byte[] { 1 });
                Phone.Write("States/" + game.Id + "-2.sav", new byte[] { 1 });
                host.Tap("create");
                host.Select("JumpList", "Doomed");
                host.Answer(MessageBoxResult.OK);
                host.AppBar("pin");
                // The first delete is answered Cancel and must leave the row; the OK answer
                // deletes it.
                host.Answer(MessageBoxResult.Cancel);
                host.AppBar("delete");
                Assert.NotNull(Phone.Row(game.Id));
                host.Answer(MessageBoxResult.OK);
                host.AppBar("delete");
                Assert.Null(Phone.Row(game.Id));
                Assert.Equal(kept, Phone.Files("Games/*"));
                // States must end up empty, since only this game had states.
                Assert.Empty(Phone.Files("States/*"));
                Assert.Contains("tile deleted: /GamePage.xaml?Id=" + game.Id, host.Output);
                Assert.True(host.Shows("GameListPage"));
                Assert.DoesNotContain("Doomed", host.Dump());
            }
        }

        [Fact]
        public void SlotsAreChosenCopiedPastedAndDeletedInTheFullVersionOnly()
        {
            using (var host = Phone.Start(paid: true))
            {
                string id = Phone.Files("Games/*").Single().Replace(".gg", "");
                // One-byte state and screenshot for slot 1, so the pasted copies can be compared
                // byte for byte.
                Phone.Write("States/" + id + "-1.sav", new byte[] { 42 });
                Phone.Write("Games/" + id + "-1.jpg", new byte[] { 43 });
                host.Tap("create");
                host.Select("JumpList", "Ftrack");
                host.Tap("states");
                host.Tap("slot 1");
                Assert.Contains("RadioButton #RadioButtonSlot1 (x)", host.Dump());
                host.WaitFor(() => Phone.Row(id).Slot == 1);
                // Clearing IsSlot0 on a game that is already on slot 1 must leave Slot at 1.
                Assert.Equal(1, host.Invoke(() => { var game = App.MainViewModel.ReadGame(id); game.IsSlot0 = false; return game.Slot; }));

                // There is no paste target before copy. After copy, the copy button is gone and
                // paste to 2 is offered.
                Assert.DoesNotContain("paste to 2", host.Dump());
                host.Tap("copy");
                Assert.DoesNotContain("\"copy\"", host.Dump());
                host.Answer(MessageBoxResult.OK);
                host.Tap("paste to 2");
                Assert.Equal(new byte[] { 42 }, Phone.Read("States/" + id + "-2.sav"));
                Assert.Equal(new byte[] { 43 }, Phone.Read("Games/" + id + "-2.jpg"));
                Assert.Contains("message: Do you want to copy the slot 1 to the slot 2 ?", host.Output);

                // Cancel keeps the slot 1 file; OK removes it, which leaves only the pasted slot
                // 2.
                host.Answer(MessageBoxResult.Cancel);
                host.Tap("delete");
                Assert.Contains(id + "-1.sav", Phone.Files("States/*"));
                host.Answer(MessageBoxResult.OK);
                host.Tap("delete");
                Assert.Equal(new[] { id + "-2.sav" }, Phone.Files("States/*"));
            }
            using (var host = Phone.Start(newPhone: false))
            {
                host.Tap("create");
                host.Select("JumpList", "Ftrack");
                host.Tap("states");
                Assert.Contains("[states (disabled)]", host.Dump());
                // Unpaid, the states entry is disabled and tapping a slot is expected to throw.
                Assert.Throws<InvalidOperationException>(() => host.Tap("slot 0"));
            }
        }

        [Fact]
        public void CheatCodesAreNormalisedAndAppliedCodesAreSaved()
        {
            using (var host = Phone.Start())
            {
                string id = Phone.Files("Games/*").Single().Replace(".gg", "");
                host.Tap("create");
                host.Select("JumpList", "Ftrack");
                host.Tap("codes");
                // Three inputs: lower case without dashes, nine characters, and a code that is too
                // short and already dashed.
                host.Type("TextBoxCheatCode0", "3a7f1e");
                host.Type("TextBoxCheatCode1", "00aa7f125");
                host.Type("TextBoxCheatCode2", "3A7-F1");
                host.Tap("activate codes");
                string screen = host.Dump();
                // Codes are upper-cased and grouped in threes by dashes. The short third code is
                // marked red.
                Assert.Contains("#TextBoxCheatCode0 [3A7-F1E]\n", screen);
                Assert.Contains("#TextBoxCheatCode1 [00A-A7F-195]\n", screen);
                Assert.Contains("#TextBoxCheatCode2 [3A7-F1] (red)\n", screen);
                // The caret sits at 7, the end of the seven-character "3A7-F1E".
                Assert.Equal(7, ((System.Windows.Controls.TextBox)host.Find("TextBoxCheatCode0")).SelectionStart);
                // Activating only reformats the codes; IsCheatActivated stays false until apply
                // codes.
                Assert.False(Phone.Row(id).IsCheatActivated);
                host.Tap("apply codes");
                Game row = Phone.Row(id);
                Assert.True(row.IsCheatActivated);
                Assert.Equal(new[] { "3A7-F1E", "00A-A7F-195", "3A7-F1" }, new[] { row.CheatCode0, row.CheatCode1, row.CheatCode2 });
            }
        }

        [Fact]
        public void OpeningAGameDeletedMeanwhileSaysSo()
        {
            using (var host = Phone.Start(paid: true))
            {
                var game = Games.Add(host, "Gone.sms", 5);
                host.Tap("create");
                // The game is removed from the Games collection only, and
                // CheckGameAndNavigateToPage must still report it as deleted and stay on
                // GameListPage.
                host.Invoke(() => App.MainViewModel.Games.Remove(game));
                host.Invoke(() => MainPage.CheckGameAndNavigateToPage(game));
                host.WaitIdle();
                Assert.Contains("message: This game has been deleted !", host.Output);
                Assert.True(host.Shows("GameListPage"));
            }
        }
    }
}
