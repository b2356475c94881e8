/*
 * Extends EquipmentProjectItem with an Id copied from the element's id attribute, which stays null
 * when that attribute is missing.
 */
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class MsrProjectItem : EquipmentProjectItem
    {
        public MsrProjectItem(XElement element) : base(element)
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
