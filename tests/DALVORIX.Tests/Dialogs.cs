using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace DALVORIX.Tests
{
    /// <summary>
    /// Runs a job that shows WinForms dialogs on an STA thread and plays the steps on them from a timer:
    /// each step runs from the message loop on the topmost open form once no earlier step is still
    /// running on that form (a step that opens a modal dialog runs on until the dialog closes).
    /// After 60 s the forms are closed and the test fails.
    /// </summary>
    public static class Dialogs
    {
        public static T Run<T>(Func<T> job, params Action<Form>[] steps)
        {
            T result = default(T);
            Exception fault = null;
            var thread = new Thread(() =>
            {
                var pending = new Queue<Action<Form>>(steps);
                var running = new HashSet<Form>();
                var watch = Stopwatch.StartNew();
                var timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    var forms = Application.OpenForms.Cast<Form>().ToList();
                    if (watch.Elapsed.TotalSeconds > 60)
                    {
                        fault = fault ?? new TimeoutException(string.Join(", ", forms.Select(f => f.Text)));
                        forms.ForEach(f => f.Close());
                    }
                    var top = forms.LastOrDefault();
                    if (top == null || pending.Count == 0 || running.Contains(top))
                        return;
                    var step = pending.Dequeue();
                    running.Add(top);
                    top.BeginInvoke((Action)(() =>
                    {
                        try { step(top); }
                        catch (Exception ex) { fault = ex; Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close()); }
                        running.Remove(top);
                    }));
                };
                timer.Start();
                try { result = job(); }
                catch (Exception ex) { fault = ex; }
                timer.Dispose();
                if (fault == null && pending.Count > 0)
                    fault = new InvalidOperationException(pending.Count + " steps not played");
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (fault != null)
                throw new Exception("dialog run failed", fault);
            return result;
        }

        public static T Find<T>(this Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        public static void Press(this Form form, string name) => form.Find<Button>(name).PerformClick();
    }
}
