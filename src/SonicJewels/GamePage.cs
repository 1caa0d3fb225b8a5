/*
 * Runs an emulator session on a phone page and draws it with XNA. On arrival, OnNavigatedTo loads
 * the chosen game, its optional cheat codes and the overlay textures, sizes the touch regions and
 * starts a GameTimer. Each Update tick polls the touch panel and feeds every touch surface, whose
 * press, move and release events set CogWheel key states. Each Draw tick runs skipFrame unrendered
 * frames plus one rendered frame and scales the result into screenDestination, under the portrait
 * console image or translucent landscape controls. Leaving the page adds the play time, stops the
 * timer and emulator, saves a screenshot and releases graphics sharing. Textures must be loaded
 * before CreateTouchs and ChangeOrientation run, because both read texture sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using SonicJewels.CogWheel;
using System.IO;
using Microsoft.Phone.Info;
using Microsoft.Phone.Shell;
using SonicJewels.ViewModels;
using BelteZo.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Advertising.Mobile.UI;
using BelteZo.Xna.Tools;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;


namespace SonicJewels
{
    public partial class GamePage : PhoneApplicationPage
    {


        public CogWheel.CogWheel CogWheel { get { return _CogWheel; } }
        /// <summary>
        /// Created once with the page, so the same emulator instance is started on each arrival and
        /// stopped in SaveData.
        /// </summary>
        private CogWheel.CogWheel _CogWheel = new CogWheel.CogWheel();

        private ContentManager contentManager;

        private GameTimer timer;
        private SpriteBatch spriteBatch;
        private Rectangle screenDestination;


        /// <summary>
        /// Two textures used as a double buffer. OnDraw fills the back texture and then swaps, so
        /// after a draw the front holds the newest frame and the back holds the one before it,
        /// which SaveData writes as the screenshot.
        /// </summary>
        private Texture2D textureScreenFront;
        private Texture2D textureScreenBack;
        private Texture2D textureConsole;
        private Texture2D texturePaddleLandscape;
        private Texture2D textureButton1Landscape;
        private Texture2D textureButton2Landscape;
        private Texture2D textureResetLandscape;
        private Texture2D texturePauseLandscape;

        private SpriteFont font;
        private Vector2 positionConsole;
        private Vector2 positionPaddleLandscape = new Vector2(0, 0);
        private Vector2 positionButton1Landscape;
        private Vector2 positionButton2Landscape;
        private Vector2 positionResetLandscape;
        private Vector2 positionPauseLandscape;

        /// <summary>
        /// Count of emulated frames run without display before each displayed frame. It also
        /// stretches the timer interval, so the emulated rate stays near 60 frames per second.
        /// </summary>
        int skipFrame;

        /// <summary>
        /// Set when the timer starts; SaveData adds the time from here to the exit to the game's
        /// total.
        /// </summary>
        DateTime startGame;

        TouchScreen paddle, buttonPause, buttonA, buttonB, buttonReset;
        List<TouchScreen> touchs = new List<TouchScreen>();

        /// <summary>
        /// While true, OnDraw only clears to black and no longer advances the emulator.
        /// </summary>
        private bool isExiting = false;

        


        public GamePage()
        {
            InitializeComponent();


            // Trial mode fixes portrait orientation and skips one frame per draw, whatever the
            // saved settings say.
            if (App.IsTrial)
            {
                SupportedOrientations = SupportedPageOrientation.Portrait;
                skipFrame = 1;
            }
            else
            {
                SupportedOrientations = App.MainViewModel.SupportedOrientation;
                skipFrame = App.MainViewModel.SkipFrame;
            }

            contentManager = (Application.Current as App).Content;

          


            timer = new GameTimer();
            // 166667 ticks of 100 ns is about 1/60 s, and each draw covers 1 + skipFrame emulated
            // frames. With skipFrame 1 the interval is 333334 ticks (about 33 ms), so there are 30
            // draws a second, each running 2 frames.
            int frequency = 166667 + 166667 * skipFrame;
            timer.UpdateInterval = TimeSpan.FromTicks(frequency);

            // there is also a FrameAction event you can wire up instead that takes care of the passed of elapsed time calculation for you.
            timer.Update += OnUpdate;
            timer.Draw += OnDraw;
        }

        protected override void OnOrientationChanged(OrientationChangedEventArgs e)
        {
            ChangeOrientation();
            base.OnOrientationChanged(e);
        }

        private void ChangeOrientation()
        {

            //if changing from 0 to 90 degree, else from 90 degree to 0
            PageOrientation currentOrientation = this.Orientation;

            // The flag is true for the two landscape orientations, so the first branch below lays
            // out portrait and the second lays out landscape.
            bool isPortrait = (currentOrientation == PageOrientation.LandscapeLeft) || (currentOrientation == PageOrientation.LandscapeRight);

            if (!isPortrait)
            {
                int largeur = 480;
                // Keeps the 256:192 aspect across the 480-pixel width: 480 * 192 / 256 = 360, and
                // (414 - 360) / 2 = 27 gives a rectangle at (0, 27) sized 480 x 360.
                int hauteur = (largeur * 192 / 256);
                screenDestination = new Rectangle(0, (414 - hauteur) / 2, largeur, hauteur);
                SystemTray.IsVisible = true;
            }
            else if (isPortrait)
            {
                int hauteur = 480;
                // Fills the 480-pixel height at 256:192: 480 * 256 / 192 = 640, centred on the
                // 800-pixel width at x = (800 - 640) / 2 = 80.
                int largeur = (hauteur * 256 / 192);
                screenDestination = new Rectangle((800 - largeur) / 2, 0, largeur, hauteur);
                SystemTray.IsVisible = false;
            }

            // The flag passed here is true in landscape, which is what ChangeTouchOrientation
            // expects in its parameter.
            ChangeTouchOrientation(isPortrait);


        }

        private GameViewModel SelectedGame { get; set; }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            isExiting = false;

            MainViewModel.EnsureAllDirectoriesExist();
            string gameId = NavigationContext.QueryString["Id"];
            GameViewModel game = App.MainViewModel.ReadGame(gameId);
            // With no matching game the method returns before sharing mode, textures and the timer
            // are set up.
            if (game == null)
                return;
            SelectedGame = game;
            string filenameToGame = game.IsoStoreFullFilenameToGame;
            string filenameToState = game.IsoStoreFullFilenameToState;
            // Sharing mode hands the graphics device to XNA drawing for this page. It is turned
            // off again in OnNavigatedFrom, or below when the emulator can't start.
            SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(true);
            spriteBatch = new SpriteBatch(SharedGraphicsDeviceManager.Current.GraphicsDevice);




            textureConsole = contentManager.Load<Texture2D>("Paddle");
            // Bottom-aligns the console image on the 800-pixel-tall portrait screen.
            positionConsole = new Vector2(0f, 800f - textureConsole.Height);
            texturePaddleLandscape = contentManager.Load<Texture2D>("PaddleLandscape");
            textureButton1Landscape = contentManager.Load<Texture2D>("Button1Landscape");
            textureButton2Landscape = contentManager.Load<Texture2D>("Button2Landscape");
            textureResetLandscape = contentManager.Load<Texture2D>("ButtonResetLandscape");
            texturePauseLandscape = contentManager.Load<Texture2D>("ButtonPauseLandscape");
            // Landscape controls on an 800 x 480 screen: the pad sits bottom-left 12 pixels in,
            // button 1 sits just left of button 2 with a 2-pixel gap at bottom-right, and Reset
            // sits left of Pause at top-right.
            positionPaddleLandscape = new Vector2(12, 480 - texturePaddleLandscape.Height);
            positionButton1Landscape = new Vector2(800 - textureButton1Landscape.Width - textureButton2Landscape.Width - 2, 480 - textureButton1Landscape.Height);
            positionButton2Landscape = new Vector2(800 - textureButton2Landscape.Width, 480 - textureButton2Landscape.Height);
            positionResetLandscape = new Vector2(800 - textureResetLandscape.Width - texturePauseLandscape.Width, 0);
            positionPauseLandscape = new Vector2(800 - texturePauseLandscape.Width, 0);
            font = contentManager.Load<SpriteFont>("SegoeUI");



            // CreateTouchs needs textureConsole loaded, and ChangeOrientation needs the surfaces
            // it creates and the landscape positions set above.
            CreateTouchs();
            ChangeOrientation();

            try
            {
                List<string> cheats = new List<string>();
                // The three codes are passed as stored; with cheats off the emulator gets an empty
                // list.
                if (game.IsCheatActivated)
                {
                    cheats.Add(game.CheatCode0);
                    cheats.Add(game.CheatCode1);
                    cheats.Add(game.CheatCode2);
                }
                CogWheel.Start(filenameToGame, filenameToState, cheats);
            }
            catch (Exception ex)
            {
                // Clearing SelectedGame makes OnNavigatedFrom skip saving. Sharing mode is
                // released because the timer never starts, and errors from GoBack are ignored.
                SelectedGame = null;
                SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false);
                MessageBox.Show(ex.Message);
                try { NavigationService.GoBack(); } catch { }
                return;
            }

            timer.Start();
            // The play-time clock starts only after the emulator started and the timer runs.
            startGame = DateTime.Now;
            base.OnNavigatedTo(e);
        }


        /// <summary>
        /// Rebuilds all five surfaces in portrait layout relative to the top of the console image,
        /// and wires each surface's events to the handlers below. The Reset and Pause rectangles
        /// set here are replaced with other portrait values by ChangeTouchOrientation, which
        /// OnNavigatedTo calls right after this.
        /// </summary>
        public void CreateTouchs()
        {
            touchs.Clear();

            int offsetY = (800 - textureConsole.Height);

            buttonA = new TouchScreen(new Vector2(244, offsetY+130), 115, 143);
            buttonA.SurfacePressed += new SurfacePressedHandler(buttonA_SurfacePressed);
            buttonA.SurfaceReleased += new SurfaceReleasedHandler(buttonA_SurfaceReleased);
            touchs.Add(buttonA);

            buttonB = new TouchScreen(new Vector2(365, offsetY+130), 115, 143);
            buttonB.SurfacePressed += new SurfacePressedHandler(buttonB_SurfacePressed);
            buttonB.SurfaceReleased += new SurfaceReleasedHandler(buttonB_SurfaceReleased);
            touchs.Add(buttonB);

            // Reset has only a release handler, so it acts when the finger lifts.
            buttonReset = new TouchScreen(new Vector2(123, offsetY+272), 98, 68);
            buttonReset.SurfaceReleased += new SurfaceReleasedHandler(buttonReset_SurfaceReleased);
            touchs.Add(buttonReset);

            buttonPause = new TouchScreen(new Vector2(259, offsetY+272), 98, 68);
            buttonPause.SurfaceReleased += new SurfaceReleasedHandler(buttonPause_SurfaceReleased);
            buttonPause.SurfacePressed += new SurfacePressedHandler(buttonPause_SurfacePressed);
            touchs.Add(buttonPause);

            paddle = new TouchScreen(new Vector2(14, offsetY+76), 212, 212);
            paddle.SurfacePressed += new SurfacePressedHandler(paddle_SurfacePressed);
            paddle.SurfaceReleased += new SurfaceReleasedHandler(paddle_SurfaceReleased);
            paddle.SurfaceMoved += new SurfaceMovedHandler(paddle_SurfaceMoved);
            touchs.Add(paddle);
        }

        /// <summary>
        /// In portrait the regions use fixed offsets from the top of the console image. In
        /// landscape each region takes the position and size of its overlay texture, so touches
        /// match what OnDraw shows.
        /// </summary>
        public void ChangeTouchOrientation(bool isLandscape)
        {
            //if changing from 0 to 90 degree, else from 90 degree to 0

            if (!isLandscape)
            {
                int offsetY = (800 - textureConsole.Height);

                buttonA.Position = new Vector2(244, offsetY + 130);
                buttonA.Width = 115;
                buttonA.Height = 143;

                buttonB.Position = new Vector2(365, offsetY + 130);
                buttonB.Width = 115;
                buttonB.Height = 143;

                buttonReset.Position = new Vector2(145, offsetY + 324);
                buttonReset.Width = 95;
                buttonReset.Height = 47;

                buttonPause.Position = new Vector2(240, offsetY + 324);
                buttonPause.Width = 95;
                buttonPause.Height = 48;

                paddle.Position = new Vector2(14, offsetY + 76);
                paddle.Width = 212;
                paddle.Height = 212;
            }
            else
            {
                buttonA.Position = positionButton1Landscape;
                buttonA.Width = textureButton1Landscape.Width;
                buttonA.Height = textureButton1Landscape.Height;

                buttonB.Position = positionButton2Landscape;
                buttonB.Width = textureButton2Landscape.Width;
                buttonB.Height = textureButton2Landscape.Height;

                buttonReset.Position = positionResetLandscape;
                buttonReset.Width = textureResetLandscape.Width;
                buttonReset.Height = textureResetLandscape.Height;

                buttonPause.Position = positionPauseLandscape;
                buttonPause.Width = texturePauseLandscape.Width;
                buttonPause.Height = texturePauseLandscape.Height;

                paddle.Position = positionPaddleLandscape;
                paddle.Width = texturePaddleLandscape.Width;
                paddle.Height = texturePaddleLandscape.Height;
            }
        }


        

        void buttonPause_SurfacePressed(object sender, Vector2 position)
        {
            // Start is held for as long as the Pause region is pressed.
            CogWheel.SetKeyState(CogWheelKeys.Start, true);
        }

        void buttonPause_SurfaceReleased(object sender, Vector2 position)
        {
            CogWheel.SetKeyState(CogWheelKeys.Start, false);
        }

        void buttonReset_SurfaceReleased(object sender, Vector2 position)
        {
            // The emulator is reset only after the user confirms with OK.
            if (MessageBox.Show("Do you want to Reset to the precedent state of the emulator ?","Sonic's Jewels", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                CogWheel.Reset();
        }

        void paddle_SurfaceMoved(object sender, Vector2 position)
        {
            // Each move reevaluates the direction, so sliding across the pad changes keys without
            // lifting the finger.
            SetPaddle((TouchScreen)sender, position);
        }

        void paddle_SurfaceReleased(object sender, Vector2 position)
        {
            // Lifting the finger clears all four directions whatever cell was last touched.
            CogWheel.SetKeyState(CogWheelKeys.Up, false);
            CogWheel.SetKeyState(CogWheelKeys.Down, false);
            CogWheel.SetKeyState(CogWheelKeys.Left, false);
            CogWheel.SetKeyState(CogWheelKeys.Right, false);
        }

        void paddle_SurfacePressed(object sender, Vector2 position)
        {
            SetPaddle((TouchScreen)sender, position);
        }

        /// <summary>
        /// Splits the pad into a 3 x 3 grid. The row picks Up, neither or Down, and the column
        /// picks Left, neither or Right, so corner cells give diagonals. The position is divided
        /// directly, so it is read as relative to the surface. For the 212-pixel pad each third is
        /// 70 pixels, and a touch at (150, 20) gives column 2 and row 0, which is Up plus Right.
        /// </summary>
        private void SetPaddle(TouchScreen surface, Vector2 position)
        {
            int tierWidth = surface.Width / 3;
            int tierHeight = surface.Height / 3;
            int x = (int)position.X / tierWidth;
            int y = (int)position.Y / tierHeight;
            // Integer division can give 3 at the far edge (211 / 70 = 3), so the index is clamped
            // into the last cell.
            if (x > 2) x = 2;
            if (y > 2) y = 2;


            switch (y)
            {
                case 0:
                    {
                        CogWheel.SetKeyState(CogWheelKeys.Up, true);
                        CogWheel.SetKeyState(CogWheelKeys.Down, false);
                        break;
                    }
                case 1:
                    {
                        CogWheel.SetKeyState(CogWheelKeys.Up, false);
                        CogWheel.SetKeyState(CogWheelKeys.Down, false);
                        break;
                    }
                case 2:
                    {
                        CogWheel.SetKeyState(CogWheelKeys.Up, false);
                        CogWheel.SetKeyState(CogWheelKeys.Down, true);
                        break;
                    }
            }

            switch (x)
            {
                case 0:
                    {
                        CogWheel.SetKeyState(CogWheelKeys.Left, true);
                        CogWheel.SetKeyState(CogWheelKeys.Right, false);
                        break;
                    }
                case 1:
                    {
                        CogWheel.SetKeyState(CogWheelKeys.Left, false);
                        CogWheel.SetKeyState(CogWheelKeys.Right, false);
                        break;
                    }
                case 2:
                    {
                        CogWheel.SetKeyState(CogWheelKeys.Left, false);
                        CogWheel.SetKeyState(CogWheelKeys.Right, true);
                        break;
                    }
            }
        }

        void buttonB_SurfaceReleased(object sender, Vector2 position)
        {
            CogWheel.SetKeyState(CogWheelKeys.ButtonB, false);
        }

        void buttonB_SurfacePressed(object sender, Vector2 position)
        {
            CogWheel.SetKeyState(CogWheelKeys.ButtonB, true);
        }

        void buttonA_SurfaceReleased(object sender, Vector2 position)
        {
            CogWheel.SetKeyState(CogWheelKeys.ButtonA, false);
        }

        void buttonA_SurfacePressed(object sender, Vector2 position)
        {
            CogWheel.SetKeyState(CogWheelKeys.ButtonA, true);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // Flags the exit early so draws before navigation completes only clear the screen.
            isExiting = true;
            base.OnBackKeyPress(e);
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // No session was started, so nothing is saved and sharing mode was already released.
            if (SelectedGame == null)
                return;

            // A failed save is reported, and the device is released whatever happens, so
            // navigation away always completes.
            try
            {
                isExiting = true;
                SaveData();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                SharedGraphicsDeviceManager.Current.GraphicsDevice.SetSharingMode(false);
            }



            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Records the session in the game data, then stops the timer before the emulator so no
        /// Draw tick calls DrawFrame on a stopped emulator. It then writes the screenshot and
        /// updates the tile.
        /// </summary>
        private void SaveData()
        {
            //dès qu'on quite le jeu on met à jours les données du jeu et on les met dans le viewModel
            //il se charge lui-même de les écrire

            //on ecrit les données du jeu

            DateTime endGame = DateTime.Now;
            GameViewModel game = SelectedGame;
            game.LastPlayedTime = endGame;
            // Adds this session's length in ticks to the running total.
            game.TotalPlayedTick += (endGame - startGame).Ticks;
            App.MainViewModel.WriteGame(game);


            timer.Stop();
            CogWheel.Stop();

            //on récupère la capture d'écran et on la met dans un fichier
            // Left before two frames were drawn, there is no back texture yet, and the slot keeps
            // its previous screenshot.
            if (textureScreenBack != null)
            {
                using (Stream screenshotFileStream = IsolatedStorageHelper.OpenFile(SelectedGame.IsoStoreFullFilenameToScreenshot, FileMode.Create))
                {
                    // Saves the previous frame as a 256 x 192 JPEG, overwriting the file for this
                    // game.
                    textureScreenBack.SaveAsJpeg(screenshotFileStream, 256, 192);//Target Devicce Resolution
                }
            }

            App.MainViewModel.UpdateTile(game);
        }

        private void OnUpdate(object sender, GameTimerEventArgs e)
        {
            // Reads the touch state once so every surface sees the same collection for this tick.
            var touches = TouchPanel.GetState();

            //on update les touches
            for (int i = 0; i < touchs.Count; i++)
            {
                TouchScreen surface = touchs[i];
                surface.Update(touches);
            }
        }

        private void OnDraw(object sender, GameTimerEventArgs e)
        {
            //comme on interrompt le Emu.frameLoop, on ne clean pas le back buffer -> bug d'image superpose
            if (isExiting)
            {
                SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(Color.Black);
                return;
            }


            int x = 0;
            // The unrendered frames advance the game without using their output; only the final
            // call's pixel array is shown. With skipFrame 2 each draw runs three emulated frames.
            for (x = 0; x < skipFrame; x++)
            {
                CogWheel.DrawFrame(true);
            }

            int[] bitmap = CogWheel.DrawFrame(false);


            int rgb = CogWheel.BackgroundColour;
            // The colour is packed as 0xRRGGBB; for 0x2040C0 the bytes are R 0x20, G 0x40, B 0xC0.
            Color bgColor = new Color((byte)((rgb >> 16) & 0xFF), (byte)((rgb >> 8) & 0xFF), (byte)(rgb & 0xFF));

            // The back texture is created, or recreated when the emulator's screen size changes.
            // It is created only when both dimensions are above -1.
            if (textureScreenBack == null || (textureScreenBack.Width != CogWheel.ScreenWidth || textureScreenBack.Height != CogWheel.ScreenHeight))
            {
                if (CogWheel.ScreenWidth > -1 && CogWheel.ScreenHeight > -1)
                    textureScreenBack = new Texture2D(SharedGraphicsDeviceManager.Current.GraphicsDevice, CogWheel.ScreenWidth, CogWheel.ScreenHeight, false, SurfaceFormat.Color);
            }

            if (textureScreenBack != null)
                textureScreenBack.SetData(bitmap);



            //on efface l'écran en capturant la couleurs de fond
            SharedGraphicsDeviceManager.Current.GraphicsDevice.Clear(bgColor);

            // The freshly filled texture becomes the front for drawing, and the older one waits to
            // be refilled on the next draw.
            Texture2D tmpTexture = textureScreenBack;
            textureScreenBack = textureScreenFront;
            textureScreenFront = tmpTexture;
            if (Orientation == PageOrientation.LandscapeLeft || Orientation == PageOrientation.LandscapeRight)
            {
                // The emulator screen is drawn opaque first. A second batch then blends the
                // controls over it at 35% opacity.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                if (textureScreenFront != null)
                    spriteBatch.Draw(textureScreenFront, screenDestination, Color.White);
                spriteBatch.End();

                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                spriteBatch.Draw(texturePaddleLandscape, positionPaddleLandscape, Color.White * 0.35f);
                spriteBatch.Draw(textureButton1Landscape, positionButton1Landscape, Color.White * 0.35f);
                spriteBatch.Draw(textureButton2Landscape, positionButton2Landscape, Color.White * 0.35f);
                spriteBatch.Draw(textureResetLandscape, positionResetLandscape, Color.White * 0.35f);
                spriteBatch.Draw(texturePauseLandscape, positionPauseLandscape, Color.White * 0.35f);
                spriteBatch.End();
            }
            else
            {
                // Deferred mode draws in call order, so the screen rectangle is drawn over the
                // console image.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Opaque);
                spriteBatch.Draw(textureConsole, positionConsole, Color.White);
                if (textureScreenFront != null)
                    spriteBatch.Draw(textureScreenFront, screenDestination, Color.White);
                spriteBatch.End();
            }
        }

    }
}
