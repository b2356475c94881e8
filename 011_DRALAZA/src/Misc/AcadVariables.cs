/*
 * Reads and writes AutoCAD system variables. Setting builds an AutoLISP setvar expression and runs
 * it through AutocadCommand.Execute, while reading goes through AutocadCommand.GetVariable and
 * returns the value as text.
 */
using Common.Helpers.AutoCad;

namespace DRALAZA.Misc
{
    public class AcadVariables
    {
        public static void SetSystemVariable(string varName, string value)
        {
            //Общая переменная для окончательной установки системной переменной
            if (!string.IsNullOrEmpty(varName) && !string.IsNullOrEmpty(value))
            {
                // A name containing a capital "I" gets its value inserted unquoted, so the value
                // must already be a valid LISP literal. Any other name gets the value quoted, e.g.
                // ("ABC", "1") becomes (setvar "ABC" "1").
                if (varName.Contains("I"))
                {
                    AutocadCommand.Execute("(setvar \"" + varName + "\" " + value + ") ");
                }
                else
                {
                    AutocadCommand.Execute("(setvar \"" + varName + "\" \"" + value + "\") ");
                }
            }
        }

        public static string GetSystemVariable(string varName)
        {
            //Общая переменная для окончательного получения системной переменной
            if (!string.IsNullOrEmpty(varName))
            {
                return AutocadCommand.GetVariable(varName).ToString();
            }

            // A null or empty name returns an empty string without querying AutoCAD.
            return "";
        }
    }
}
