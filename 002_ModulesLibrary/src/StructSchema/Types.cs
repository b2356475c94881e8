using X = ModulesLibrary.utils.GenXmlHelper;

namespace ModulesLibrary.StructSchema
{
    /// <summary>
    /// Size variants of the structural scheme.
    /// </summary>
    public enum SsType
    {
        Full,
        Middle,
        Small,
        /// <summary>
        /// No size variant given (the argument is not a number).
        /// </summary>
        None
    }
    /// <summary>
    /// Filter of which systems a scheme includes.
    /// </summary>
    public enum SsFilterSystemsType
    {
        All,
        Notification,
        /// <summary>
        /// Only the fire alarm system: RS-485 and power lines are left out of the scheme.
        /// </summary>
        OnlyOps,
        /// <summary>
        /// Only the complex (every line type of the scheme), the default when no filter is given.
        /// </summary>
        OnlyKom
    }
}
