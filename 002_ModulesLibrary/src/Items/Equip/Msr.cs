/*
 * Models equipment that forms a group with other items sharing the same TelepId, which is stored
 * as the "id" attribute. Groupmate loads the other items of exactly the same type with that id
 * once and caches them. Port lookup, connection points, line assignment and deletion all extend
 * across the group through it. GetCopyPositName builds names as PositionText + group number + "."
 * + index, trying this item's own group first and then groups counting up from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Interfaces;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items.Equip
{
	public class Msr : BaseFullEquipment, IEquipTelep, ITeleport, IConnectible, IPortConnectible
	{
		/// <summary>
		/// This static value is shared by all instances and caps the index tried within one group
		/// in GetCopyPositName.
		/// </summary>
		public static int MaxCountInGroup = 60;
		/// <summary>
		/// Filled on the first Groupmate read; the shown code never clears it.
		/// </summary>
		private List<BaseItemDb> _groupmate;
		private List<Point3d> _connectionPoints = null;

		public Msr(string telepId, string positionText, string positionName, string handle, string positType,
			string dwgId, string name, string brand, string manufacturer, double cablingHeight,
			double mountingHeight, int addressCnt, string article, string copyGroupId, string location, string ugoName) : base(positionText, positionName, handle,
			positType, dwgId, name, brand, manufacturer, cablingHeight, mountingHeight, addressCnt, string.Empty, article, copyGroupId, location, ugoName, string.Empty, string.Empty, false)
		{
			TelepId = telepId;
		}

		public string TelepId { get; set; }

		public override string ToolTipDescription(bool isShowNote = true)
		{
			// The base tooltip is called with false so that only this note is appended.
			return base.ToolTipDescription(false) + (!isShowNote ? "" : "<LineBreak/><Underline>Примечание:</Underline> " +
			                                                           PositionText + "k.w, где  k - номер группы МС-Р, w - порядковый номер");
		}

		public override List<Port> GetPorts(bool isWatchGroup = false)
		{
			var retVal = base.GetPorts();

			// For each groupmate, the first occupied interface_485 port replaces all interface_485
			// ports in the result. A later groupmate's port also removes one added earlier.
			// Groupmates are queried with false, so the lookup does not recurse.
			if (isWatchGroup)
			{
				foreach (Msr grM in Groupmate.OfType<Msr>())
				{
					var grPort = grM.GetPorts(false).FirstOrDefault(x => x.SupportedLsTypes.Contains("interface_485") && !x.IsFree);
					if (grPort != null)
					{
						retVal.RemoveAll(x => x.SupportedLsTypes.Contains("interface_485"));
						retVal.Add(grPort);
					}
				}
			}


			return retVal;
		}

		public List<BaseItemDb> Groupmate
		{
			get
			{
				if (_groupmate == null)
				{
					_groupmate = new List<BaseItemDb>();
					var groupmateHandles = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList",
						"Equipment", new KeyValuePair<string, string>("id", TelepId), "handle", false);
					// The query result includes this item, so more than one handle means at least
					// one other member. Only items whose runtime type equals this one are kept, so
					// subclasses are excluded. An item alone in its group gets an empty list.
					if (groupmateHandles.Count() > 1)
					{
						groupmateHandles.Remove(Handle);
						_groupmate.AddRange(
							GenXmlHelper.GetEquipments(new List<SearchCondit>
							{
								new SearchCondit("handle", groupmateHandles)
							}, false).Where(x => (x.GetType() == GetType())));
					}
				}

				return _groupmate;
			}
		}



		public virtual List<Point3d> ConnectionPoints(List<Point3d> additionalPoints = null)
		{
			// Built once, with this item's insert point first and then the groupmates' points.
			// Later calls return the same list.
			if (_connectionPoints == null)
			{
				_connectionPoints = new List<Point3d> { InsertPoint };
				_connectionPoints.AddRange(Groupmate.Select(x => x.InsertPoint));
			}

			return _connectionPoints;
		}

		public override void SetLsOnPort(Dictionary<string, string> portLsInfo, bool isRepeate = true)
		{
			// The base class always receives true. Groupmates are called with false, so they do
			// not forward the assignment again.
			base.SetLsOnPort(portLsInfo, true);
			if (!isRepeate)
			{
				return;
			}

			// Only lines whose type in the line store is interface_485 are passed on to
			// groupmates.
			portLsInfo.RemoveAll((key, value) => GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>("lsName", value), "type", "CommunicLines", "CommunicLine") != "interface_485");
			if (portLsInfo.Any())
			foreach (Msr x in Groupmate.OfType<Msr>())
			{
				x.SetLsOnPort(portLsInfo, false);
			}
		}

		public override void Delete()
		{
			if (ConnectedLsSegments.Any())
			{
				var relatedSegments = new List<LsSegment>();
				if (Groupmate.Any())
				{
					// Lines are loaded for the groupmates' DwgIds, and each groupmate's
					// FilterSegments is set to its own segments. Line names that this item shares
					// with any groupmate are then queued for erasing before the base deletion.
					var allLsSegments = GenXmlHelper.GetLsList(null, true, true, null, Groupmate.Select(x => x.DwgId).ToList()).SelectMany(x => x.Segments).ToList();
					foreach (ITeleport tlp in Groupmate.OfType<ITeleport>())
					{
						tlp.FilterSegments = allLsSegments.Where(x => x.DwgId == tlp.DwgId).ToList();
						relatedSegments.AddRange(tlp.ConnectedLsSegments);
					}

					var deletableLsNames = relatedSegments.Select(x => x.LsName).Intersect(ConnectedLsSegments.Select(x => x.LsName)).Distinct();
					GlobalNames.EraseLsNames.AddRange(deletableLsNames);
				}
			}

			base.Delete();
		}

		public override string GetCopyPositName(out string telepId, List<string> busyPositNames = null)
		{
			string retVal = string.Empty;
			telepId = "";

			// Maps each TelepId among the Msr records in the store to the first position names of
			// those records.
			var addedTelpIdsByTypes = new Dictionary<string, List<string>>();

			// проверка добавленных элементов
			foreach (string hdl in GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList",
				"Equipment", new KeyValuePair<string, string>("type", ItemTypes.Msr), "handle", false))
			{
				Msr msrCopy = GenXmlHelper.GetItemByHandle(hdl, DbSourseFilePath, false, false) as Msr;
				if (msrCopy != null)
				{
					if (addedTelpIdsByTypes.ContainsKey(msrCopy.TelepId))
					{
						addedTelpIdsByTypes[msrCopy.TelepId].Add(msrCopy.PositionNames().First());
					}
					else
					{
						addedTelpIdsByTypes.Add(msrCopy.TelepId, new List<string> { msrCopy.PositionNames().First() });
					}
				}
			}

			// int.Parse throws if TelepId is not an integer.
			int tlpId = int.Parse(TelepId);
			var isTlp = true;
			while (tlpId < 10000)
			{
				// A group counts as used if a record has that id, or if its ".1" name is busy.
				// Example: PositionText "P" and group 3 already holding P3.1 and P3.2 gives P3.3
				// with telepId "3".
				if (addedTelpIdsByTypes.ContainsKey(tlpId.ToString()) || (busyPositNames != null && busyPositNames.Contains(PositionText + tlpId.ToString() + ".1")))
				{
					for (int i = 1; i <= MaxCountInGroup; i++)
					{
						string posName = PositionText + tlpId.ToString() + "." + i;
						if ((!addedTelpIdsByTypes.ContainsKey(tlpId.ToString()) || !addedTelpIdsByTypes[tlpId.ToString()].Contains(posName))
							&& (busyPositNames == null || !busyPositNames.Contains(posName)))
						{
							retVal = posName;
							telepId = tlpId.ToString();
							break;
						}
					}
				}
				else
				{
					retVal = PositionText + tlpId.ToString() + ".1";
					telepId = tlpId.ToString();
					break;
				}

				if (retVal != string.Empty) break;

				// After this item's own group, the search restarts at 1 and counts up. It stops at
				// 10000 and returns an empty string if nothing was found.
				if (isTlp)
				{
					isTlp = false;
					tlpId = 1;
				}
				else
				{
					tlpId++;
				}
			}

			return retVal;
		}
	}
}
