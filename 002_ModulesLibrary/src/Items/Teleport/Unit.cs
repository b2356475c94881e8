using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.utils;
using System.Linq;

namespace ModulesLibrary.Items.Teleport
{
   /// <summary>
   /// Телепорт, представляющий собой узел
   /// </summary>
   public class Unit : AreaTeleport
   {
      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="handle">Хэндл полилинии</param>
      /// <param name="dwgId">Id чертежа, в котором находится узел</param>
      /// <param name="name">Имя узла</param>
      /// <param name="breakId">Id разрыва, к которому принадлежит узел</param>
      /// <param name="brand">Бренд узла</param>
      /// <param name="isBorder">Является ли узел рамкой</param>
      /// <param name="positionText">Текст подписи к УГО узла</param>
      /// <param name="copyGroupId">Id группы копирования</param>
      public Unit(string handle, string dwgId, string name,
         string breakId, string brand, bool isBorder,
         string positionText, string copyGroupId, string ugoName, string article)
         : base(handle, dwgId, (name == string.Empty) ? "узел" : name,
              breakId, brand, isBorder, positionText, copyGroupId, ugoName, article)
      { }

      /// <summary>
      /// Описание для ToolTip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         return string.Concat("<Bold>Узел</Bold><LineBreak/>" + "<Underline>Наименование:</Underline> " + TelepId, base.ToolTipDescription(isShowNote));
      }

      /// <summary>
      /// Unlike Cupboard, every Unit is renamed this way whether or not it is a border.
      /// </summary>
      public override void SetPositName(string newPositName, bool isChangeImagePosName = true, Database db = null)
      {
         // задать название телепорту
         UpdateInDb("id", newPositName, false);
         // получить id телепорта
         var tlpDb = db ?? HostApplicationServices.WorkingDatabase;
         if (MyExtensions.IsHandleValid(Handle, out ObjectId tlpId, tlpDb, true))
         {
            // обновить имя в чертеже
            AcDbHelper.TelepNamesToUpdate.Add(tlpId, newPositName);
         };
      }
   }
}
