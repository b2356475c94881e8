/*
 * Hands out running numbers per category. The category table maps generated keys to lists of UGO
 * names. It is read lazily from the project's category XML file and cached in a static field
 * shared by all instances, while each instance keeps its own counters. ClearEquipCategDict drops
 * the cache so the next access rereads the file; Clear resets only the counters.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Names;

namespace ModulesLibrary.utils
{
    public class NoAddressEquipLastNum
    {
        private readonly Dictionary<string, int> _equipCountDict = new Dictionary<string, int>();

        private static Dictionary<string, List<string>> _equipCategDict;

        public static Dictionary<string, List<string>> EquipCategDict
        {
            get
            {
                if (_equipCategDict == null)
                    _equipCategDict = ReadCategEquipData();

                return _equipCategDict;
            }      
        } 


        public static void ClearEquipCategDict()
        {
            _equipCategDict = null;
        }
        /// <summary>
        /// Читаем данные из проектного файла ProjCatCopyEquip.xml
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, List<string>> ReadCategEquipData()
        {

            var dcCateg = new Dictionary<string, List<string>>();
            var doc = XDocument.Load(GlobalNames.ProjСatCopyEquipFilePath);
            var i = 0;
            // Each Category element under Categories becomes an entry keyed "0", "1" and so on,
            // holding the ugoName attribute values of its CatItem children; a category with none
            // is skipped and uses up no key.
            foreach (var categories in doc.Descendants("Categories").Elements("Category"))
            {
                var items = new List<string>();
                foreach (var items1 in categories.Elements("CatItem"))
                {
                    var ugoName = string.Empty;
                    if (items1.Attributes("ugoName").Any())
                    {

                        ugoName = items1.Attribute("ugoName").Value;
                        items.Add(ugoName);
                    }
                }

                if (items.Any())
                {
                    dcCateg.Add(i.ToString(), items);
                    ++i;
                }
            }

            // The loaded document is written back to the same path before returning.
            doc.Save(GlobalNames.ProjСatCopyEquipFilePath);
            return dcCateg;
        }


        public void Clear()
        {
            _equipCountDict.Clear();
        }

        public int Get(string ugoName)
        {
            var nextNum = 0;
            // The category is the first key in enumeration order whose list contains ugoName; a
            // name found in no category falls into the shared OtherNoaddressEquips counter.
            var names = EquipCategDict.Where(x => x.Value.Contains(ugoName)).Select(x => x.Key);
            var category = names.Any() ? names.First() : "OtherNoaddressEquips";
            // Counters start at 1 and grow by one per call: three calls for names in the same
            // category return 1, 2 and 3.
            if (_equipCountDict.ContainsKey(category))
            {
                var i = _equipCountDict[category];
                _equipCountDict[category] = ++i;
                nextNum = i;
            }
            else
            {
                _equipCountDict.Add(category, 1);
                nextNum = 1;
            }

            return nextNum;
        }
    }
}
