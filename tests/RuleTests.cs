/*
 * Unit tests for the library and app pieces the UI tests rest on. Most build the piece directly:
 * service registration, value conversion, name sorting, touch zones, bitmap effects, crypto checks
 * and the jump list. One test starts a Host to run fades and a timer through it. Parallel runs are
 * disabled for the assembly because the tests share the isolated store, the static licence flag
 * and the PHONE_ANID variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using BelteZo.Converters;
using BelteZo.Extenders;
using BelteZo.Xna.Tools;
using Vector2 = Microsoft.Xna.Framework.Vector2;
using Microsoft.Xna.Framework.Input.Touch;
using Renlavio.Phone;
using SonicJewels;
using SonicJewels.Crypto;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SonicJewels.Tests
{
    /// <summary>The rules the jobs rest on that need no phone.</summary>
    public class RuleTests
    {
        [Fact]
        public void AppServiceProviderRefusesBadArgumentsAndUnknownTypes()
        {
            var services = new AppServiceProvider();
            // AddService refuses a null type or object, an object not of the type (3 for string),
            // and a second object for a type already added.
            Assert.Throws<ArgumentNullException>(() => services.AddService(null, "x"));
            Assert.Throws<ArgumentNullException>(() => services.AddService(typeof(string), null));
            Assert.Throws<ArgumentException>(() => services.AddService(typeof(string), 3));
            services.AddService(typeof(IComparable), "x");
            Assert.Throws<ArgumentException>(() => services.AddService(typeof(IComparable), "y"));
            Assert.Equal("x", services.GetService(typeof(IComparable)));
            // GetService throws KeyNotFoundException for a type never added or since removed, and
            // removing an absent type again doesn't throw.
            Assert.Throws<KeyNotFoundException>(() => services.GetService(typeof(string)));
            services.RemoveService(typeof(IComparable));
            services.RemoveService(typeof(IComparable));
            Assert.Throws<KeyNotFoundException>(() => services.GetService(typeof(IComparable)));
        }

        [Fact]
        public void VisibilityConverterMapsIntsNullsObjectsAndInverts()
        {
            var converter = new VisibilityConverter();
            Func<object, object, object> convert = (value, parameter) => converter.Convert(value, typeof(Visibility), parameter, null);
            // Without a parameter, non-zero ints and non-null objects are Visible, and zero and
            // null are Collapsed.
            Assert.Equal(Visibility.Visible, convert(3, null));
            Assert.Equal(Visibility.Collapsed, convert(0, null));
            Assert.Equal(Visibility.Collapsed, convert(null, null));
            Assert.Equal(Visibility.Visible, convert(new object(), null));
            Assert.Equal(Visibility.Collapsed, convert(false, "false"));
            // A "true" parameter inverts, so true becomes Collapsed and null Visible; with
            // "false", false stays Collapsed as it would be without a parameter.
            Assert.Equal(Visibility.Collapsed, convert(true, "true"));
            Assert.Equal(Visibility.Visible, convert(null, "true"));
            Assert.Throws<NotSupportedException>(() => converter.ConvertBack(Visibility.Visible, typeof(bool), null, null));
        }

        [Fact]
        public void StringWithIndexComparerSortsNumericPrefixesAsNumbers()
        {
            var comparer = new StringWithIndexComparer();
            // Leading digits compare as numbers, so "9 x" sorts before "10 x". "07 a" equals "7
            // b", so only the number decides between them.
            Assert.True(comparer.Compare("9 x", "10 x") < 0);
            Assert.True(comparer.Compare("10 x", "9 x") > 0);
            Assert.Equal(0, comparer.Compare("07 a", "7 b"));
            Assert.True(comparer.Compare("b", "a") > 0);
            // When one side has no leading number, or the number is 99999999999, the result must
            // equal string.Compare's.
            Assert.Equal(string.Compare("10 x", "abc"), comparer.Compare("10 x", "abc"));
            Assert.Equal(string.Compare("99999999999 a", "1 a"), comparer.Compare("99999999999 a", "1 a"));
        }

        private static TouchCollection Touches(params TouchLocation[] touches) { return new TouchCollection(touches); }

        [Fact]
        public void TouchScreenTracksOneTouchPressedInsideIt()
        {
            // The zone starts at (100, 200) and is 50 wide and 40 high; events report points
            // relative to its top-left, e.g. (110, 210) gives 10,10.
            var zone = new TouchScreen(new Vector2(100, 200), 50, 40);
            var events = new List<string>();
            zone.SurfacePressed += (s, p) => events.Add("pressed " + p.X + "," + p.Y);
            zone.SurfaceMoved += (s, p) => events.Add("moved " + p.X + "," + p.Y);
            zone.SurfaceReleased += (s, p) => events.Add("released " + p.X + "," + p.Y);

            // A press at x 99, just left of the zone, is ignored, and so is the later move of that
            // touch.
            zone.Update(Touches(new TouchLocation(1, TouchLocationState.Pressed, new Vector2(99, 210))));
            zone.Update(Touches(new TouchLocation(2, TouchLocationState.Moved, new Vector2(110, 210))));
            Assert.Empty(events);

            zone.Update(Touches(new TouchLocation(3, TouchLocationState.Pressed, new Vector2(110, 210))));
            // A second press (id 4) while touch 3 is held is ignored. Touch 3 keeps reporting
            // outside the zone: (300, 300) gives 200,100.
            zone.Update(Touches(new TouchLocation(4, TouchLocationState.Pressed, new Vector2(120, 220)),
                                new TouchLocation(3, TouchLocationState.Moved, new Vector2(300, 300))));
            zone.Update(Touches(new TouchLocation(3, TouchLocationState.Released, new Vector2(140, 230))));
            // After its release, moves with the same id are ignored.
            zone.Update(Touches(new TouchLocation(3, TouchLocationState.Moved, new Vector2(120, 220))));
            Assert.Equal(new[] { "pressed 10,10", "moved 200,100", "released 40,30" }, events);
        }

        private static WriteableBitmap Bitmap(params int[] pixels)
        {
            var bitmap = new WriteableBitmap(pixels.Length, 1);
            // One row of packed ARGB ints.
            pixels.CopyTo(bitmap.Pixels, 0);
            return bitmap;
        }

        [Fact]
        public void TintAndContrastComputeFromLuminanceAndKeepAlpha()
        {
            var source = Bitmap(unchecked((int)0xFFFFFFFF), unchecked((int)0x80102030));
            var tinted = source.Tint(Color.FromArgb(255, 255, 0, 128));
            // White has full luminance, so each channel is the tint scaled by 255/256: 255 → 0xFE,
            // 128 → 0x7F. Alpha gets the same scaling, 0xFF → 0xFE and 0x80 → 0x7F.
            Assert.Equal(unchecked((int)0xFEFE007F), tinted.Pixels[0]);
            // The weights 6966 + 23436 + 2366 sum to 32768, so >> 15 keeps the luminance in
            // 0..255.
            int lum = (0x10 * 6966 + 0x20 * 23436 + 0x30 * 2366) >> 15;
            Assert.Equal(unchecked((int)0x7F000000) | ((lum * 255 >> 8) << 16) | ((lum * 128) >> 8), tinted.Pixels[1]);
            // The source is unchanged, so Tint returns a new bitmap.
            Assert.Equal(unchecked((int)0xFFFFFFFF), source.Pixels[0]);

            var contrasted = Bitmap(unchecked((int)0xFF80C040), unchecked((int)0x10F00010)).Contrast(0.1f, 0.15f);
            // 1.15 squared in 15-bit fixed point, 43335.
            int ifactor = (int)(1.15f * 1.15f * 32768f);
            // Each channel gains 25 capped at 255, is scaled around 128 and clamped to 0..255,
            // e.g. 0x80 → 153 → (25 × 43335 >> 15) + 128 = 161.
            Func<int, int> expect = c => Math.Max(0, Math.Min(255, (((Math.Min(255, c + 25)) - 128) * ifactor >> 15) + 128));
            Assert.Equal(unchecked((int)0xFF000000) | (expect(0x80) << 16) | (expect(0xC0) << 8) | expect(0x40), contrasted.Pixels[0]);
            // Both alphas, 0xFF and 0x10, pass unchanged.
            Assert.Equal(0x10000000 | (expect(0xF0) << 16) | (expect(0x00) << 8) | expect(0x10), contrasted.Pixels[1]);
        }

        [Fact]
        public void LibraryCallsFadeWaitCopyAndFilter()
        {
            using (var host = Tests.Phone.Start())
            {
                var element = new Grid();
                var done = new List<string>();
                host.Invoke(() => element.FadeOut(e => done.Add("out " + e.Opacity)));
                host.WaitIdle();
                // FadeOut must end at opacity 0 and FadeIn at 1, each giving its callback the
                // element.
                host.Invoke(() => element.FadeIn(e => done.Add("in " + e.Opacity), 0.5, 100));
                DateTime started = DateTime.UtcNow;
                // The callback must run on the thread named "UI thread" at least 150 ms after the
                // start.
                host.Invoke(() => BelteZo.Tools.ExpressTimer.Execute(150, () => done.Add("timer on " + System.Threading.Thread.CurrentThread.Name)));
                host.WaitIdle();
                Assert.Equal(new[] { "out 0", "in 1" }, done.Take(2));
                Assert.Equal("timer on UI thread", done[2]);
                Assert.True(DateTime.UtcNow - started >= TimeSpan.FromMilliseconds(150));
            }
            Assert.Equal(new[] { 3, 1, 2 }, new[] { 3, 1, 2 }.ToObservableCollection());
            // A white pixel through ToSepia and ToBlackAndWhite must give these fixed values, both
            // with alpha 0xFE.
            Assert.Equal(unchecked((int)0xFEEFB746), Bitmap(-1).ToSepia().Pixels[0]);
            Assert.Equal(unchecked((int)0xFEFFFFFF), Bitmap(-1).ToBlackAndWhite().Pixels[0]);
        }

        [Fact]
        public void CryptoDataRefusesEveryCodeItCantVerify()
        {
            // The variable is saved here and restored in finally, so later tests see it as it was.
            string before = Environment.GetEnvironmentVariable("PHONE_ANID");
            try
            {
                Environment.SetEnvironmentVariable("PHONE_ANID", "A=0123456789ABCDEF");
                Assert.Equal("A=0123456789ABCDEF", CryptoData.GetUserId());
                // IsFriend must be false for null, empty and non-Base64 text, and for two
                // arbitrary 64-byte codes.
                Assert.False(CryptoData.IsFriend(null));
                Assert.False(CryptoData.IsFriend(""));
                Assert.False(CryptoData.IsFriend("not a code!"));
                Assert.False(CryptoData.IsFriend(Convert.ToBase64String(new byte[64])));
                Assert.False(CryptoData.IsFriend(Convert.ToBase64String(Enumerable.Range(1, 64).Select(i => (byte)i).ToArray())));
                Environment.SetEnvironmentVariable("PHONE_ANID", null);
                // With the variable cleared, GetUserId returns null and IsFriend stays false.
                Assert.Null(CryptoData.GetUserId());
                Assert.False(CryptoData.IsFriend(Convert.ToBase64String(new byte[64])));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONE_ANID", before);
            }
        }

        [Fact]
        public void JumpListGroupsByFirstLetterAndRegroupsOnChanges()
        {
            var games = new System.Collections.ObjectModel.ObservableCollection<string> { "10 x", "b", "9 x", "Alpha", "?", "apple" };
            var jumpList = new JumpList { ItemsSource = games };
            Func<string, JumpListLetter> letter = t => jumpList.LetterItems.Single(l => l.Text == t);
            // "#" collects the names that don't start with a letter (10 x, 9 x, ?). Case is
            // ignored, so Alpha and apple share "a".
            Assert.Equal(3, letter("#").Count);
            Assert.Equal(2, letter("a").Count);
            Assert.True(letter("b").HasItems);
            Assert.False(letter("c").HasItems);
            var groups = ((StackPanel)((Grid)jumpList.Content).Children[0]).Children.OfType<ListBox>().ToList();
            // The first group lists 9 x before 10 x, so it sorts numerically; "?" is filtered out
            // because its place isn't asserted.
            Assert.Equal(new[] { "9 x", "10 x" }, groups[0].ItemsSource.Cast<string>().Where(s => s != "?"));

            // Changes to the source collection regroup at once: b loses its only item and c gains
            // one.
            games.Remove("b");
            games.Add("c");
            Assert.False(letter("b").HasItems);
            Assert.Equal(1, letter("c").Count);

            object selected = null;
            jumpList.SelectedItemChanged += (s, e) => selected = jumpList.SelectedItem;
            // The ListBoxes are read again after the changes, before the selection.
            groups = ((StackPanel)((Grid)jumpList.Content).Children[0]).Children.OfType<ListBox>().ToList();
            // Selecting in a group raises SelectedItemChanged with that item and then clears the
            // group's own selection.
            groups.Last().SelectedItem = "c";
            Assert.Equal("c", selected);
            Assert.Null(groups.Last().SelectedItem);
        }
    }
}
