/*
 * Holds a named port, the line types it accepts and the name of the connected line; IsFree holds
 * only when that name equals the empty string.
 */
using System.Collections.Generic;

namespace ModulesLibrary.Items.Equip
{
	public class Port
	{
		public List<string> SupportedLsTypes { get; set; }
		public string Name { get; set; }
		public string ConnectedLsName { get; set; }

		public bool IsCanBeRingLs { get; set; }

		public Port(string name, string connectedLsName, List<string> supportedLsTypes, bool isCanBeRingLs)
		{
			Name = name;
			SupportedLsTypes = supportedLsTypes;
			ConnectedLsName = connectedLsName;
			IsCanBeRingLs = isCanBeRingLs;
		}

		public bool IsFree => ConnectedLsName == string.Empty;
	}
}
