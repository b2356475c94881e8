/*
 * Reads the format tag from the first six characters of a drawing file's first line, or derives
 * one from an AutoCAD version string. It then maps the tag to a numeric weight so the two can be
 * compared, and to year labels. Only "AC1024", "AC1027" and "AC1032" are recognized; anything else
 * yields an empty string or weight 0.
 */
using System.IO;

namespace ModulesLibrary.utils
{
    public static class AcadHelper
    {
        /// <summary>
        /// Uses the same tag table as the weight lookup but returns a span of years, so a file
        /// whose first line begins "AC1027" gives "2013-2017".
        /// </summary>
        public static string GetAutocadGroupSuppVersions(string dwgPath)
        {
            var dwgTagVer = GetDwgTagVersion(dwgPath);
            switch(dwgTagVer)
            {
                case "AC1032":
                    return "2018-2019";
                case "AC1027":
                    return "2013-2017";
                case "AC1024":
                    return "2010-2012";
                default:
                    return string.Empty;
            }
        }

        //Метод получения веса формата НАНЕСЕННОГО NDwg-файла
        private static int GetTagVersionWeight(string dwgTagVersion)
        {
            // Weights grow with newer tags, so GetCurrentDwgTagWeight and GetAcadDwgTagWeight
            // results can be compared directly, with 0 for an unknown or empty tag.
            switch (dwgTagVersion)
            {
                case "AC1032":
                    return 3;
                case "AC1027":
                    return 2;
                case "AC1024":
                    return 1;
                default:
                    return 0;
            }
        }

        //Метод получения версии формата НАНЕСЕННОГО NDwg-файла
        private static string GetDwgTagVersion(string dwgPath)
        {
            using (var reader = new StreamReader(dwgPath))
            {
                // An empty file makes ReadLine return null, and a first line shorter than six
                // characters makes Substring throw, so either case raises an exception instead of
                // returning a tag.
                return reader.ReadLine().Substring(0, 6);
            }
        }
        //Метод получения веса формата ВЫБРАННОГО Autocad-а
        public static int GetAcadDwgTagWeight(string acadVersion)
        {
            // Example: "20.1" maps to "AC1027" and so to weight 2, equal to the weight of a file
            // tagged "AC1027".
            return GetTagVersionWeight(GetAcadDwgTagVersion(acadVersion));
        }
        public static int GetCurrentDwgTagWeight(string dwgPath)
        {
            return GetTagVersionWeight(GetDwgTagVersion(dwgPath));
        }

        //Метод получения версии формата ВЫБРАННОГО Autocad-а
        private static string GetAcadDwgTagVersion(string acadVersion)
        {
            // Both the bare major number and its ".0" form are listed so either shape of the
            // FirstNum(true) result matches; versions below 18 or above 23 get the empty tag and
            // weight 0.
            switch(acadVersion.FirstNum(true))
            {
                case "18":
                case "18.0":
                    return "AC1024"; //2010
                case "18.1":
                    return "AC1024"; //2011
                case "18.2":
                    return "AC1024"; //2012
                case "19":
                case "19.0":
                    return "AC1027"; //2013
                case "19.1":
                    return "AC1027"; //2014
                case "20":
                case "20.0":
                    return "AC1027"; //2015
                case "20.1":
                    return "AC1027"; //2016
                case "21":
                case "21.0":
                    return "AC1027"; //2017
                case "22":
                case "22.0":
                    return "AC1032"; //2018
                case "23":
                case "23.0":
                    return "AC1032"; //2019
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Uses the same version keys as GetAcadDwgTagVersion, so every version with a tag also has
        /// a year, and an unmatched one gives an empty string.
        /// </summary>
        public static string GetAcadYear(string acadVersion)
        {
            switch (acadVersion.FirstNum(true))
            {
                case "18":
                case "18.0":
                    return "2010";
                case "18.1":
                    return "2011";
                case "18.2":
                    return "2012";
                case "19":
                case "19.0":
                    return "2013";
                case "19.1":
                    return "2014";
                case "20":
                case "20.0":
                    return "2015";
                case "20.1":
                    return "2016";
                case "21":
                case "21.0":
                    return "2017";
                case "22":
                case "22.0":
                    return "2018";
                case "23":
                case "23.0":
                    return "2019";
                default:
                    return string.Empty;
            }
        }
    }
}
