/*
 * An interval of doubles that is open at Begin and closed at End.
 */
namespace ModulesLibrary.utils
{
    public class RangeDouble
    {
        public double Begin { get; set; }

        public double End { get; set; }

        public RangeDouble(double begin, double end)
        {
            Begin = begin;
            End = end;
        }

        /// <summary>
        /// With Begin 0 and End 10, 0 is outside the range and 10 is inside.
        /// </summary>
        public bool IsInRange(double val)
        {
            return Begin < val && val <= End;
        } 
    }
}
