using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using ModulesLibrary.Names;
using WELLATIA.Helpers;

namespace WELLATIA.Models
{
    /// <summary>
    /// Строка таблицы подбора ИВЭПР (db_ivepr_info.xml): допустимый ток I (А), емкость АКБ C (Ач),
    /// на которую рассчитан источник, емкость собственных АКБ IveprC (Ач), и подобранные к нему
    /// боксы резервные (БР) с количеством.
    /// </summary>
    public class IveprResultTableRow
    {
        public IveprResultTableRow(XElement el, IveprType type)
        {
            Type = type;
            Order = int.Parse(el.Attribute(XmlNames.AttrIveprResTableOrderTag)?.Value ?? "0", CultureInfo.InvariantCulture);
            IveprHelper.ParseDouble(el.Attribute(XmlNames.AttrIveprResTableITag)?.Value, out var i);
            IveprHelper.ParseDouble(el.Attribute(XmlNames.AttrIveprResTableCTag)?.Value, out var c);
            IveprHelper.ParseDouble(el.Attribute(XmlNames.AttrIveprResTableIveprCTag)?.Value, out var iveprC);
            I = i;
            C = c;
            IveprC = iveprC;
            Name = el.Attribute(XmlNames.AttrIveprResTableNameTag)?.Value;
            // br="true": емкость добирается боксами резервными
            IsBrNeedCalc = el.Attribute(XmlNames.AttrIveprResTableBrTag)?.Value == "true";
            Article = el.Attribute(XmlNames.AttrIveprResTableArticleTag)?.Value;
            Brs = new Dictionary<string, int>();
        }

        public IveprType Type { get; set; }

        public int Order { get; set; }

        public double I { get; set; }

        public double C { get; set; }

        public double IveprC { get; set; }

        public string Name { get; set; }

        public bool IsBrNeedCalc { get; set; }

        public string Article { get; set; }

        /// <summary>
        /// Боксы резервные: наименование - количество
        /// </summary>
        public Dictionary<string, int> Brs { get; set; }
    }
}
