namespace Common.Parameters
{
    public class ParameterInt : Parameter
    {
        private int _value;

        public ParameterInt(string name, int value) : base(name)
        {
            _value = value;
        }

        public int Value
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
