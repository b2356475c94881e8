/*
 * Declares seven members valued 1 through 7 in the order written.
 */
namespace MiteTor.Misc
{
    public enum AutoCadColors { Красный = 1,Желтый,Зелёный,Голубой,Синий,Фиолетовый,Белый }
}
