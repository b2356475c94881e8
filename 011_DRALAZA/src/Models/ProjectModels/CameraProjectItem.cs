/*
 * Extends EquipmentProjectItem with a camera's turn, tilt, heeling, focus length, resolution and
 * matrix size, each read as raw text from attributes of the same element.
 */
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class CameraProjectItem : EquipmentProjectItem
    {
        /// <summary>
        /// No parsing or range check happens here, so malformed text is stored as it is. Any absent
        /// attribute leaves its property null.
        /// </summary>
        public CameraProjectItem(XElement element) : base(element)
        {
            var turnAttribute = element.Attribute("turn");
            var tiltAttribute = element.Attribute("tilt");
            var heelingAttribute = element.Attribute("heeling");
            var focusLengthAttribute = element.Attribute("focusLength");
            var resolutionAttribute = element.Attribute("resolution");
            var matrixSizeAttribute = element.Attribute("matrixSize");

            if (matrixSizeAttribute != null)
            {
                MatrixSize = matrixSizeAttribute.Value;
            }

            if (turnAttribute != null)
            {
                Turn = turnAttribute.Value;
            }

            if (tiltAttribute != null)
            {
                Tilt = tiltAttribute.Value;
            }

            if (heelingAttribute != null)
            {
                Heeling = heelingAttribute.Value;
            }

            if (focusLengthAttribute != null)
            {
                FocusLength = focusLengthAttribute.Value;
            }

            if (resolutionAttribute != null)
            {
                Resolution = resolutionAttribute.Value;
            }
        }

        /// <summary>
        /// These are strings, not numbers. An empty attribute gives an empty string, while a
        /// missing one gives null.
        /// </summary>
        public string Turn { get; set; }
        public string Tilt { get; set; }
        public string Heeling { get; set; }
        public string FocusLength { get; set; }
        public string Resolution { get; set; }
        public string MatrixSize { get; set; }
    }
}
