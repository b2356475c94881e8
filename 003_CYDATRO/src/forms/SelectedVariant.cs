namespace CYDATRO.forms
{
    /// <summary>
    /// Коды вариантов прокладки, которые LISP передает первым (целым) аргументом StartCabling.
    /// </summary>
    public static class SelectedVariant
    {
        /// <summary> Подключить прокладываемый кабель к кабелю (устройству) в точке </summary>
        public const string ConnectCableTo = "1";

        /// <summary> Отвести кабели от кабелей (устройства) в точке </summary>
        public const string RouteCablesFrom = "2";
    }
}
