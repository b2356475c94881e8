/*
 * Keeps per-project user data as XML in the project settings folder, held on one lazily created
 * shared instance. The data is favourite equipment articles, recently used items, the last
 * inserted article and the last category. Save deletes any previous files and serializes Current.
 * Load either swaps in the deserialized object or, when the file is missing, resets every field on
 * the existing instance. Because Load can replace the instance, code should fetch Current after
 * loading rather than hold an older reference.
 */
using DRALAZA.Models;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using GlobalNames = ModulesLibrary.Names.GlobalNames;

namespace DRALAZA.Misc
{
    public class FavoriteAndLastInserted
    {
        private const string FileName = "ugo_user_data.xml";
        private static FavoriteAndLastInserted _current;

        /// <summary>
        /// Public fields are what XmlSerializer persists, so each list and string below takes part
        /// in the saved file.
        /// </summary>
        public List<string> FavoriteEquipmentArticles = new List<string>();

        public List<SerializableItem> LastEquipment = new List<SerializableItem>();
        public string LastInsertedItemArticle;
        /// <summary>
        /// A null value means no category has been recorded, which is also the state after Load
        /// finds no file.
        /// </summary>
        public string LastCategory = null;

        public static FavoriteAndLastInserted Current
        {
            get
            {
                if (_current == null)
                {
                    _current = new FavoriteAndLastInserted();
                    return _current;
                }
                return _current;
            }
        }

        public static void Save()
        {
            // Save also removes a file named "FavAndLastInserted.xml" from the same folder.
            // Nothing in this class writes or reads that name.
            if (File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, "FavAndLastInserted.xml")))
            {
                File.Delete(Path.Combine(GlobalNames.ProjectSettingsPath, "FavAndLastInserted.xml"));
            }

            // The file is deleted before opening with OpenOrCreate, which does not truncate, so no
            // leftover bytes from a longer earlier file remain after the new XML.
            if (File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, FileName)))
            {
                File.Delete(Path.Combine(GlobalNames.ProjectSettingsPath, FileName));
            }

            using (Stream stream = new FileStream(Path.Combine(GlobalNames.ProjectSettingsPath, FileName), FileMode.OpenOrCreate))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FavoriteAndLastInserted));
                serializer.Serialize(stream, Current);
            }
        }

        public static void Load()
        {
            if (!File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, FileName)))
            {
                // With no saved file, the fields are reset in place. LastInsertedItemArticle
                // becomes an empty string, not null.
                Current.FavoriteEquipmentArticles = new List<string>();
                Current.LastEquipment = new List<SerializableItem>();
                Current.LastInsertedItemArticle = "";
                Current.LastCategory = null;
                return;
            }

            using (Stream stream = File.OpenRead(Path.Combine(GlobalNames.ProjectSettingsPath, FileName)))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(FavoriteAndLastInserted));
                // This replaces the shared instance, so objects obtained from Current before this
                // call do not see the loaded data.
                _current = (FavoriteAndLastInserted)serializer.Deserialize(stream);
            }
        }
    }
}
