using System.Xml.Linq;
using ModulesLibrary.Names;

namespace WELLATIA.Models
{
    /// <summary>
    /// Источник питания (ИВЭПР): запись библиотеки оборудования или источник на линии питания
    /// </summary>
    public class Ivepr
    {
        public Ivepr()
        {
        }

        /// <summary>
        /// Из элемента библиотеки оборудования: 24 В по УГО RC-UGO-IP24-01, иначе 12 В, адресный
        /// при iveprIsAddress="true".
        /// </summary>
        public Ivepr(XElement el)
        {
            Article = el.Attribute(XmlNames.AttrArticle)?.Value;
            Brand = el.Attribute(XmlNames.AttrBrand)?.Value;
            Voltage = el.Attribute(XmlNames.AttrOutputVoltage)?.Value;
            IveprType = el.Attribute(XmlNames.AttrUgoName)?.Value == "RC-UGO-IP24-01"
                ? IveprType.Noaddr24
                : el.Attribute(XmlNames.AttrIveprIsAddress)?.Value == "true" ? IveprType.Addr12 : IveprType.Noaddr12;
        }

        public string Article { get; set; }

        public string Brand { get; set; }

        public string Handle { get; set; }

        /// <summary>
        /// Выходное напряжение, В
        /// </summary>
        public string Voltage { get; set; }

        public IveprType IveprType { get; set; }
    }
}
