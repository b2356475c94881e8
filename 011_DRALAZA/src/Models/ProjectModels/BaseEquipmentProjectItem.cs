/*
 * Extends EquipmentItem with the placement details of an item already placed in a project drawing,
 * read from optional attributes of the same XML element.
 */
using DRALAZA.Models.DatabaseModels;
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class BaseEquipmentProjectItem : EquipmentItem
    {
        /// <summary>
        /// Runs after the base constructor has read the shared attributes, so only the
        /// project-specific ones are handled here. Any that are absent leave their property null;
        /// the copyGroupId attribute feeds CopyGroupId.
        /// </summary>
        public BaseEquipmentProjectItem(XElement element) : base(element)
        {
            var glueAttribute = element.Attribute("copyGroupId");
            var handleAttribute = element.Attribute("handle");
            var dwgIdAttribute = element.Attribute("dwgId");
            var positNameAttribute = element.Attribute("positName");
            var cablingHeightAttribute = element.Attribute("cablingHeight");

            if (glueAttribute != null)
            {
                CopyGroupId = glueAttribute.Value;
            }
            if (dwgIdAttribute != null)
            {
                DwgId = dwgIdAttribute.Value;
            }
            if (positNameAttribute != null)
            {
                PositName = positNameAttribute.Value;
            }
            if (cablingHeightAttribute != null)
            {
                CablingHeight = cablingHeightAttribute.Value;
            }
            if (handleAttribute != null)
            {
                Handle = handleAttribute.Value;
            }
        }

        public string PositName { get; set; }
        public string CablingHeight { get; set; }
        public string Handle { get; set; }
        public string DwgId { get; set; }
        public string CopyGroupId { get; set; }
    }
}
