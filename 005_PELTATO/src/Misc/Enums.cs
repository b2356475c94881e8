/*
 * Declares a callback type that takes one integer argument.
 */
namespace PELTATO.Misc
{
    public delegate void PbIncrease(int i);
}
