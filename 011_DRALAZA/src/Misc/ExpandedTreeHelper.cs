/*
 * Saves and loads a list of equipment tree items as XML in the project settings folder, through
 * one lazily created shared instance. Save serializes whatever Current holds at that moment. Load
 * either replaces the shared instance with the deserialized object or, when no file exists, clears
 * the list on the existing one. Callers should read Current again after Load, since a reference
 * taken earlier may point at the replaced object.
 */
using DRALAZA.Models;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GlobalNames = ModulesLibrary.Names.GlobalNames;

namespace DRALAZA.Misc
{
    public class ExpandedTreeHelper
    {
        private const string FileName = "ExpandedTree.xml";
        private static ExpandedTreeHelper _current;

        /// <summary>
        /// This is a public field so that XmlSerializer writes and reads it.
        /// </summary>
        public List<EquipTreeXmlItem> TreeList = new List<EquipTreeXmlItem>();

        public static ExpandedTreeHelper Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new ExpandedTreeHelper();
                    return _current;
                }
                return _current;
            }
        }

        public static void Save()
        {
            if (File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, FileName)))
            {
                // The old file is deleted first because FileMode.OpenOrCreate does not truncate.
                // Without this, shorter XML written over a longer file would leave trailing bytes
                // and break a later Load.
                File.Delete(Path.Combine(GlobalNames.ProjectSettingsPath, FileName));
            }

            using (Stream stream = new FileStream(Path.Combine(GlobalNames.ProjectSettingsPath, FileName), FileMode.OpenOrCreate))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ExpandedTreeHelper));
                serializer.Serialize(stream, Current);
            }
        }

        public static void Load()
        {
            if (!File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, FileName)))
            {
                // When there is no file, the current instance is kept and only its list is
                // emptied.
                Current.TreeList = new List<EquipTreeXmlItem>();
                return;
            }

            using (Stream stream = File.OpenRead(Path.Combine(GlobalNames.ProjectSettingsPath, FileName)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(ExpandedTreeHelper));
                _current = (ExpandedTreeHelper)serializer.Deserialize(stream);
            }
        }
    }
}
