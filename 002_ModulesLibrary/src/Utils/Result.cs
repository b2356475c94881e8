/*
 * String codes for an OK outcome ("1") and a cancelled one ("0").
 */
using System.Windows.Forms;

namespace ModulesLibrary.utils
{
    public static class Result
    {
        public static string Ok = "1";

        public static string Cancel =  "0";
    }
}
