using System;
using System.Windows.Forms;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;

namespace RP_OPS_RAM
{
    public class Program
    {
        /// <summary>
        /// Type code of a nil result in a TypedValue.
        /// </summary>
        private const int RTNIL = 5019;
        [System.STAThread]
        public void Main()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }

        /// <summary>
        /// Registers the method as the LISP function RC-OPS-RAM; the rb arguments are not read.
        /// </summary>
        [LispFunction("RC-OPS-RAM")]
        public object GetLoadedAssemblies(ResultBuffer rb)
        {
            Editor editor = Autodesk.AutoCAD.ApplicationServices.Core.Application
                .DocumentManager.MdiActiveDocument.Editor;

            // ShowModalDialog blocks until MainForm closes, so the nil return happens only after
            // the dialog is dismissed.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(new MainForm());

            // The LISP caller always gets nil.
            return new TypedValue(RTNIL);
        }
    }
}
