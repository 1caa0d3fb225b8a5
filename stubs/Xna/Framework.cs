// Stand-in for XNA on the phone (Microsoft.Xna.Framework and its Graphics, Content, Input.Touch,
// GamerServices and Media namespaces): timers on the UI thread, textures that keep their pixels,
// touches given by the host, the Guide's message box and the picture library; nothing is drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }

        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is Vector2 && (Vector2)obj == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        public bool Contains(int x, int y) { return x >= X && x < X + Width && y >= Y && y < Y + Height; }
    }

    public struct Color
    {
        /// <summary>
        /// Values above 255 wrap when cast to byte here, whereas XNA's Color(int, int, int) clamps
        /// each channel to 0-255.
        /// </summary>
        public Color(int r, int g, int b) : this() { R = (byte)r; G = (byte)g; B = (byte)b; A = 255; }

        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }

        /// <summary>
        /// Scaled channels are cast to byte without clamping here; XNA's Color multiplication
        /// clamps the results to 255.
        /// </summary>
        public static Color operator *(Color value, float scale)
        {
            return new Color { R = (byte)(value.R * scale), G = (byte)(value.G * scale), B = (byte)(value.B * scale), A = (byte)(value.A * scale) };
        }
    }

    public class GameTimerEventArgs : EventArgs { }

    /// <summary>Raises FrameAction, Update and Draw every UpdateInterval on the UI thread while started.</summary>
    public sealed class GameTimer
    {
        private Dispatcher.Timer timer;

        public GameTimer() { UpdateInterval = TimeSpan.FromTicks(333333); }

        public TimeSpan UpdateInterval { get; set; }

        public event EventHandler<EventArgs> FrameAction;
        public event EventHandler<GameTimerEventArgs> Update;
        public event EventHandler<GameTimerEventArgs> Draw;

        public void Start()
        {
            Stop();
            timer = Dispatcher.Current.AddTimer(UpdateInterval, Tick, true);
        }

        public void Stop()
        {
            if (timer != null) Dispatcher.Current.RemoveTimer(timer);
            timer = null;
        }

        private void Tick()
        {
            var args = new GameTimerEventArgs();
            if (FrameAction != null) FrameAction(this, args);
            if (Update != null && timer != null) Update(this, args);
            if (Draw != null && timer != null) Draw(this, args);
        }
    }

    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Does nothing in this stub, while XNA's FrameworkDispatcher.Update processes pending
        /// framework events, such as those of media and sound.
        /// </summary>
        public static void Update() { }
    }

    /// <summary>The graphics device the app declares in App.xaml.</summary>
    public class SharedGraphicsDeviceManager : IGraphicsDeviceService
    {
        public SharedGraphicsDeviceManager()
        {
            GraphicsDevice = new GraphicsDevice();
            Current = this;
        }

        public static SharedGraphicsDeviceManager Current { get; internal set; }

        public GraphicsDevice GraphicsDevice { get; private set; }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice
    {
        /// <summary>
        /// Both methods do nothing here; in XNA, SetSharingMode switches the device between
        /// Silverlight and XNA rendering and Clear fills the render target.
        /// </summary>
        public void SetSharingMode(bool enabled) { }

        public void Clear(Color color) { }
    }

    public enum SurfaceFormat { Color = 0 }

    public enum SpriteSortMode { Deferred = 0, Immediate = 1, Texture = 2, BackToFront = 3, FrontToBack = 4 }

    public class BlendState
    {
        public static readonly BlendState Opaque = new BlendState();
        public static readonly BlendState AlphaBlend = new BlendState();
    }

    public class Texture2D
    {
        private int[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) : this(graphicsDevice, width, height, false, SurfaceFormat.Color) { }

        /// <summary>
        /// The device, mipMap and format are ignored here; XNA allocates the texture on the given
        /// device and throws on a null device.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            Width = width;
            Height = height;
            pixels = new int[width * height];
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        /// <summary>Keeps the pixels, packed ABGR (red in the low byte) as SurfaceFormat.Color takes them.</summary>
        public void SetData<T>(T[] data) where T : struct
        {
            // A null array is ignored here, whereas XNA throws ArgumentNullException; only an int
            // array of exactly Width*Height elements is accepted, while XNA also takes other
            // element types such as Color.
            if (data == null) return;
            if (typeof(T) != typeof(int) || data.Length != pixels.Length) throw new ArgumentException("The data doesn't fit the texture.");
            Array.Copy(data, pixels, pixels.Length);
        }

        public void SaveAsJpeg(Stream stream, int width, int height)
        {
            var argb = pixels.Select(p => (int)(0xFF000000 | (uint)((p & 0xFF) << 16) | (uint)(p & 0xFF00) | (uint)((p >> 16) & 0xFF))).ToArray();
            ImageCodec.EncodeJpeg(argb, Width, Height, stream, width, height, 90);
        }
    }

    public class SpriteFont { }

    public class SpriteBatch
    {
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        public void Begin(SpriteSortMode sortMode, BlendState blendState) { }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { }
        public void Draw(Texture2D texture, Vector2 position, Color color) { }
        public void End() { }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message) : base(message) { }
    }

    /// <summary>Reads the placeholders in Content/: a texture takes the size of its PNG.</summary>
    public class ContentManager
    {
        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>
        /// XNA reads compiled .xnb files and caches each asset, so a second Load of the same name
        /// returns the same object; this reads PNG or .spritefont sources and makes a new object
        /// every call, and the texture gets the PNG's size but its pixels stay unset.
        /// </summary>
        public T Load<T>(string assetName)
        {
            string path = Path.Combine(AppContext.BaseDirectory, RootDirectory, assetName);
            if (typeof(T) == typeof(Texture2D) && File.Exists(path + ".png"))
            {
                var device = ((IGraphicsDeviceService)ServiceProvider.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice;
                int width, height;
                using (var stream = File.OpenRead(path + ".png"))
                    ImageCodec.Decode(stream, out width, out height);
                return (T)(object)new Texture2D(device, width, height);
            }
            if (typeof(T) == typeof(SpriteFont) && File.Exists(path + ".spritefont"))
                return (T)(object)new SpriteFont();
            throw new ContentLoadException("Error loading \"" + assetName + "\". File not found.");
        }
    }
}

namespace Microsoft.Xna.Framework.Input.Touch
{
    public enum TouchLocationState { Invalid = 0, Moved = 1, Pressed = 2, Released = 3 }

    public struct TouchLocation
    {
        public TouchLocation(int id, TouchLocationState state, Vector2 position) : this()
        {
            Id = id;
            State = state;
            Position = position;
        }

        public int Id { get; private set; }
        public TouchLocationState State { get; private set; }
        public Vector2 Position { get; private set; }
    }

    public struct TouchCollection
    {
        private readonly TouchLocation[] touches;

        public TouchCollection(TouchLocation[] touches) { this.touches = touches; }

        public int Count { get { return touches.Length; } }

        public TouchLocation this[int index] { get { return touches[index]; } }
    }

    /// <summary>The touches the host was given: each call reports one pending change per finger, else Moved while held.</summary>
    public static class TouchPanel
    {
        private static readonly Dictionary<int, Queue<TouchLocation>> fingers = new Dictionary<int, Queue<TouchLocation>>();
        private static readonly Dictionary<int, TouchLocation> held = new Dictionary<int, TouchLocation>();

        internal static void Add(TouchLocation touch)
        {
            lock (fingers)
            {
                if (!fingers.ContainsKey(touch.Id)) fingers[touch.Id] = new Queue<TouchLocation>();
                fingers[touch.Id].Enqueue(touch);
            }
        }

        internal static void Reset()
        {
            lock (fingers)
            {
                fingers.Clear();
                held.Clear();
            }
        }

        public static TouchCollection GetState()
        {
            var result = new List<TouchLocation>();
            lock (fingers)
            {
                foreach (int id in fingers.Keys.Union(held.Keys).ToList())
                {
                    Queue<TouchLocation> pending;
                    if (fingers.TryGetValue(id, out pending) && pending.Count > 0)
                    {
                        TouchLocation touch = pending.Dequeue();
                        result.Add(touch);
                        if (touch.State == TouchLocationState.Released) held.Remove(id);
                        else held[id] = touch;
                    }
                    else if (held.ContainsKey(id))
                    {
                        result.Add(new TouchLocation(id, TouchLocationState.Moved, held[id].Position));
                    }
                }
            }
            return new TouchCollection(result.ToArray());
        }
    }
}

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None = 0, Error = 1, Warning = 2, Alert = 3 }

    /// <summary>The Guide's message box: prints its text and answers with the button a test queued, else the last.</summary>
    public static class Guide
    {
        internal static readonly Queue<int?> Answers = new Queue<int?>();

        private class Result : IAsyncResult
        {
            internal int? Answer;
            public object AsyncState { get; internal set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }

        /// <summary>
        /// The callback runs synchronously before this returns and no dialog appears, whereas on
        /// the phone XNA shows the box and calls back once the user answers.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            var labels = buttons.ToList();
            int? answer = labels.Count - 1;
            lock (Answers)
                if (Answers.Count > 0) answer = Answers.Dequeue();
            HostLog.Write("message: " + text + " [" + string.Join(" | ", labels) + "] -> " + (answer.HasValue ? labels[answer.Value] : "none"));
            var result = new Result { Answer = answer, AsyncState = state };
            if (callback != null) callback(result);
            return result;
        }

        public static int? EndShowMessageBox(IAsyncResult result) { return ((Result)result).Answer; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public sealed class Picture
    {
        internal Picture(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>The pictures library: a folder named by the PHONE_PICTURES setting (default ./Pictures).</summary>
    public sealed class MediaLibrary : IDisposable
    {
        public Picture SavePicture(string name, Stream source)
        {
            string folder = Environment.GetEnvironmentVariable("PHONE_PICTURES");
            if (string.IsNullOrEmpty(folder)) folder = "Pictures";
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, name);
            using (var file = File.Create(path))
                source.CopyTo(file);
            HostLog.Write("picture saved: " + path);
            return new Picture(name);
        }

        public void Dispose() { }
    }
}
