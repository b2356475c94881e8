/*
 * Extends EquipmentProjectItem with a list of power values read from a semicolon-separated
 * attribute and sorted by numeric value.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DRALAZA.Models.ProjectModels
{
    public class ColumnProjectItem : EquipmentProjectItem
    {
        public ColumnProjectItem(XElement element) : base(element)
        {
            var powerValuesAttribute = element.Attribute("powerValues");
            if (powerValuesAttribute != null)
            {
                // Split keeps empty pieces, so a trailing semicolon adds an empty string. Without
                // the attribute, PowerValues stays null.
                PowerValues = powerValuesAttribute.Value.Split(';').ToList();
                // Sorts in ascending numeric order using the invariant culture, so the dot is the
                // decimal separator; for example, 10;2.5;5 becomes 2.5, 5, 10. Text that fails to
                // parse is compared as 0.
                PowerValues.Sort((value1, value2) =>
                {
                    double.TryParse(value1, NumberStyles.Any, CultureInfo.InvariantCulture, out var val1);
                    double.TryParse(value2, NumberStyles.Any, CultureInfo.InvariantCulture, out var val2);
                    if (val2 > val1)
                    {
                        return -1;
                    }
                    else
                    {
                        if (Math.Abs(val2 - val1) < 0.001)
                        {
                            return 0;
                        }
                        else
                        {
                            return 1;
                        }
                    }
                });
            }
        }

        public List<string> PowerValues { get; set; }
        /// <summary>
        /// The constructor never sets PowerValue.
        /// </summary>
        public string PowerValue { get; set; }
    }
}
