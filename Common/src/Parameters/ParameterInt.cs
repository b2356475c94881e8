/*
 * Form parameter holding an int, validated on each value change.
 */
namespace Common.Parameters
{
    public class ParameterInt : Parameter<int>
    {
        public ParameterInt(string name, int value) : base(name, value)
        {
        }
    }
}
