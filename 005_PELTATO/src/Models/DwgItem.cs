namespace PELTATO.Models
{
    /// <summary>
    /// Чертеж, выбранный для проверки; хранится в CheckModuleUserPreferences.xml.
    /// </summary>
    public class DwgItem
    {
        public string DwgId { get; set; }

        public string DwgPath { get; set; }
    }
}
