/*
 * Builds a fitting placed in a project from its XML element. After the base constructors run, it
 * reads catalogue, placement and fitting-specific attributes such as id, distance, isSaved and
 * isBorder. It also splits the handle to get an insertion-time string and creates an empty
 * FittingsComboBox collection. The note and lower-text properties are not set here.
 */
using Common.WPF;
using ModulesLibrary.Names;
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class FittingProjectItem : BaseEquipmentProjectItem
    {
        public FittingProjectItem(XElement element) : base(element)
        {
            // Type here is the value left by the base constructors, because the type attribute is
            // re-read only further down. For a box, positText is copied even when absent, which
            // gives null.
            if (Type == ItemTypes.Box)
            {
                PositText = element.Attribute("positText")?.Value;
            }

            FittingsComboBox = new ObservableCollectionAdv<string>();

            var idCatAttribute = element.Attribute("idCat");
            var articleAttribute = element.Attribute("article");
            var typeAttribute = element.Attribute("type");
            var brandAttribute = element.Attribute("brand");
            var positTypeAttribute = element.Attribute("positType");
            var nameAttribute = element.Attribute("name");
            var ugoNameAttribute = element.Attribute("ugoName");
            var idAttribute = element.Attribute("id");
            var handleAttribute = element.Attribute("handle");
            var distanceAttribute = element.Attribute("distance");
            var positTextAttribute = element.Attribute("positText");
            var isSavedAttribute = element.Attribute("isSaved");
            var isBorderAttribute = element.Attribute("isBorder");
            var dwgIdAttribute = element.Attribute("dwgId");

            // These guarded reassignments repeat attributes that the base constructors may already
            // have read. A present attribute writes its text again, and an absent one keeps the
            // earlier value.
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
            if (idAttribute != null)
            {
                Id = idAttribute.Value;
            }
            // The handle must contain '#': the piece after the first '#' becomes InsertTime. For
            // example, A1#637 gives 637, and any text after a second '#' is dropped.
            if (handleAttribute != null)
            {
                Handle = handleAttribute.Value;
                InsertTime = handleAttribute.Value.Split('#')[1];
            }
            if (distanceAttribute != null)
            {
                Distance = distanceAttribute.Value;
            }
            if (positTextAttribute != null)
            {
                PositText = positTextAttribute.Value;
            }
            if (isSavedAttribute != null)
            {
                IsSaved = isSavedAttribute.Value;
            }
            if (isBorderAttribute != null)
            {
                IsBorder = isBorderAttribute.Value;
            }
            if (dwgIdAttribute != null)
            {
                DwgId = dwgIdAttribute.Value;
            }

        }
        /// <summary>
        /// Holds the raw text piece taken from the handle, not parsed into a date.
        /// </summary>
        public string InsertTime { get; set; }
        public string Id { get; set; }
        public string Distance { get; set; }
        public string IsSaved { get; set; }
        public string IsBorder { get; set; }
        public ObservableCollectionAdv<string> FittingsComboBox { get; set; }
        public string FittingsLowerText { get; set; }
        public string UpperNote { get; set; }
        public string LowerNote { get; set; }
    }
}
