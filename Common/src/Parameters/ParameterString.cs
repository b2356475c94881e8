namespace Common.Parameters
{
    public class ParameterString : Parameter
    {
        private string _value;

        public ParameterString(string name, string value) : base(name)
        {
            _value = value;
        }

        public string Value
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
