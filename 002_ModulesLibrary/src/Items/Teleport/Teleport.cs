using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Exception = Autodesk.AutoCAD.Runtime.Exception;

namespace ModulesLibrary.Items.Teleport
{
   /// <summary>
   /// Класс для работы с телепортами
   /// </summary>
   public class Teleport : BaseItemDb, ITeleport, IConnectible
   {
      /// <summary>
      /// Built lazily on first read and never cleared, including by Reset, so group membership
      /// changes after that are not seen.
      /// </summary>
      private List<BaseItemDb> _groupmate = null;
      private List<Point3d> _connectionPoints;
      private List<LsSegment> _connectedLsSegments;

      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="handle">Хэндл телепорта</param>
      /// <param name="dwgId">Id чертежа, в котором находится телепорт</param>
      /// <param name="name">Имя телепорта</param>
      /// <param name="distance">Расстояние по высоте</param>
      /// <param name="teleportId">Id телепорта</param>
      /// <param name="brand">Бренд телепорта</param>
      /// <param name="positionText">Текст поля 'Позиция' у УГО телепорта</param>
      /// <param name="copyGroupId">Id группы копирования. Все телепорты одной группы копируются как 1</param>
      public Teleport(string handle, string dwgId, string name, double distance,
         string teleportId, string brand,
         string positionText, string copyGroupId, string ugoName, string article)
         : base(handle, dwgId, name, positionText, ugoName, article)
      {
         Brand = brand;
         Article = article;
         TelepId = teleportId;
         Distance = distance;
         IsWatched = false;
         DbSourseFilePath = GlobalNames.FittingsDbFilePath;
         CopyGroupId = copyGroupId;
         // The sentinel floor -100 marks the "outside the building" default location.
         this.Location = new BuildingLocation("Вне здания", "", -100);
         PrevTeleportInsPoint = new Point3d();
      }


      /// <summary>
      /// Расстояние по высоте
      /// </summary>
      public double Distance { get; set; }

      /// <summary>
      /// Порядковый номер телепорта по данному пути
      /// </summary>
      public int SelectionIndex { get; set; }

      /// <summary>
      /// Показавался ли объект как выбираемый
      /// </summary>
      public bool IsWatched { get; set; }

      /// <summary>
      /// Id телепорта
      /// </summary>
      public string TelepId { get; set; }

      /// <summary>
      /// Бренд телепорта
      /// </summary>
      public string Brand { get; set; }

      /// <summary>
      /// Id группы копирования. Все телепорты одной группы копируются как 1
      /// </summary>
      public string CopyGroupId { get; set; }

      /// <summary>
      /// Предыдущее положение телепорта
      /// </summary>
      public Point3d PrevTeleportInsPoint { get; set; }

      /// <summary>
      /// Расположение телепорта относительно зданий
      /// </summary>
      public BuildingLocation Location { get; set; }

      /// <summary>
      /// Копировать телепорт
      /// </summary>
      /// <param name="isImageCopy">Является ли копирование изображений одного разрыва в несколько других</param>
      /// <param name="isFloorCopy">Копируется ли телепорт на этаже</param>
      public override void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
      {
         // если это не копирование изображений
         if (!isImageCopy)
         {
            List<KeyValuePair<string, string>> addAtrrValuesList;
            // если телепорт равен Riser
            if (this is Riser)
            {
               addAtrrValuesList = new List<KeyValuePair<string, string>>();

               if (isFloorCopy)
               {
                  // задать расстояние равным новым значениям
                  var floorCnt = TypicalFloorsData.CurTypicalFloor.Location.FloorNum - TypicalFloorsData.BaseTypicalFloor.Location.FloorNum;
                  // The riser moves by whole storeys: base distance 3.0, floors 1 to 4 with height
                  // 3.0 gives 3.0 + 3 * 3.0 = 12.0.
                  var newDistanse = Distance + (floorCnt * TypicalFloorsData.BaseTypicalFloor.Height);

                  // Invariant culture keeps a dot as decimal separator in the XML whatever the
                  // system locale.
                  addAtrrValuesList.Add(new KeyValuePair<string, string>("distance", newDistanse.ToString(CultureInfo.InvariantCulture)));
               }

               GenXmlHelper.CopyItemInDb(
                                Handle,
                                newItemHandle,
                                addAtrrValuesList,
                                DbSourseFilePath);
            }
            else
            {
               // если телепорт является AreaTeleport, не является рамкой и копируется на этаже
               var isBorder = false;
               // Only Cupboard and Unit are checked, so any other AreaTeleport counts as
               // non-border here.
               if (this is Cupboard cupbrd)
               {
                  isBorder = cupbrd.IsBorder;
               }
               else if (this is Unit unit)
               {
                  isBorder = unit.IsBorder;
               }

               if (this is AreaTeleport && !isBorder && isFloorCopy && CopyGroupId == string.Empty)
               {
                  // создать id copyGroupId
                  var busyGroupId = GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "copyGroupId");
                  var busyGroupIdFitt = GenXmlHelper.GetAttrListTag(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "copyGroupId");
                  // The copy group id must be unique across both the equipment and fittings
                  // databases, so taken ids from both are merged.
                  this.CopyGroupId = utils.Utils.GetFirstFreeName(10000, busyGroupId.Concat(busyGroupIdFitt).ToList());
                  // задать copyGroupId
                  UpdateInDb("copyGroupId", CopyGroupId);
               }

               // получить имя телепорта, если его нет то задать имя и вернуть его
               var telepId = string.Empty;
               // если нет в словаре такого id
               if (!GlobalNames.NewTelepIds.ContainsKey(TelepId))
                  GlobalNames.NewTelepIds.Add(TelepId, GetNextFreeTelepId());

               // если это не копирование на этаж
               if (!isFloorCopy)
                  // если есть в словаре такой id
                  if (GlobalNames.TelepIdCopyCount.ContainsKey(TelepId))
                     // если счётчик не достиг предела
                     if (GlobalNames.TelepIdCopyCount[TelepId].ActualCount > GlobalNames.TelepIdCopyCount[TelepId].CurrentCount)
                        // увеличить счетчик
                        GlobalNames.TelepIdCopyCount[TelepId].CurrentCount += 1;
                     // иначе, 
                     else
                     {
                        // задать телепорту новый id
                        GlobalNames.NewTelepIds[TelepId] = GetNextFreeTelepId();
                        // сбросить счётчик в 1
                        GlobalNames.TelepIdCopyCount[TelepId].CurrentCount = 1;
                     }

               // получить id телепорта
               telepId = GlobalNames.NewTelepIds[TelepId];

               addAtrrValuesList = new List<KeyValuePair<string, string>>
                {
                   // задать id телепорту
                   new KeyValuePair<string, string>("id", telepId),
                   // задать расстояние равным новым значениям
                   new KeyValuePair<string, string>("distance", (this is Break)
                      ? Distance.ToString(CultureInfo.InvariantCulture)
                      : null),
                   // задать copyGroupId
                   new KeyValuePair<string, string>("copyGroupId", (isFloorCopy && !(this is Break) && CopyGroupId != string.Empty) ? CopyGroupId : null),
                   // задать imageId
                   new KeyValuePair<string, string>("ImageId", null)
                };

               GenXmlHelper.CopyItemInDb(
                                Handle,
                                newItemHandle,
                                addAtrrValuesList,
                                DbSourseFilePath);

               (GenXmlHelper.GetItemByHandle(newItemHandle, DbSourseFilePath) as Teleport)?.SetPositName(telepId);
            }
         }
      }

      public virtual List<BaseItemDb> Groupmate
      {
         get
         {
            if (_groupmate == null)
            {
               _groupmate = new List<BaseItemDb>();

               // Получить все Id совпадающие с id данного телепорта
               var tlpHandles = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList", "Equipment", new KeyValuePair<string, string>("id", TelepId), "handle");

               // Если все хорошо
               if (tlpHandles.Count() > 1)
               {
                  // Удалить свой хэндл
                  tlpHandles.Remove(this.Handle);
                  // Перебрать все хэндлы
                  foreach (var tlpHandle in tlpHandles)
                  {
                     // Полилиния или блок
                     var redundantTeleport = GenXmlHelper.GetItemByHandle(tlpHandle, DbSourseFilePath);

                     if (redundantTeleport != null)
                        if (redundantTeleport.GetType() == this.GetType())
                           _groupmate.Add(redundantTeleport);
                  }
               }
            }
            return _groupmate;
         }
      }



      /// <summary>
      /// Описание для ToolTip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         string desciption = "";

         // получить все кабели
         List<LsSegment> connectedLsSegments = new List<LsSegment>();
         // на всех телепортах
         foreach (var tlp in Groupmate.Concat(new List<BaseItemDb> { this }).OfType<ITeleport>())
            // добавить каждый сегмент
            foreach (var lsSegm in tlp.ConnectedLsSegments)
               // если сегмент уникален
               if (connectedLsSegments.Count(x => x.LsName == lsSegm.LsName) == 0)
                  // добавить сегмент
                  connectedLsSegments.Add(lsSegm);

         if (connectedLsSegments.Count > 0)
         {
            desciption += "<LineBreak/><Bold>Кабели</Bold>";
            foreach (var lsSegm in connectedLsSegments.SortByTypeAndSystemLsNum())
               desciption += lsSegm.ToolTipDescription();
         }
         return desciption;
      }

      public override string ModelPositName(string positionName = "") => positionName != "" ? positionName : TelepId;

      /// <summary>
      /// Точки подключения телепорта к кабелям
      /// </summary>
      public virtual List<Point3d> ConnectionPoints(List<Point3d> additionalPoints = null)
      {
         if (_connectionPoints == null)
         {
            // как подключается телепорт
            _connectionPoints = new List<Point3d> { InsertPoint };
         }

         return _connectionPoints;
      }
      public virtual List<LsSegment> ConnectedLsSegments
      {
         get
         {
            if (_connectedLsSegments == null)
            {
               // Point teleports connect only at their insertion point, filtered by
               // FilterSegments.
               _connectedLsSegments = AcDbHelper.GetLsSegmentInPoint(DwgId, InsertPoint, FilterSegments);
            }
            return _connectedLsSegments;
         }
      }

      /// <summary>
      /// Сброс подключений стояка к кабелям
      /// </summary>
      public virtual void Reset()
      {
         _connectionPoints = null;
         _connectedLsSegments = null;
         IsWatched = false;
         PrevTeleportInsPoint = new Point3d();
      }


      /// <summary>
      /// Удалить телепорт (всю группу)
      /// </summary>
      public override void Delete()
      {
         var connectedLsSegments = ConnectedLsSegments;
         if (connectedLsSegments.Any())
         {
            List<LsSegment> lsGroupmatedSegm = new List<LsSegment>();
            if (!(this is Riser) && Groupmate.Any())
            {
               var lsSegmets = GenXmlHelper.GetLsList(null, true, true, null, Groupmate.Select(x => x.DwgId).ToList()).SelectMany(x => x.Segments).ToList();
               foreach (var tlp in Groupmate.OfType<ITeleport>())
               {
                  // Each groupmate's filter is narrowed to segments from its own drawing before
                  // its connections are read.
                  tlp.FilterSegments = lsSegmets.Where(x => x.DwgId == tlp.DwgId).ToList();
                  lsGroupmatedSegm.AddRange(tlp.ConnectedLsSegments);
               }
            }

            var connLsSegmNames = connectedLsSegments.Select(x => x.LsName);
            // получить имена 

            var LsSegmsToEarase = this is Riser
                        ? connLsSegmNames.Distinct()
                        : lsGroupmatedSegm.Select(x => x.LsName).Intersect(connLsSegmNames).Distinct();
            GlobalNames.EraseLsNames.AddRange(LsSegmsToEarase);
         }
         // Cable names are collected before the base delete removes this record from the database.
         base.Delete();
      }

      /// <summary>
      /// Получить свободный Id в диапозоне 1 - 10000
      /// </summary>
      /// <param name="busyTelepId">Список недоступных Id</param>
      public string GetNextFreeTelepId(List<string> busyTelepId = null)
      {
         // получить занятые Id из базы данных
         var busyEquipId = GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "id");
         var busyTelepIdXml = GenXmlHelper.GetAttrListTag(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "id");

         // создать список занятых Id
         var busyTelepIds = new List<string>();
         busyTelepIds = busyEquipId.Concat(busyTelepIdXml).ToList();
         // если переданный список не пустой
         if (busyTelepId != null)
            // добавить все Id переданного списка
            busyTelepIds = busyTelepIds.Concat(busyTelepId).ToList();

         // получить свободный Id
         return utils.Utils.GetFirstFreeName(10000, busyTelepIds, PositionText);
      }
   }

   public class TeleportInfo
   {
      public Point3d InsertPoint { get; set; }
      public string DwgId { get; set; }
      public double DistBetweenRisers { get; set; }

      public TeleportInfo(Point3d insertPoint, string dwgId, double distBetweenRisers)
      {
         InsertPoint = insertPoint;
         DwgId = dwgId;
         DistBetweenRisers = distBetweenRisers;
      }
   }
}
