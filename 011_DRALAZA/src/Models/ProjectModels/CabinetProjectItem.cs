/*
 * Adds to EquipmentProjectItem an Id taken from the element's id attribute, which stays null when
 * that attribute is absent.
 */
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class CabinetProjectItem : EquipmentProjectItem
    {
        public CabinetProjectItem(XElement element) : base(element)
        {
            var idAttribute = element.Attribute("id");
            if (idAttribute != null)
            {
                Id = idAttribute.Value;
            }
        }

        public string Id { get; set; }
    }
}
