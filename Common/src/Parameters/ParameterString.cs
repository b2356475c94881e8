/*
 * Form parameter holding a string; ParameterRange builds on it.
 */
namespace Common.Parameters
{
    public class ParameterString : Parameter<string>
    {
        public ParameterString(string name, string value) : base(name, value)
        {
        }
    }
}
