/*
 * Equipment with no position name whose ports are read from the store by handle. It writes a tree
 * XML node with an empty positName and always reports "УО" as its model name. When copied, it
 * duplicates its store record and, on a floor copy, remaps the lines on the new item's ports.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.Interfaces;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items.Equip
{
	public class TermEquipment : BaseEquipment, IPortConnectible, IConnectible
	{
		public TermEquipment(string handle, string dwgId, string name, string brand, string ugoName, string article, string location) : base(handle, dwgId, name, brand, article, ugoName, string.Empty, location, string.Empty, string.Empty, false)
		{
		}

		public override XElement ToTreeXElement()
		{
			// Location is written empty when it equals the BuildingLocation built here. Line names
			// are joined with "##".
			XElement itemXml = new XElement("dev", new XAttribute("article", Article),
				new XAttribute("positName", string.Empty), new XAttribute("uid", UidHelper.GetUid(Handle)),
				new XAttribute("location", Location.Equals(new BuildingLocation("Вне здания","",-100)) ? string.Empty : Location.ToString()), new XAttribute("ugoName", UgoName),
				new XAttribute("handle", Handle), new XAttribute("lsNamesIsLastItemOnBranch", string.Join("##", LsNamesIsLastItemOnBranch)) ,
				new XAttribute("IsAlsConnectible", false), new XAttribute("idCat", IdCat), new XAttribute("brand", Brand));
			return itemXml;
		}

		public override string ToolTipDescription(bool isShowNote = true)
		{
			return "<Bold>Оборудование</Bold>" +
			       $"<LineBreak/><Underline>Наименование:</Underline> {Name}" +
			       $"<LineBreak/><Underline>Марка:</Underline> {Brand}";
		}

	    public override void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
	    {
			GenXmlHelper.CopyItemInDb(Handle, newItemHandle, new List<KeyValuePair<string, string>>(), DbSourseFilePath);
            if (isFloorCopy && ConnectedLsNames.Any())
            {
                // Lines with no entry in NewLsInfoDict are passed with an empty replacement name
                // for the new item. Lines that have an entry are then mapped to that entry's Name.
                // Both calls use a BaseItemDb that carries only the new handle.
                var tlpEquipsToChange = ConnectedLsNames.Distinct().Where(x => !TypicalFloorsData.NewLsInfoDict.Keys.Contains(x)).ToList();
                if (tlpEquipsToChange.Any())
                {
                    GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, string.Empty, tlpEquipsToChange, new List<BaseItemDb> { new BaseItemDb(newItemHandle, "", "", "", "","") });
                }

                GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath,
                    TypicalFloorsData.NewLsInfoDict.ToDictionary(x => x.Key, y => y.Value.Name),
                    new List<BaseItemDb> { new BaseItemDb(newItemHandle, "", "", "", "","") });
            }

            // Only a plain copy, outside image, floor and segment copying, queues the new object
            // id for insertion, and only when the handle is valid.
            if (!isImageCopy && !isFloorCopy && !GlobalNames.IsCopySegments && newItemHandle.IsHandleValid(out var entToDrawId))
            {
                AcDbHelper.InsertEquipObjectIds.Add(entToDrawId);
            }
		}

		public override string ModelPositName(string positionName = "")
		{
			return "УО";
		}

		public override List<string> ConnectedLsNames
		{
			get
			{
				// Built once from the names of occupied ports; the shown code never refreshes it.
				if (_connectedLsNames == null)
				{
					_connectedLsNames = GetPorts().Where(x => !x.IsFree).Select(y => y.ConnectedLsName).ToList();
				}

				return _connectedLsNames;
			}
		}

		private List<string> _connectedLsNames;

		public override List<Port> GetPorts(bool isWatchGroup = false)
		{
			// Reads the ports from the store on every call; isWatchGroup has no effect.
			return GenXmlHelper.GetEquipPorts(Handle);
		}
	}
}
