using System.Collections.Generic;

namespace PELTATO.Models
{
    /// <summary>
    /// Ошибка на линии связи: все отрезки, к которым она относится, парами {хэндл, id чертежа};
    /// ObjectHandle - первый из них.
    /// </summary>
    public class LineError : TypError
    {
        public List<string[]> SingleLsHandles { get; set; }
    }
}
