// Stand-in for the CogWheel Master System / Game Gear emulator core: a plain console that draws a marker; not the real emulator.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Hashing;
using System.IO.IsolatedStorage;

namespace SonicJewels.CogWheel
{
    /// <summary>A plain console stand-in: shows a movable 8x8 marker on a background coloured by the ROM's first bytes.</summary>
    public class CogWheel
    {
        private const int Width = 256;
        private const int Height = 192;
        private const int MarkerSize = 8;
        private const int MaxX = Width - MarkerSize;
        private const int MaxY = Height - MarkerSize;

        private readonly bool[] held = new bool[7];

        private int markerX = 124;
        private int markerY = 92;
        private int markerColour = 0xFFFFFF;
        private long frames;
        private bool paused;

        private int loadedX = 124;
        private int loadedY = 92;
        private int loadedColour = 0xFFFFFF;
        private long loadedFrames;

        private string savedStateFile;
        private bool started;

        /// <summary>Screen width in pixels: -1 until Start succeeds, then 256.</summary>
        public int ScreenWidth { get; private set; } = -1;

        /// <summary>Screen height in pixels: -1 until Start succeeds, then 192.</summary>
        public int ScreenHeight { get; private set; } = -1;

        /// <summary>Background colour as 0xRRGGBB, taken from the ROM's first three bytes.</summary>
        public int BackgroundColour { get; private set; }

        /// <summary>Loads the ROM from the isolated store, applies cheats, and loads the state file if it exists.</summary>
        public void Start(string romFile, string stateFile, List<string> cheats)
        {
            if (string.IsNullOrEmpty(romFile))
            {
                throw new ArgumentException("No ROM file given", "romFile");
            }

            byte[] rom;
            int x = 124, y = 92, colour = 0xFFFFFF;
            long frameCount = 0;

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(romFile))
                {
                    throw new FileNotFoundException("ROM not found: " + romFile, romFile);
                }
                using (Stream stream = store.OpenFile(romFile, FileMode.Open, FileAccess.Read))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    rom = memory.ToArray();
                }
                if (rom.Length == 0)
                {
                    throw new InvalidDataException("The ROM " + romFile + " is empty");
                }

                if (cheats != null)
                {
                    foreach (string cheat in cheats)
                    {
                        if (string.IsNullOrWhiteSpace(cheat))
                        {
                            continue;
                        }
                        GameGenieCode code = GameGenieCode.Decode(cheat);
                        if (code.Address < rom.Length && (!code.Reference.HasValue || rom[code.Address] == code.Reference.Value))
                        {
                            rom[code.Address] = code.Value;
                        }
                    }
                }

                if (!string.IsNullOrEmpty(stateFile) && store.FileExists(stateFile))
                {
                    string line;
                    using (Stream stream = store.OpenFile(stateFile, FileMode.Open, FileAccess.Read))
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        line = reader.ReadLine();
                    }
                    ParseState(line, stateFile, out x, out y, out colour, out frameCount);
                }
            }

            int r = rom[0];
            int g = rom.Length > 1 ? rom[1] : 0;
            int b = rom.Length > 2 ? rom[2] : 0;
            BackgroundColour = (r << 16) | (g << 8) | b;

            loadedX = x;
            loadedY = y;
            loadedColour = colour;
            loadedFrames = frameCount;
            savedStateFile = stateFile;
            Reset();

            started = true;
            ScreenWidth = Width;
            ScreenHeight = Height;
        }

        /// <summary>Records whether a key is held; a fresh press of Start toggles pause.</summary>
        public void SetKeyState(CogWheelKeys key, bool pressed)
        {
            int index = (int)key;
            if (key == CogWheelKeys.Start && pressed && !held[index])
            {
                paused = !paused;
            }
            held[index] = pressed;
        }

        /// <summary>Runs one frame; returns null when skipping, else 256x192 pixels packed as 0xAABBGGRR.</summary>
        public int[] DrawFrame(bool skip)
        {
            frames++;
            if (!paused)
            {
                if (held[(int)CogWheelKeys.Up]) markerY--;
                if (held[(int)CogWheelKeys.Down]) markerY++;
                if (held[(int)CogWheelKeys.Left]) markerX--;
                if (held[(int)CogWheelKeys.Right]) markerX++;
                markerX = Clamp(markerX, MaxX);
                markerY = Clamp(markerY, MaxY);
                if (held[(int)CogWheelKeys.ButtonA]) markerColour = 0xFF0000;
                if (held[(int)CogWheelKeys.ButtonB]) markerColour = 0x0000FF;
            }

            if (skip)
            {
                return null;
            }

            int[] pixels = new int[Width * Height];
            int background = Pack(BackgroundColour);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = background;
            }
            int marker = Pack(markerColour);
            for (int row = 0; row < MarkerSize; row++)
            {
                int offset = (markerY + row) * Width + markerX;
                for (int col = 0; col < MarkerSize; col++)
                {
                    pixels[offset + col] = marker;
                }
            }
            return pixels;
        }

        /// <summary>Writes the current state ("X Y COLOUR FRAMES") to the state file given to Start.</summary>
        public void Stop()
        {
            if (!started || string.IsNullOrEmpty(savedStateFile))
            {
                return;
            }

            string line = string.Format(CultureInfo.InvariantCulture, "{0} {1} {2:X6} {3}", markerX, markerY, markerColour, frames);
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                string folder = Path.GetDirectoryName(savedStateFile);
                if (!string.IsNullOrEmpty(folder) && !store.DirectoryExists(folder))
                {
                    store.CreateDirectory(folder);
                }
                using (Stream stream = store.OpenFile(savedStateFile, FileMode.Create, FileAccess.Write))
                using (StreamWriter writer = new StreamWriter(stream))
                {
                    writer.Write(line);
                    writer.Write('\n');
                }
            }
        }

        /// <summary>Returns marker, colour and frame count to the state loaded at Start, unpauses, and clears held keys.</summary>
        public void Reset()
        {
            markerX = loadedX;
            markerY = loadedY;
            markerColour = loadedColour;
            frames = loadedFrames;
            paused = false;
            Array.Clear(held, 0, held.Length);
        }

        /// <summary>Returns "CRC32-LENGTH" (CRC as 8 upper-case hex digits) of the rest of the stream, or null if it is empty.</summary>
        public static string GetUniqueIdFromStream(Stream stream)
        {
            byte[] data;
            using (MemoryStream memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                data = memory.ToArray();
            }
            if (data.Length == 0)
            {
                return null;
            }
            uint crc = Crc32.HashToUInt32(data);
            return crc.ToString("X8", CultureInfo.InvariantCulture) + "-" + data.Length.ToString(CultureInfo.InvariantCulture);
        }

        private static void ParseState(string line, string stateFile, out int x, out int y, out int colour, out long frameCount)
        {
            string[] parts = line == null ? new string[0] : line.Trim().Split(' ');
            if (parts.Length != 4
                || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x)
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out y)
                || !int.TryParse(parts[2], NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out colour)
                || !long.TryParse(parts[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out frameCount))
            {
                throw new InvalidDataException("The state file " + stateFile + " is not valid");
            }
            x = Clamp(x, MaxX);
            y = Clamp(y, MaxY);
            colour &= 0xFFFFFF;
        }

        private static int Clamp(int value, int max)
        {
            if (value < 0) return 0;
            if (value > max) return max;
            return value;
        }

        private static int Pack(int rgb)
        {
            int r = (rgb >> 16) & 0xFF;
            int g = (rgb >> 8) & 0xFF;
            int b = rgb & 0xFF;
            return unchecked((int)0xFF000000) | (b << 16) | (g << 8) | r;
        }
    }
}
