/*
 * Equipment with a list of selectable power values and a sound level, whose model position name
 * ends with the power in watts.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace ModulesLibrary.Items.Equip
{
	public class SpeachColumn : BaseFullEquipment
	{
		public List<double> PowerValues;
		public double Power { get; set; }
		public int Spl { get; set; }
		public SpeachColumn(string powerValues, double power, string positionText, string positionName, string handle, string positType, string dwgId, string name, string brand, string manufacturer, double cablingHeight, double mountingHeight, int addressCnt, string imageId, string article, string copyGroupId, string location, string ugoName, int spl) : base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer, cablingHeight, mountingHeight, addressCnt, imageId, article, copyGroupId, location, ugoName, string.Empty, string.Empty, false)
		{
			// Example: "0.5;1;3" gives [0.5, 1, 3] with invariant-culture parsing. An empty or
			// malformed entry makes double.Parse throw.
			PowerValues = powerValues.Split(';').Select(s => double.Parse(s, CultureInfo.InvariantCulture))
				.ToList();

			// A power of zero falls back to the last listed value, which is 3 in the example
			// above.
			Power = power != 0 ? power : PowerValues.Last();
			Spl = spl;
		}

		public override string ModelPositName(string positionName = "")
		{
			// Example: "2.5" with power 3 gives "2.5\3Вт". The power is formatted with the current
			// culture.
			return base.ModelPositName(positionName) + @"\" + Power + "Вт";
		}
	}
}
