/*
 * Reads the general catalogue attributes (idCat, article, type, brand, positType, name, ugoName,
 * manufacturer, description, schemeName, docsFileName, units), plus positText and mountingHeight,
 * from the element into the properties inherited from the base chain. This runs after
 * BaseEquipmentProjectItem has read its placement attributes.
 */
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class EquipmentProjectItem : BaseEquipmentProjectItem
    {
        /// <summary>
        /// Each assignment is guarded, so an absent attribute keeps whatever value the base
        /// constructors left instead of resetting it to null. A present attribute overwrites the
        /// property with that element's text.
        /// </summary>
        public EquipmentProjectItem(XElement element) : base(element)
        {
            // isSpecDel, isObsol, isInpVis and the ports child are not read here, so their
            // properties keep the values set earlier in construction.
            XAttribute idCatAttribute = element.Attribute("idCat");
            XAttribute articleAttribute = element.Attribute("article");
            XAttribute typeAttribute = element.Attribute("type");
            XAttribute brandAttribute = element.Attribute("brand");
            XAttribute positTypeAttribute = element.Attribute("positType");
            XAttribute nameAttribute = element.Attribute("name");
            XAttribute ugoNameAttribute = element.Attribute("ugoName");
            // positText is read here, whereas the BaseEquipmentItem constructor never sets
            // PositText.
            XAttribute positTextAttribute = element.Attribute("positText");
            XAttribute manufacturerAttribute = element.Attribute("manufacturer");
            XAttribute descriptionAttribute = element.Attribute("description");
            XAttribute schemeNameAttribute = element.Attribute("schemeName");
            XAttribute docsFileNameAttribute = element.Attribute("docsFileName");
            XAttribute unitsAttribute = element.Attribute("units");
            // countAttribute holds the mountingHeight attribute, whose text is stored in
            // MountingHeight.
            XAttribute countAttribute = element.Attribute("mountingHeight");

            if (idCatAttribute != null)
            {
                IdCat = idCatAttribute.Value;
            }
            if (articleAttribute != null)
            {
                Article = articleAttribute.Value;
            }
            if (typeAttribute != null)
            {
                Type = typeAttribute.Value;
            }
            if (brandAttribute != null)
            {
                Brand = brandAttribute.Value;
            }
            if (positTypeAttribute != null)
            {
                PositType = positTypeAttribute.Value;
            }
            if (nameAttribute != null)
            {
                Name = nameAttribute.Value;
            }
            if (ugoNameAttribute != null)
            {
                UgoName = ugoNameAttribute.Value;
            }
            if (positTextAttribute != null)
            {
                PositText = positTextAttribute.Value;
            }
            if (manufacturerAttribute != null)
            {
                Manufacturer = manufacturerAttribute.Value;
            }
            if (descriptionAttribute != null)
            {
                Description = descriptionAttribute.Value;
            }
            if (schemeNameAttribute != null)
            {
                SchemeName = schemeNameAttribute.Value;
            }
            if (docsFileNameAttribute != null)
            {
                DocsFileName = docsFileNameAttribute.Value;
            }
            if (unitsAttribute != null)
            {
                Units = unitsAttribute.Value;
            }
            if (countAttribute != null)
            {
                MountingHeight = countAttribute.Value;
            }
        }
    }
}
