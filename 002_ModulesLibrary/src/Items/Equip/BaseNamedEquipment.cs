/*
 * Manages position names for equipment that has a position type and an address count, and copies
 * such equipment in the XML store. The constructor keeps only the first name of a range such as
 * "A.1..4" when the item is addressed. PositionNames expands that first name into one name per
 * address, and ModelPositName folds the list back into a "first..last" form. SetPositName passes a
 * new name on to linked image items. Copy writes a copy record with a chosen image id, copy-group
 * id, group id and position name, then renames the new item. GetCopyPositName supplies that name
 * from the names already in the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items.Equip
{
	public class BaseNamedEquipment : BaseEquipment
	{
		public BaseNamedEquipment(string positionText, string positionName, string handle, string positType, string dwgId, string name,
			string brand, string manufacturer, int addressCnt, string imageId, string article, string copyGroupId,
			string location, string ugoName, bool isNoCabConnectible) : base(handle, dwgId, name, brand, article, ugoName, positionText, location, imageId, copyGroupId, isNoCabConnectible)
		{
			PositType = positType;
			// PositType is assigned first because IsAddress reads it here. For an address item,
			// "A.1..4" becomes "A.1". A name that starts with ".." (index 0) or a non-address item
			// keeps the full text.
			var indPosin = positionName.IndexOf("..", StringComparison.Ordinal);
			FirstPositionName = indPosin > 0 && IsAddress
				? positionName.Substring(0, indPosin)
				: positionName;
			AddressCnt = addressCnt;
			Manufacturer = manufacturer;
			UgoName = ugoName;
		}

		public string FirstPositionName { get; set; }
		public int AddressCnt { get; set; }
		public bool IsAkpSlave => !IsAddress && AddressCnt > 0;
		public string Manufacturer { get; set; }
		public string PositType { get; set; }

		public bool IsAddress => PositType == PositionTypes.ADDRESS;

		/// <summary>
		/// Example: FirstPositionName "2.5" with AddressCnt 3 gives "2.5", "2.6", "2.7". If there
		/// is no dot after the first character, or the part after the last dot is not an integer,
		/// only the first name is returned.
		/// </summary>
		public virtual List<string> PositionNames()
		{
			List<string> poss = new List<string> { FirstPositionName };

			if (AddressCnt > 1)
			{
				var lastIndDot = FirstPositionName.LastIndexOf(".", StringComparison.Ordinal);
				if (lastIndDot > 0)
				{
					var pref = FirstPositionName.Substring(0, lastIndDot + 1);
					if (int.TryParse(FirstPositionName.Substring(lastIndDot + 1), out var posNum))
						for (int i = 1; i < AddressCnt; i++)
						{
							poss.Add(pref + (posNum + i));
						}
				}
			}
			return poss;
		}

		/// <summary>
		/// A non-empty argument overwrites FirstPositionName before the list is rebuilt. With
		/// "2.5", "2.6", "2.7" the result is "2.5..7": only the text after the last dot of the last
		/// name is appended.
		/// </summary>
		public override string ModelPositName(string positionName = "")
		{
			if (positionName != string.Empty) FirstPositionName = positionName;

			string retVal = "";
			if (PositionNames().Count == 1) retVal = PositionNames().First();
			else
			{
				var posNum = "";
				var temp = PositionNames().Last();
				var lastInd = temp.LastIndexOf(".", StringComparison.Ordinal);
				posNum = temp.Substring(lastInd + 1);
				retVal = PositionNames().First() + ".." + posNum;
			}

			return retVal;
		}

		public override void SetPositName(string newPositName, bool isChangeImagePosName = true, Database db = null)
		{
			base.SetPositName(newPositName, isChangeImagePosName, db);
			// The base class renames this item first. Each image mate that is a BaseNamedEquipment
			// is then renamed with isChangeImagePosName false, so the mates do not pass the name
			// back again.
			if (HasImage & isChangeImagePosName && ImageMate.Any())
			{
				foreach (var image in ImageMate)
				{
					(image as BaseNamedEquipment)?.SetPositName(newPositName, false, db);
				}
			}
		}

		/// установка по умолчанию (только для АУЗ)
		public void SetDefaultPositName(bool isChangeImagePosName = true)
		{
			var newPositName = GetDefaultPositName();
			// An empty default, which every non-address item gets, leaves the current name
			// unchanged.
			if (newPositName != string.Empty) SetPositName(newPositName, isChangeImagePosName);
		}

		/// определение ПО по умолчанию (только для АУЗ)
		public virtual string GetDefaultPositName()
		{
			string retVal = string.Empty;
			if (IsAddress)
			{
				// The template includes PositionText only when the first position name already
				// contains that text.
				if (PositionNames().First().Contains(PositionText))
					retVal = "x" + PositionText + "y.z";
				else
				{
					retVal = "x.y.z";
				}
			}

			return retVal;
		}

		public override void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
		{
			// An image copy makes sure this item has an image id, taking one from GetFirstFreeName
			// against the ImageId values in the store and saving it. The new record shares that
			// ImageId and gets null copyGroupId and location. ClearLsOnPorts runs on the new
			// handle, and the method returns without renaming the copy.
			if (isImageCopy)
			{
				if (!HasImage)
				{
					var imageIds = GenXmlHelper.GetAttrListTag(DbSourseFilePath, "EquipmentList", "Equipment", "ImageId");
					ImageId = utils.Utils.GetFirstFreeName(10000, imageIds);
					UpdateInDb("ImageId", ImageId);
				}

				GenXmlHelper.CopyItemInDb(Handle, newItemHandle,
					new List<KeyValuePair<string, string>>
					{
						new KeyValuePair<string, string>("ImageId", ImageId),
						new KeyValuePair<string, string>("copyGroupId", null),
						new KeyValuePair<string, string>("location", null)
					}, DbSourseFilePath);
				GenXmlHelper.ClearLsOnPorts(new List<string> { newItemHandle }, DbSourseFilePath);
				return;
			}

			string telepId = "";
			string imageId = null;
			// This name is computed before the floor-copy branch, which may replace it with a name
			// shared by an image group.
			string positName = GetCopyPositName(out telepId);

			if (isFloorCopy)
			{
				if (CopyGroupId == string.Empty)
				{
					var copyGroupIdsEqp = GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "copyGroupId");
					var copyGroupIdsFit = GenXmlHelper.GetAttrListTag(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "copyGroupId");
					// Used copy-group ids are read from both the equipment and the fittings files,
					// so the new id is checked against both. It is saved on this item so that
					// later copies reuse it.
					CopyGroupId = utils.Utils.GetFirstFreeName(10000, copyGroupIdsEqp.Concat(copyGroupIdsFit).ToList());
					UpdateInDb("copyGroupId", CopyGroupId);
				}

				foreach (var imgMap in TypicalFloorsData.ImageEquipDict)
				{
					// The first item of an image group to be copied records its name. Later items
					// of the same group take that recorded name, so all copies in one image group
					// share it.
					if (imgMap.Value.Contains(Handle))
					{
						imageId = imgMap.Key;
						if (!TypicalFloorsData.ImageEquipPosNames.ContainsKey(imageId))
						{
							TypicalFloorsData.ImageEquipPosNames.Add(imageId, positName);
							break;
						}

						positName = TypicalFloorsData.ImageEquipPosNames[imageId];
						break;
					}
				}

				foreach (var mrkMap in TypicalFloorsData.MrkEquipDict)
				{
					// There is no break here, so if several keys list this handle, the last one
					// wins.
					if (mrkMap.Value.Contains(Handle)) telepId = mrkMap.Key;
				}
			}


			// imageId stays null unless a floor copy matched an image group. The id attribute is
			// set only for IEquipTelep items.
			var optionalDatum = new List<KeyValuePair<string, string>>
			{
				new KeyValuePair<string, string>("ImageId", imageId),
				new KeyValuePair<string, string>("copyGroupId", isFloorCopy ? CopyGroupId : null),
				new KeyValuePair<string, string>("location",
					isFloorCopy ? TypicalFloorsData.CurTypicalFloor.Location.ToString() : null),
				new KeyValuePair<string, string>("id", this is IEquipTelep ? telepId : null)
			};

			// After the record is copied, the new item is read back by handle and given positName
			// without changing image names.
			GenXmlHelper.CopyItemInDb(Handle, newItemHandle, optionalDatum, DbSourseFilePath);
			if (this is IEquipTelep)
			{
				foreach (var lsName in ConnectedLsNames)
				{
					// Connected line names are added to the global copy list, skipping names that
					// are already there.
					if (!GlobalNames.CopyLsNames.Contains(lsName)) GlobalNames.CopyLsNames.Add(lsName);
				}
			}

			(GenXmlHelper.GetItemByHandle(newItemHandle, DbSourseFilePath, false, false) as BaseNamedEquipment)
				?.SetPositName(positName, false);
		}

		public virtual string GetCopyPositName(out string telepId, List<string> busyPositNames = null)
		{
			string retVal = string.Empty;
			telepId = "";
			if (IsAddress)
			{
				// Address items always get the default template and never touch the busy list or
				// telepId.
				return GetDefaultPositName();
			}

			// занятые номера ПЛ
			List<string> busyPositNums = null;
			// Caller-supplied busy names take precedence over the positName values read from the
			// store.
			busyPositNums = busyPositNames ?? GenXmlHelper.GetAttrListTag(DbSourseFilePath, "EquipmentList", "Equipment", "positName");

			bool isCheck = true;
			var telpName = string.Empty;
			// This branch applies only to no-address items during a floor copy when the current
			// floor has a non-blank prefix or a non-empty suffix.
			if (PositType == PositionTypes.NOADDRESS && TypicalFloorsData.IsFloorCopy)
			{
				var noadrPref = TypicalFloorsData.CurTypicalFloor.NoaddressPosNamePrefix;
				var noadrSuf = TypicalFloorsData.CurTypicalFloor.NoaddressPosNameSufix;
				if (noadrPref.Trim() != string.Empty || noadrSuf != string.Empty)
				{
					if (TypicalFloorsData.BaseFloorLastNum != null && TypicalFloorsData.IsSetUserMaskBaseFloor)
					{
						var telpNameBase = TypicalFloorsData.BaseTypicalFloor.GetNoAddressPositName(PositionText,
							TypicalFloorsData.BaseFloorLastNum.Get(UgoName));
						if (telpNameBase != FirstPositionName && !busyPositNums.Contains(telpNameBase))
						{
							// This renames the source item itself, not the copy, to its base-floor
							// name when that name differs and is free.
							SetPositName(telpNameBase);
						}
					}
					telpName = TypicalFloorsData.CurTypicalFloor.GetNoAddressPositName(PositionText,
						TypicalFloorsData.CurFloorLastNum.Get(UgoName));
					
					if (!busyPositNums.Contains(telpName))
					{
						return telpName;
					}
					// The floor name is taken, so the code falls back to a generic free name and
					// logs both names below.
					isCheck = false;
				}
			}

			// GetFirstFreeName is called with limit 500000, the busy names, and the prefix that
			// PrefixPosName extracts from the first position name.
			retVal = utils.Utils.GetFirstFreeName(500000, busyPositNums, PositionNames().First().PrefixPosName());
			if (!isCheck)
			{
				ErrorInfo.Add($"ПО {telpName} занято, устройству на {TypicalFloorsData.CurTypicalFloor.Location.FloorNum} этаже было назначено ПО {retVal}");
			}

			return retVal;
		}
	}
}
