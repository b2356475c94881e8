/*
 * Form parameter holding a double, validated on each value change.
 */
namespace Common.Parameters
{
    public class ParameterDouble : Parameter<double>
    {
        public ParameterDouble(string name, double value) : base(name, value)
        {
        }
    }
}
