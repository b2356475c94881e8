namespace Common.Parameters
{
    public class ParameterDouble : Parameter
    {
        private double _value;

        public ParameterDouble(string name, double value) : base(name)
        {
            _value = value;
        }

        public double Value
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
