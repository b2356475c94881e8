/*
 * Holds one enumeration of operation and message states, whose numeric values come from
 * declaration order.
 */
namespace ModulesLibrary.utils
{
    /// <summary>
    /// Result and message states reported by operations.
    /// </summary>
    public enum Status
    {
        /// <summary>
        /// Default is first, so it is 0, the value of any unassigned Status.
        /// </summary>
        Default,
        OperationSuccess,
        OperationFailed,
        ExportInProgress,
        Error,
        Warning,
        SpecialWarning,
        Normal,
        Ok,
        Rechecked,
        Unnecessary,
        Info,
        Working,
        Cancelled,
        Complete,
        None,
        InProgress,
        /// <summary>
        /// InComplete is 17; inserting a member above shifts every later value.
        /// </summary>
        InComplete
    }
}
