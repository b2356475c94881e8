/*
 * Form parameter holding a bool, false by default, marked obsolete for flags.
 */
using System;

namespace Common.Parameters
{
    [Obsolete("Для флагов используйте свойство типа bool")]
    public class ParameterBool : Parameter<bool>
    {
        public ParameterBool(string name, bool value = false) : base(name, value)
        {
        }
    }
}
