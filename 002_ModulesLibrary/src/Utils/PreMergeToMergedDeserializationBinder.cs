using System;
using System.Runtime.Serialization;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Binary state files keep the assembly name each type had when saved. Types that have since
    /// moved to another assembly (the modules were merged) are found by their full name in the
    /// assemblies already loaded; otherwise the saved assembly is used as is.
    /// </summary>
    public sealed class PreMergeToMergedDeserializationBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(typeName, false);
                if (type != null)
                {
                    return type;
                }
            }

            return Type.GetType(typeName + ", " + assemblyName, false);
        }
    }
}
