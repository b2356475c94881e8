/*
 * Static lookup tables: ceiling-height labels for each group of symbol names, a numeric range for
 * each label, and pixel-per-metre levels with their labels.
 */
using System.Collections.Generic;
using ModulesLibrary.utils;

namespace ModulesLibrary.Utils
{
    public class GlobalData
    {
        /// <summary>
        /// Keys are List instances, which compare by reference, so a lookup with a newly built list
        /// finds nothing; callers must scan the entries and test Contains.
        /// </summary>
        public static readonly Dictionary<List<string>, List<string>> CellingHeightDict = 
            new Dictionary<List<string>, List<string>>
        {
            {
                new List<string> { "RC-UGO-IDT", "RC-UGO-IDN" },
                new List<string>
                    {"до 3,5 метров", "от 3,5 до 6 метров", "от 6 до 10 метров", "от 10 до 12 метров", "выше 12 метров"}
            },
            {
                new List<string> { "RC-UGO-IKA", "RC-UGO-IKN", "RC-UGO-ITT" },
                new List<string> {"до 3,5 метров", "от 3,5 до 6 метров", "от 6 до 9 метров", "выше 9 метров"}
            }
        };


        /// <summary>
        /// Every label used above has a range here. Neighbouring ranges share bounds, e.g. 3.5 ends
        /// one range and starts the next; the lowest range starts at -1 and the upper ones end at
        /// 1000.
        /// </summary>
        public static readonly Dictionary<string, RangeDouble> CellingHeightRangeDict
            = new Dictionary<string, RangeDouble>
            {
                { "до 3,5 метров", new RangeDouble(-1, 3.5) },
                { "от 3,5 до 6 метров", new RangeDouble(3.5, 6) },
                { "от 6 до 10 метров", new RangeDouble(6, 10) },
                { "от 6 до 9 метров", new RangeDouble(6, 9) },
                { "от 10 до 12 метров", new RangeDouble(10, 12) },
                { "выше 12 метров", new RangeDouble(12, 1000) },
                { "выше 9 метров", new RangeDouble(9, 1000) }
            };

        public static readonly Dictionary<int, string> RecognitionCoeffiDict =
            new Dictionary<int, string>()
            {
                { 250, "Идентификация (250 пикс./м)" }, { 100, "Распознавание (100 пикс./м)" }, { 20, "Обнаружение (20 пикс./м)" }
            };
    }
}
