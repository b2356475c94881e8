/*
 * Gathers error texts in static fields across calls and reports them together. Add appends
 * entries, ShowErrorsIfHas logs them and shows them in a message box, and Clear empties the store,
 * which ShowErrorsIfHas also does at its end.
 */
using System.Windows.Forms;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ModulesLibrary.utils
{
    public static class ErrorInfo
    {
        public static void Add(string newError)
        {
            // Each entry becomes " - text.\n". On the first call the field is still null, and C#
            // string concatenation treats null as empty.
            _errorMessage += " - " + newError + ".\n";
            _errCnt++;
        }

        public static void ShowErrorsIfHas(string captionMessage, bool isOnlyErrors = true, bool isCopyToCommandLine = false)
        {
            if (_errCnt > 0)
            {
                var captionWarningOrError =
                    "\n" + captionMessage + ": \n\n" +
                    _errorMessage;
                
                Logger.Error(captionWarningOrError);

                if (isCopyToCommandLine)
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(captionWarningOrError);
                    captionWarningOrError += "\n Сообщение скопировано в командную строку.";
                }

                // isOnlyErrors picks the Error icon, and false picks the Warning icon. Clear below
                // runs even when no error was added, so the store always starts empty after this
                // call.
                MessageBox.Show(captionWarningOrError, "Внимание", MessageBoxButtons.OK, isOnlyErrors ? MessageBoxIcon.Error : MessageBoxIcon.Warning);

            }

            Clear();
        }

        public static void Clear()
        {
            _errorMessage = "";
            _errCnt = 0;
        }

        #region MyRegion

        private static string _errorMessage;
        private static int _errCnt;

        #endregion
    }
}
