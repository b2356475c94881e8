/*
 * Extends EquipmentProjectItem with an Id and an IsMaster flag read from the element. An empty
 * GroupNumbers collection is created on every construction.
 */
using System.Xml.Linq;
using Common.WPF;


namespace DRALAZA.Models.ProjectModels
{
    public class KrkProjectItem : EquipmentProjectItem
    {
        public KrkProjectItem(XElement element) : base(element)
        {
            var idAttribute = element.Attribute("id");
            var isMasterAttribute = element.Attribute("isMaster");
            GroupNumbers = new ObservableCollectionAdv<string>();
            if (isMasterAttribute != null)
            {
                // IsMaster stays false when the attribute is absent. Otherwise its text must be
                // accepted by bool.Parse, or construction throws.
                IsMaster = bool.Parse(isMasterAttribute.Value);
            }
            if (idAttribute != null)
            {
                Id = idAttribute.Value;
            }
        }
        public bool IsMaster { get; set; }
        public ObservableCollectionAdv<string> GroupNumbers { get; set; }
        public string Id { get; set; }
    }
}
