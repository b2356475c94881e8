using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System.Linq;

namespace ModulesLibrary.Items.Teleport
{
   /// <summary>
   /// Телепорт, представляющий собой разрыв
   /// </summary>
   public class Break : Teleport
   {
      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="handle">Хэндл линии/блока разрыва</param>
      /// <param name="dwgId">Id чертежа, в котором находится разрыв</param>
      /// <param name="name">Имя разрыва</param>
      /// <param name="distance">Расстояние</param>
      /// <param name="riserId">Id разрыва</param>
      /// <param name="brand">Бренд разрыва</param>
      public Break(string handle, string dwgId, string name,
         double distance, string riserId,
         string brand, string article, string ugoName, string positionText)
         : base(handle, dwgId, ((name == string.Empty) ? "разрыв" : name),
              distance, riserId, brand, positionText, string.Empty, ugoName, article)
      { }

      /// <summary>
      /// Описание для ToolTip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         // Distance is formatted with the current culture here, unlike the invariant format used
         // when it is written to the database.
         return string.Concat("<Bold>Разрыв</Bold><LineBreak/>" + $"<Underline>Дистанция:</Underline> {Distance}", base.ToolTipDescription(isShowNote));
      }
   }
}
