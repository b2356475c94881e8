/*
 * Passes the running CAD application's SysVarChanged notifications on to AcadVarEvent subscribers,
 * hooking the COM event lazily on the first add.
 */
namespace Common.Helpers.AutoCad
{
    public delegate void AcadVarEventHandler(string sysVarName, object newVal);

    /// <summary> События запущенной САПР </summary>
    public static class AcadEvent
    {
        private static AcadVarEventHandler _acadVarEvent;
        /// <summary>
        /// Set only after a successful hook, so a handler added while the CAD is not running makes
        /// the next add try again.
        /// </summary>
        private static bool _isSubscribed;

        /// <summary> Изменение системной переменной в САПР (событие SysVarChanged её приложения) </summary>
        public static event AcadVarEventHandler AcadVarEvent
        {
            add
            {
                Subscribe();
                _acadVarEvent += value;
            }
            remove { _acadVarEvent -= value; }
        }

        private static void Subscribe()
        {
            // Without this guard each add would hook again, and every change would reach handlers
            // several times.
            if (_isSubscribed)
                return;
            var acad = AcadInstance.AutoCad;
            if (acad == null)
                return;
            acad.SysVarChanged += new AcadVarEventHandler(OnSysVarChanged);
            _isSubscribed = true;
        }

        private static void OnSysVarChanged(string sysVarName, object newVal)
        {
            // Invoking the combined delegate passes each change to every handler added so far.
            _acadVarEvent?.Invoke(sysVarName, newVal);
        }
    }
}
