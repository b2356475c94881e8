using System.Reflection;
using System.Windows.Forms;

namespace ModulesLibrary.utils
{
    public static partial class Utils
    {
        /// <summary>
        /// Общая настройка таблиц форм: двойная буферизация (без мерцания при прокрутке), строки
        /// добавляет и удаляет только программа, высота строк не меняется пользователем.
        /// </summary>
        public static void InitDataGridView(DataGridView dataGridView)
        {
            typeof(DataGridView).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
                ?.SetValue(dataGridView, true, null);
            dataGridView.AllowUserToAddRows = false;
            dataGridView.AllowUserToDeleteRows = false;
            dataGridView.AllowUserToResizeRows = false;
        }
    }
}
