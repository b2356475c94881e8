using System;

namespace FENDEVEL_FLOOR_MANAGER
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Выполняет действие над объектом (вызов через ?. - только для не null)
        /// </summary>
        public static void Let<T>(this T obj, Action<T> action)
        {
            action(obj);
        }
    }
}
