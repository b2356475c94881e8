using System.Diagnostics;
using Autodesk.AutoCAD.ApplicationServices.Core;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Замер длительности операции LISP-части (StTmr/SpTmr): одна операция за раз.
    /// </summary>
    public static class EventTimer
    {
        private static readonly Stopwatch Stopwatch = new Stopwatch();
        private static string _eventName = string.Empty;

        /// <summary>
        /// Начинает замер операции с этим именем; начатый ранее замер начинается заново.
        /// </summary>
        public static void Start(string eventName, bool isLog)
        {
            _eventName = eventName;
            Stopwatch.Restart();
            if (isLog)
                Logger.Info("Начало операции: " + eventName);
        }

        /// <summary>
        /// Останавливает замер; длительность пишется в журнал и (или) в командную строку.
        /// </summary>
        public static void Stop(bool isLog, bool isShowMessage)
        {
            Stopwatch.Stop();
            var message = $"Операция {_eventName} выполнена за {Stopwatch.Elapsed.TotalSeconds:0.###} с";
            if (isLog)
                Logger.Info(message);
            if (isShowMessage)
                Application.DocumentManager.MdiActiveDocument?.Editor.WriteMessage(message + "\n");
        }
    }
}
