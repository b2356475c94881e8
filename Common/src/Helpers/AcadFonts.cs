using System.Collections.Generic;
using System.IO;
using System.Linq;
using Common.Helpers.AutoCad;

namespace Common.Helpers
{
    /// <summary> Шрифты САПР </summary>
    public static class AcadFonts
    {
        /// <summary> Имена шрифтов (shx, ttf) из папки Fonts запущенной САПР; пусто, если она не запущена </summary>
        public static List<string> GetFonts()
        {
            var acad = AcadInstance.AutoCad;
            if (acad == null)
                return new List<string>();

            return Directory.GetFiles(Path.Combine((string)acad.Path, "Fonts"))
                .Where(x => new[] { ".shx", ".ttf" }.Contains(Path.GetExtension(x).ToLower()))
                .Select(Path.GetFileNameWithoutExtension)
                .Distinct()
                .OrderBy(x => x)
                .ToList();
        }
    }
}
