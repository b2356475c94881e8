using System;

namespace Common.Parameters
{
    [Obsolete("Для флагов используйте свойство типа bool")]
    public class ParameterBool : Parameter
    {
        private bool _value;

        public ParameterBool(string name, bool value = false) : base(name)
        {
            _value = value;
        }

        public bool Value
        {
            get { return _value; }
            set
            {
                _value = value;
                OnValueChanged();
            }
        }
    }
}
