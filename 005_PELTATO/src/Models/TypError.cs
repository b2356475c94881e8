namespace PELTATO.Models
{
    /// <summary>
    /// Одна строка списка ошибок проверки: объект (его ключ в базах проекта "хэндл#число"), текст
    /// ошибки, чертеж, на котором объект лежит, и полуразмер окна, которым к нему приближаются.
    /// </summary>
    public abstract class TypError
    {
        public string ObjectHandle { get; set; }

        public string ErrorText { get; set; }

        public string DwgId { get; set; }

        /// <summary>
        /// Позиционное обозначение устройства или имя линии связи.
        /// </summary>
        public string Title { get; set; }

        public string DwgName { get; set; }

        /// <summary>
        /// Полуразмер окна зумирования (DwgInfo.GetZoomWindowHalfSize).
        /// </summary>
        public double Size { get; set; }
    }
}
