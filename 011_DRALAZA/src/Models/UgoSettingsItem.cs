using System.Collections.Generic;

namespace DRALAZA.Models
{
    /// <summary>
    /// Настройки одного УГО из секции UGO файла настроек. Значения идут в порядке: слой, высота установки,
    /// высота прокладки кабеля, текст позиции, резерв; "*" означает, что поле не задано.
    /// </summary>
    public class UgoSettingsItem
    {
        public UgoSettingsItem(KeyValuePair<string, List<string>> data)
        {
            UgoName = data.Key;
            InstallHeight = data.Value[1];
            CableHeight = data.Value[2];
            PositText = data.Value[3];
        }

        public string UgoName { get; set; }
        public string InstallHeight { get; set; }
        public string CableHeight { get; set; }
        public string PositText { get; set; }
    }
}
