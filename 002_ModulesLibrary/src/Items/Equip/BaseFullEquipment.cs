/*
 * Equipment with mounting and cabling heights that computes vertical cable length, builds a markup
 * tooltip, and keeps the XML databases in step when it is copied or deleted. Copy runs the base
 * copy first. On floor copies it then rewrites the new item's port line names from
 * TypicalFloorsData, and on plain copies it records the new object id. Delete first cleans up
 * image mates and a Modbus master's address count, then calls the base delete, then detaches every
 * line that names this item as its main equipment.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using ModulesLibrary.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ModulesLibrary.Items.Equip
{
   public class BaseFullEquipment : BaseNamedEquipment, Interfaces.IPortConnectible
   {
      public List<string> MasterLsTypes { get; set; }
      public double CablingHeight { get; set; }
      public double MountingHeight { get; set; }
      public string CeilingHeightIndex { get; set; }
      public BaseFullEquipment(string positionText, string positionName, string handle, string positType, string dwgId,
     string name, string brand, string manufacturer, double cablingHeight, double mountingHeight, int addressCnt, string imageId,
      string article, string copyGroupId, string location, string ugoName, string masterLsTypes, string ceilingHeightIndex, bool isNoCabConnectible) :
     base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer, addressCnt, imageId, article, copyGroupId, location, ugoName, isNoCabConnectible)
      {
         this.CeilingHeightIndex = ceilingHeightIndex;
         this.CablingHeight = cablingHeight;
         this.MountingHeight = mountingHeight;
         // The text is split on ';'. An empty string gives one empty entry, and null throws.
         this.MasterLsTypes = masterLsTypes.Split(';').ToList();
      }
      /// <summary>
      /// Длина вертикального участка кабеля
      /// </summary>
      public double VertLength
      {
         get
         {
            // The difference is taken as an absolute value, so either height may be larger:
            // mounting 2.5 and cabling 3.0 give 0.5.
            return Math.Abs(MountingHeight - CablingHeight);
         }
      }
      /// <summary>
      /// Получить длину всех вертикальных линий связи
      /// </summary>
      /// <param name="isAccurateCalc"></param>
      /// <returns></returns>
      public double GetAllVertialCabLength(List<LsSegment> lsSegments, bool isAccurateCalc)
      {
         // Accurate mode counts one vertical run per connected segment found in lsSegments.
         // Otherwise two runs are assumed, so a VertLength of 0.5 gives 1.0.
         double result = VertLength;
         if (isAccurateCalc == true)
         {
            // The list is stored in FilterSegments before ConnectedLsSegments is read. Intersect
            // drops duplicates, so 3 distinct shared segments with a VertLength of 0.5 give 1.5.
            FilterSegments = lsSegments;
            int countConnectedVertLs = ConnectedLsSegments.Intersect(FilterSegments).Count();
            result *= countConnectedVertLs;
         }
         else
         {
            result *= 2;
         }
         return result;
      }

      public override string ToolTipDescription(bool isShowNote = true)
      {
         string cellingHeightAsStr = string.Empty;
         if (CeilingHeightIndex != string.Empty)
         {
            // The ceiling height is shown only if some prefix list in CellingHeightDict has an
            // entry that starts UgoName.
            List<string> matchedPrefixes = GlobalData.CellingHeightDict.Keys.FirstOrDefault(ugoPrefixes => ugoPrefixes.Any(x => UgoName.StartsWith(x)));
            if (matchedPrefixes != null)
            {
               // CeilingHeightIndex is 1-based text, so "2" picks element [1]. Non-numeric text
               // throws FormatException, and an index past the list end throws.
               cellingHeightAsStr = GlobalData.CellingHeightDict[matchedPrefixes][(int.Parse(CeilingHeightIndex) - 1)];
            }
         }
         // Heights appear unless IsNoCabConnectible is set. The numbering note appears only when
         // isShowNote is true and PositType is ADDRESS.
         return "<Bold>Оборудование</Bold>" + "<LineBreak/>" +
            "<Underline>Наименование:</Underline> " + Name + "<LineBreak/>" +
            "<Underline>Марка:</Underline> " + Brand + "<LineBreak/>" +
            "<Underline>Производитель:</Underline> " + Manufacturer + (!IsNoCabConnectible ? ("<LineBreak/>" +
            "<Underline>Высота установки:</Underline> " + MountingHeight + " м." + "<LineBreak/>" +
            "<Underline>Высота прокладки кабеля:</Underline> " + CablingHeight + " м.") : (string.Empty)) +
            (cellingHeightAsStr != string.Empty ? "<LineBreak/>" + "<Underline>Высота помещения:</Underline> " + cellingHeightAsStr : (string.Empty)) +
            ((isShowNote == true) && (PositType == PositionTypes.ADDRESS) ? ("<LineBreak/>" + "<Underline>Примечание:</Underline> " +
            "x" + PositionText + "y.z, где " +
            " x - номер приёмно-контрольного прибора," +
            " y - номер адресой линии связи," +
            " z - порядковый номер устройства") : (string.Empty));
      }
      /// <summary>
      /// Метод,вызываемый при копировании,для перегрузки
      /// </summary>
      /// <param name="isImageCopy"></param>
      /// <param name="isFloorCopy"></param>
      public override void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
      {
         // The base copy runs first. The database updates below target the new item through
         // newItemHandle, wrapped in a BaseItemDb whose other fields are empty.
         base.Copy(isImageCopy, isFloorCopy, newItemHandle);

         if (isFloorCopy == true && ConnectedLsNames.Any())
         {
            // Distinct line names with no entry in NewLsInfoDict are passed to
            // ChangeLsOnEquipPorts with an empty name. The rest are mapped from each key to the
            // new line's Name.
            List<string> commonLsNames = ConnectedLsNames.Distinct().Where(x => !TypicalFloorsData.NewLsInfoDict.Keys.Contains(x)).ToList();
            if (commonLsNames.Any())
            {
               GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, string.Empty, commonLsNames, new List<BaseItemDb>() { new BaseItemDb(newItemHandle, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) });
            }
            GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, TypicalFloorsData.NewLsInfoDict.ToDictionary(x => x.Key, y => y.Value.Name), new List<BaseItemDb>() { new BaseItemDb(newItemHandle, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) });
         }
         // Only plain copies are recorded in InsertEquipObjectIds: neither image nor floor copies,
         // with segment copying off, and with a handle that resolves to an ObjectId.
         if (!isImageCopy && !isFloorCopy && !GlobalNames.IsCopySegments && newItemHandle.IsHandleValid(out ObjectId newObjId, null, true))
         {
            AcDbHelper.InsertEquipObjectIds.Add(newObjId);
         }
      }

      public override void Delete()
      {
         if (HasImage && ImageMate.Any())
         {
            // When there is exactly one image mate, its ImageId attribute is removed from the
            // equipment XML.
            if (ImageMate.Count == 1)
            {
               GenXmlHelper.RemoveAttribute(DbSourseFilePath, new KeyValuePair<string, string>(XmlNames.AttrHandle, ImageMate.First().Handle), XmlNames.AttrImageId, XmlNames.TagEquipmentParent, XmlNames.TagEquipment);
            }
            if (IsAddress == true)
            {
               // For address equipment, each watch-group port that supports address lines is
               // checked. If that port's line has a non-empty handleMainEqip, every image mate
               // resets its position name.
               foreach (Port port in GetPorts(true).Where(x => x.SupportedLsTypes.Contains(LsTypes.Address)))
               {
                  string masterEquipKey = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.LsDbFilePath, new KeyValuePair<string, string>(XmlNames.AttrLsName, port.ConnectedLsName), XmlNames.AttrHandleMainEquip, XmlNames.TagLsParent, XmlNames.TagLs);
                  if (masterEquipKey != string.Empty)
                  {
                     foreach (BaseItemDb item in ImageMate)
                     {
                        (item as BaseNamedEquipment)?.SetDefaultPositName(false);
                     }
                  }
               }
            }
         }
         if (IsAkpSlave == true)
         {
            // A slave finds its Modbus RTU segment, reads that line and takes the first Akp among
            // its address equipment. The Akp's AddressCnt drops by this item's count, for example
            // 10 − 2 = 8, and its position name is rebuilt.
            LsSegment masterLsSegm = ConnectedLsSegments.FirstOrDefault(x => x.LsType == LsTypes.InterfaceModbusRtu);
            if (masterLsSegm != null)
            {
               Akp masterEqip = GenXmlHelper.Read(masterLsSegm.LsName, true, true).GetEquipments(PositionTypes.ADDRESS, false).OfType<Akp>().FirstOrDefault();
               if (masterEqip != null)
               {
                  masterEqip.AddressCnt -= AddressCnt;
                  masterEqip.UpdatePosName();
               }
            }
         }
         // The base delete runs after the steps above, which read this item's ports and segments,
         // and before the cleanup of lines it leads.
         base.Delete();

         if (this.MasterLsTypes.Count > 0)
         {
            // Every line whose handleMainEqip equals this Handle has that attribute cleared.
            List<string> ownerLsNames = GenXmlHelper.GetAttrListTagByKey(GlobalNames.LsDbFilePath, XmlNames.TagLsParent, XmlNames.TagLs, new KeyValuePair<string, string>(XmlNames.AttrHandleMainEquip, Handle), XmlNames.AttrLsName, false);
            if (ownerLsNames.Any())
            {
               foreach (string ownerLsName in ownerLsNames)
               {
                  Ls lsMain = GenXmlHelper.Read(ownerLsName, true, true);
                  lsMain.UpdateInDb(XmlNames.AttrHandleMainEquip, string.Empty, false);
                  // For an Als line, its equipment gets default position names and the line takes
                  // a free name, replacing its entry in EraseLsNames. It also gets a temporary
                  // user name, and its equipment ports are updated with the free and the old line
                  // names.
                  if (lsMain is Als als)
                  {
                     List<BaseItemDb> ownerLsEquips = als.GetEquipments(als.Type, false);
                     ownerLsEquips.OfType<BaseFullEquipment>().SetDefaultPositNames(true);
                     string oldName = Ls.GetFreeName(als.Type, null, string.Empty, false);
                     if (GlobalNames.EraseLsNames.Contains(als.Name))
                     {
                        GlobalNames.EraseLsNames.Replace(als.Name, oldName);
                     }
                     string tmpName = Ls.GetFreeName(als.Type, null, string.Empty, true);
                     GenXmlHelper.ChangeLsOnEquipPorts(DbSourseFilePath, oldName, ownerLsName, ownerLsEquips);
                     if (UserOptions.IsAutoUpdateLead == true)
                     {
                        // Except adds only cable lines that are not already queued in
                        // ChangedCabLines.
                        GenLsHelper.ChangedCabLines.AddRange(als.Segments.Select(x => x.Line).Except(GenLsHelper.ChangedCabLines));
                     }
                     als.UpdateInDb(new Dictionary<string, string>() { { XmlNames.AttrUserLsName, tmpName }, { XmlNames.AttrLsName, oldName } }, false);
                  }
               }
            }
         }

      }
   }
}
