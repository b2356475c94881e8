namespace PELTATO.Models
{
    /// <summary>
    /// Ошибка на блоке (устройство, телепорт): ObjectHandle - ключ блока.
    /// </summary>
    public class BlockError : TypError
    {
    }
}
