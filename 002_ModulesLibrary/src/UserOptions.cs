/*
 * Holds process-wide user option flags with their startup defaults.
 */
namespace ModulesLibrary
{
    public static class UserOptions
    {
        public static bool IsConnectoOnFirstFreePort = true;
        public static bool IsAutoUpdateLead = false;
        public static bool IsCalcAndShowLsLengths = false;
    }
}
