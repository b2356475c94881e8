/*
 * Holds Russian interface labels as shared static strings: the names of the remove and edit
 * actions, and the scopes an action can cover.
 */
namespace DALVORIX.forms
{
    internal static class ActionName
    {
        public static string Remove = "Удалить";
        public static string Edit = "Редактировать";
    }
    /// <summary>
    /// The scopes widen in order: the selected segment, the section between devices, then the whole
    /// communication line.
    /// </summary>
    internal static class ActionArea
    {
        public static string CurrentSegment = "Выбранный сегмент";
        public static string SegmentBetWeenEquip = "Участок между устройствами";
        public static string AllLs = "Вся линия связи";
    }
}
