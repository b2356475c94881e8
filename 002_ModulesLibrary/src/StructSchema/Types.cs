using CSerializer = ModulesLibrary.utils.GenXmlHelper.CommonFilesSerializerHelper;
using I18n = ModulesLibrary.i18n.I18nHelper;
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
        Small
    }
    /// <summary>
    /// Filter of which systems a scheme includes.
    /// </summary>
    public enum SsFilterSystemsType
    {
        All,
        Notification
    }
}
