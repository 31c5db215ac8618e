using System;
using System.IO;
using System.Xml.Serialization;

namespace Microsoft.PhotoToolboxFoundation
{
    /// <summary>
    /// Keeps user settings per user, one XML file a name in the user's application data folder.
    /// </summary>
    public class ApplicationState
    {
        private static string fileName(string name)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PhotoToolbox");
            return Path.Combine(folder, name + ".xml");
        }

        /// <summary>
        /// The settings saved under name, or null when there are none yet.
        /// </summary>
        public static UserSettings loadUserSettings(Type type, string name)
        {
            string file = fileName(name);
            if (!File.Exists(file))
            {
                return null;
            }
            using (FileStream stream = File.OpenRead(file))
            {
                return (UserSettings)new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static void saveUserSettings(UserSettings settings, Type type, string name)
        {
            string file = fileName(name);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            using (FileStream stream = File.Create(file))
            {
                new XmlSerializer(type).Serialize(stream, settings);
            }
        }
    }
}
