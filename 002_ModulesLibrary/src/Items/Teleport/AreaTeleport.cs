using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;
using ModulesLibrary.LsItems;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModulesLibrary.Items.Teleport
{
   /// <summary>
   /// Телепорт, представляющий собой область, имеющий 1 или несколько точек для подключения СС
   /// </summary>
   public class AreaTeleport : Teleport
   {
      // Подключенные кабели
      List<LsSegment> _connectedLsSegments;

      // можно ли к нему подключать СС
      public bool IsBorder { get; set; }
      /// <summary>
      /// Cached connection points; null means not yet computed, and Reset clears it so the next
      /// ConnectionPoints call rebuilds it.
      /// </summary>
      List<Point3d> _connectionPoints;

      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="handle">Хэндл полилинии</param>
      /// <param name="dwgId">Id чертежа, в котором находится телепорт</param>
      /// <param name="name">Имя телепорта</param>
      /// <param name="breakId">Id разрыва, к которому принадлежит телепорт</param>
      /// <param name="brand">Бренд телепорта</param>
      /// <param name="isBorder">Является ли телепорт рамкой</param>
      /// <param name="positionText">Текст подписи к УГО телепорта</param>
      /// <param name="copyGroupId">Id группы копирования. Все телепорты одной группы копируются как 1</param>
      /// <param name="ugoName">Имя блока УГО</param>
      public AreaTeleport(string handle, string dwgId, string name, string breakId, string brand, bool isBorder,
         string positionText, string copyGroupId, string ugoName, string article)
         : base(handle, dwgId, name, 0, breakId, brand, positionText, copyGroupId, ugoName, article)
      {
         IsBorder = isBorder;
      }

      /// <summary>
      /// Копировать телепорт
      /// </summary>
      /// <param name="isImageCopy">Является ли копирование изображений одного разрыва в несколько других</param>
      /// <param name="isFloorCopy">Копируется ли телепорт на этаже</param>
      public override void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
      {
         if (isImageCopy)
         {
            // установить телепорту тот же id что и родительскому телепорту
            GenXmlHelper.CopyItemInDb(
               this.Handle,
               newItemHandle,
               new List<KeyValuePair<string, string>>(),
               DbSourseFilePath);
         }
         // Image copies first copy the record with an empty attribute list so the copy keeps the
         // parent's id; the base call then does nothing more for image copies.
         base.Copy(isImageCopy, isFloorCopy, newItemHandle);
      }

      public override List<LsSegment> ConnectedLsSegments
      {
         get
         {
            if (IsBorder)
            {
               List<Point3d> points;
               // For a border the segments are recomputed from the polyline intersections on every
               // read rather than cached; the intersection points are discarded here.
               _connectedLsSegments = AcDbHelper.GetAllLinesAndPointsIntersectPolyline(DwgId, Handle, out points, FilterSegments);
            }
            else
               _connectedLsSegments = base.ConnectedLsSegments;

            return _connectedLsSegments;
         }
      }

      /// <summary>
      /// Сброс подключений стояка к кабелям
      /// </summary>
      public override void Reset()
      {
         // All cached connections are dropped before the base reset so both levels recompute from
         // the drawing.
         _connectionPoints = null;
         _connectedLsSegments = null;
         IsWatched = false;
         PrevTeleportInsPoint = new Point3d();
         base.Reset();
      }

      public override List<Point3d> ConnectionPoints(List<Point3d> additionalPoints = null)
      {
         if (_connectionPoints == null)
         {
            if (IsBorder)
            {
               // The intersection points fill the cache directly, so later calls return this list
               // and ignore any additionalPoints passed then.
               AcDbHelper.GetAllLinesAndPointsIntersectPolyline(DwgId, Handle, out _connectionPoints, FilterSegments);

               // если есть дополнительные точки
               if (additionalPoints != null)
                  // пройтись по всем точкам
                  foreach (var pt in additionalPoints)
                     // если эта точка является частью прямоугольника
                     if (AcDbHelper.IsPointOnPolyline(DwgHelper.GetDwgPathById(DwgId), Handle, pt))
                        // и её нет в списке
                        if (!_connectionPoints.Contains(pt))
                           // добавить эту точку в список
                           _connectionPoints.Add(pt);
            }
            else
               _connectionPoints = base.ConnectionPoints(null);
         }
         return _connectionPoints;
      }

      /// <summary>
      /// Удалить телепорт (всю группу)
      /// </summary>
      public override void Delete()
      {
         // получить все Id группы
         var tlpIds = GenXmlHelper.GetAttrListTagByKey(DbSourseFilePath, "EquipmentList", "Equipment", new KeyValuePair<string, string>("id", TelepId), "handle");
         // удалить текущий Id
         tlpIds.Remove(this.Handle);

         // уалить данные об оборудовании в XML
         base.Delete();
         // пройти по всем Id
         foreach (var id in tlpIds)
         {
            // если еще есть телепорты с тем же id
            if (tlpIds.Count == 1 || IsBorder)
            {
               // получить телепорт по id
               var tlp = GenXmlHelper.GetItemByHandle(id, DbSourseFilePath) as AreaTeleport;
               // если объект является областью
               if (tlp != null)
               {
                  // удалить его
                  tlp.Delete();

                  // Borders are drawn as polylines and other area teleports as blocks, so each
                  // needs its own erase call.
                  if (tlp.IsBorder)
                     // УДАЛИТЬ ЕГО НА ЧЕРТЕЖЕ
                     AcDbHelper.ErasePolyline(id, DwgHelper.GetDwgPathById(tlp.DwgId));
                  else
                     AcDbHelper.EraseBlock(id);
               }
            }
         }
      }

      /// <summary>
      /// Описание для ToolTip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         string desciption = string.Empty;
         List<LsSegment> connectedLsSegments = new List<LsSegment>();
         // если это рамка
         if (IsBorder)
         {
            // A border shows only the base description, which gathers cables across the whole
            // group.
            desciption += base.ToolTipDescription(isShowNote);
         }
         else
         {
            // все телепорты включая данный, добавить подключенные к ним сегменты
            foreach (var area in Groupmate.Where(x => (x as AreaTeleport).IsBorder).Concat(new List<BaseItemDb> { this }).OfType<AreaTeleport>())
               foreach (var lsSegm in area.ConnectedLsSegments)
                  if (connectedLsSegments.Count(x => x.LsName == lsSegm.LsName) == 0)
                     connectedLsSegments.Add(lsSegm);

            if (connectedLsSegments.Count > 0)
            {
               desciption += "<LineBreak/><Bold>Кабели</Bold>";
               foreach (var lsSegm in connectedLsSegments.SortByTypeAndSystemLsNum())
                  desciption += lsSegm.ToolTipDescription();
            }
         }

         return desciption;
      }
   }
}
