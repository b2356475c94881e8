using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System.Linq;

namespace ModulesLibrary.Items.Teleport
{
   /// <summary>
   /// Телепорт, представляющий собой сборный шкаф
   /// </summary>
   public class Cupboard : AreaTeleport
   {
      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="handle">Хэндл полилинии</param>
      /// <param name="dwgId">Id чертежа, в котором находится сборный шкаф</param>
      /// <param name="name">Имя сборного шкафа</param>
      /// <param name="breakId">Id разрыва, к которому принадлежит сборный шкаф</param>
      /// <param name="brand">Бренд сборного шкафа</param>
      /// <param name="isBorder">Является ли сборный шкаф рамкой</param>
      /// <param name="positionText">Текст подписи к УГО сборного шкафа</param>
      /// <param name="copyGroupId">Id группы копирования</param>
      public Cupboard(string handle, string dwgId, string name,
         string breakId, string brand, bool isBorder,
         string positionText, string copyGroupId, string ugoName,
         string article)
         : base(handle, dwgId, (name == string.Empty) ? "шкаф сборный" : name,
              breakId, brand, isBorder, positionText, copyGroupId, ugoName, article)
      {
         // Cupboards are stored in the equipment database, not the fittings database the Teleport
         // constructor sets, so this assignment has to come after the base constructor.
         DbSourseFilePath = GlobalNames.EquipDbFilePath;
      }

      /// <summary>
      /// Описание для ToolTip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         return string.Concat("<Bold>Сборный шкаф</Bold><LineBreak/>" + "<Underline>Наименование:</Underline> " + TelepId, base.ToolTipDescription(isShowNote));
      }

      /// <summary>
      /// A border cupboard renames only itself and its label; non-border cupboards go through the
      /// base renaming.
      /// </summary>
      public override void SetPositName(string newPositName, bool isChangeImagePosName = true, Database db = null)
      {
         // если это рамка
         if (IsBorder)
         {
            // задать название телепорту
            UpdateInDb("id", newPositName, false);
            // получить id телепорта
            var tlpDb = db ?? HostApplicationServices.WorkingDatabase;
            // The drawing label is queued only when the handle resolves in the given or working
            // database; the database record is updated either way.
            if (MyExtensions.IsHandleValid(Handle, out ObjectId tlpId, tlpDb, true))
            {
               // обновить имя в чертеже
               AcDbHelper.TelepNamesToUpdate.Add(tlpId, newPositName);
            };
         }
         else
            // иначе, вызвать базовую реализации метода
            base.SetPositName(newPositName, isChangeImagePosName, db);
      }
   }
}
