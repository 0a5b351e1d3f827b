// Stand-in for the phone's application settings, kept with DataContractSerializer in a file of
// the phone's storage folder.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The phone's storage folder: the settings file and the pictures library.
    /// </summary>
    internal static class PhoneStorage
    {
        internal static string Folder = "phone";
    }

    /// <summary>
    /// Values by key, read afresh from the settings file at each launch and written by Save.
    /// </summary>
    public sealed class IsolatedStorageSettings : Dictionary<string, object>
    {
        private static IsolatedStorageSettings _applicationSettings;

        private static string FilePath => Path.Combine(PhoneStorage.Folder, "settings.xml");

        public static IsolatedStorageSettings ApplicationSettings => _applicationSettings ??= Read();

        /// <summary>
        /// Forgets the values in memory, so that the next launch reads the file again.
        /// </summary>
        internal static void Reload() => _applicationSettings = null;

        public bool TryGetValue<T>(string key, out T value)
        {
            var found = base.TryGetValue(key, out var stored);
            value = found ? (T)stored : default;
            return found;
        }

        /// <summary>
        /// Writes every value, with the name of its type, to the settings file.
        /// </summary>
        public void Save()
        {
            Directory.CreateDirectory(PhoneStorage.Folder);
            new XElement("Settings", this.Select(p =>
            {
                var value = new XDocument();
                using (var writer = value.CreateWriter())
                    new DataContractSerializer(p.Value.GetType()).WriteObject(writer, p.Value);
                return new XElement("Value", new XAttribute("Key", p.Key), new XAttribute("Type", p.Value.GetType().AssemblyQualifiedName), value.Root);
            })).Save(FilePath);
        }

        private static IsolatedStorageSettings Read()
        {
            var settings = new IsolatedStorageSettings();
            if (File.Exists(FilePath))
                foreach (var e in XElement.Load(FilePath).Elements())
                    settings[(string)e.Attribute("Key")] = new DataContractSerializer(Type.GetType((string)e.Attribute("Type"), true)).ReadObject(e.Elements().Single().CreateReader());
            return settings;
        }
    }
}
