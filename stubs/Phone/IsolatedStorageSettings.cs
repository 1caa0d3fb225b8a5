// Stand-in for the phone's System.IO.IsolatedStorage.IsolatedStorageSettings: the app's settings,
// kept in a file of the isolated store when Save() is called and read back by a new start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                lock (FileName)
                    return applicationSettings ?? (applicationSettings = Read());
            }
        }

        /// <summary>Forgets the values in memory, as a new process would.</summary>
        internal static void Reset() { applicationSettings = null; }

        /// <summary>
        /// Values are written as invariant-culture text and read back with Convert.ChangeType or
        /// Enum.Parse, so only values that those can rebuild survive a restart. The phone's class
        /// serializes values with DataContractSerializer instead.
        /// </summary>
        public void Save()
        {
            var root = new XElement("Settings", this.Select(p => new XElement("Setting",
                new XAttribute("Key", p.Key),
                new XAttribute("Type", p.Value == null ? "" : p.Value.GetType().AssemblyQualifiedName),
                p.Value == null ? "" : Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(FileName, FileMode.Create))
                root.Save(stream);
        }

        private static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return settings;
                using (var stream = store.OpenFile(FileName, FileMode.Open))
                    foreach (XElement setting in XDocument.Load(stream).Root.Elements())
                    {
                        string typeName = (string)setting.Attribute("Type");
                        Type type = typeName == "" ? null : Type.GetType(typeName);
                        object value = type == null ? null
                            : type.IsEnum ? Enum.Parse(type, setting.Value)
                            : Convert.ChangeType(setting.Value, type, CultureInfo.InvariantCulture);
                        settings[(string)setting.Attribute("Key")] = value;
                    }
            }
            return settings;
        }
    }
}
