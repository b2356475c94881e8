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

            // ShowModalDialog blocks until MainForm closes, so the version read and the nil return
            // happen only after the dialog is dismissed.
            Autodesk.AutoCAD.ApplicationServices.Application.ShowModalDialog(new MainForm());


            {
                ResultBuffer resultBuffer1 = new ResultBuffer();
                string FullPath = "";
                resultBuffer1.Add(new TypedValue(5005, (object)FullPath));

                string strVersion = Convert.ToString(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("ACADVER"));// AutoCAD version

                // The LISP caller always gets nil; resultBuffer1 and strVersion are never
                // returned.
                return new TypedValue(RTNIL);

            }
        }
    }
}
