using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System.Linq;

namespace ModulesLibrary.Items.Teleport
{
   /// <summary>
   /// Телепорт, представляющий собой слаботочный стояк
   /// </summary>
   public class Riser : Teleport
   {
      public string LowerLeadText { get; set; }

      public string TopLeadText { get; set; }

      /// <summary>
      /// Расположение стояка относительно зданий
      /// </summary>
      public BuildingLocation Locaton { get; set; }

      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="handle">Хэндл блока</param>
      /// <param name="dwgId">Id чертежа, в котором находится стояк</param>
      /// <param name="name">Имя стояка</param>
      /// <param name="distance">Расстояние до стояка</param>
      /// <param name="breakId">Id разрыва, в котором расположен стояк</param>
      /// <param name="brand">Бренд стояка</param>
      public Riser(string handle, string dwgId, string name,
         double distance, string breakId,
         string brand, string article, string ugoName, string positionText)
         : base(handle, dwgId, (name == string.Empty) ? "стояк" : name,
              distance, breakId, brand, positionText, string.Empty, ugoName, article)
      {
         // имя выноски ниже телепорта
         LowerLeadText = string.Empty;
         // Both lead texts start empty so the riser is never built with null text.
         TopLeadText = string.Empty;
      }

      /// <summary>
      /// Описание для ToolTip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         // The riser tooltip lists no cables, since the base description is not appended.
         return string.Concat($"<Bold>Слаботочный стояк</Bold><LineBreak/><Underline>Высота относительно нулевой точки:</Underline> {Distance}");
      }
   }
}
