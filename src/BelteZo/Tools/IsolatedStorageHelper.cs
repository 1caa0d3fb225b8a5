using System;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;

namespace BelteZo.Tools
{
    /// <summary>
    /// Reads and writes the application settings and the files of the application's isolated store.
    /// Paths are relative to the store root, e.g. "Games/abc.gg".
    /// </summary>
    public static class IsolatedStorageHelper
    {
        #region Settings

        /// <summary>
        /// Returns the stored value, or null when the key has never been set.
        /// </summary>
        public static object GetSetting(string key)
        {
            object value;
            return IsolatedStorageSettings.ApplicationSettings.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>
        /// Sets the value in memory; SaveSettings persists it.
        /// </summary>
        public static void SetSetting(string key, object value)
        {
            IsolatedStorageSettings.ApplicationSettings[key] = value;
        }

        public static void SaveSettings()
        {
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        #endregion

        #region Files

        /// <summary>
        /// The caller disposes the returned stream.
        /// </summary>
        public static IsolatedStorageFileStream OpenFile(string path, FileMode mode)
        {
            return IsolatedStorageFile.GetUserStoreForApplication().OpenFile(path, mode);
        }

        /// <summary>
        /// Replaces the file with the whole content of the stream, read from its start when it can
        /// seek.
        /// </summary>
        public static void SaveFile(string path, Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (IsolatedStorageFileStream file = store.OpenFile(path, FileMode.Create))
            {
                stream.CopyTo(file);
            }
        }

        public static bool FileExists(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.FileExists(path);
            }
        }

        /// <summary>
        /// A missing file is no error.
        /// </summary>
        public static void DeleteFile(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(path))
                {
                    store.DeleteFile(path);
                }
            }
        }

        public static void EnsureDirectoryExists(string path)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(path))
                {
                    store.CreateDirectory(path);
                }
            }
        }

        /// <summary>
        /// Returns the names, without their folder, of the files matching a pattern such as
        /// "Games/abc*".
        /// </summary>
        public static string[] GetFiles(string searchPattern)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                return store.GetFileNames(searchPattern);
            }
        }

        /// <summary>
        /// Moves the file, replacing the target.
        /// </summary>
        public static void Move(string sourcePath, string destinationPath)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(destinationPath))
                {
                    store.DeleteFile(destinationPath);
                }
                store.MoveFile(sourcePath, destinationPath);
            }
        }

        /// <summary>
        /// Copies the file, replacing the target. A missing source copies nothing.
        /// </summary>
        public static void Copy(string sourcePath, string destinationPath)
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(sourcePath))
                {
                    store.CopyFile(sourcePath, destinationPath, true);
                }
            }
        }

        /// <summary>
        /// Saves the picture in the phone's pictures library under the given name. Returns false when
        /// the file is missing or the library refuses it.
        /// </summary>
        public static bool CopyToMediaLibrary(string path, string name)
        {
            if (!FileExists(path))
            {
                return false;
            }

            try
            {
                using (Stream stream = OpenFile(path, FileMode.Open))
                using (MediaLibrary library = new MediaLibrary())
                {
                    library.SavePicture(name, stream);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
