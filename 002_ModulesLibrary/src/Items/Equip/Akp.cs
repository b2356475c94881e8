using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System;
using System.Linq;

namespace ModulesLibrary.Items.Equip
{
   /// <summary>
   /// Класс для работы с АКП
   /// </summary>
   public class Akp : BaseFullEquipment
   {
      /// <summary>
      /// Максимальное количество подключаемого оборудования
      /// </summary>
      public static new int MaxSlaveCount = 30;

      /// <summary>
      /// Конструктор
      /// </summary>
      /// <param name="positionText">Текст подписи к УГО (Позиция)</param>
      /// <param name="positionName">Имя оборудования (То, что записывается в поле)</param>
      /// <param name="handle">Хендл УГО оборудования</param>
      /// <param name="positType">Тип оборудования</param>
      /// <param name="dwgId">Id чертежа, в котором находится оборудование</param>
      /// <param name="name">Имя оборудования</param>
      /// <param name="brand">Бренд оборудования</param>
      /// <param name="manufacturer">Производитель оборудования</param>
      /// <param name="cablingHeight">Высота подключения</param>
      /// <param name="mountingHeight">Высота монтажа</param>
      /// <param name="addressCnt">Количество адресов</param>
      /// <param name="imageId">Id изображения на этаже</param>
      /// <param name="article">Код поставщика</param>
      /// <param name="copyGroupId">Id группы копирования</param>
      /// <param name="location">Расположение оборудования относительно здания</param>
      /// <param name="ugoName">Имя УГО</param>
      public Akp(string positionText, string positionName, string handle, string positType, string dwgId, string name, string brand, string manufacturer,
          double cablingHeight, double mountingHeight, int addressCnt, string imageId, string article, string copyGroupId,
          string location, string ugoName, string ceilingHeightIndex)
          : base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer, cablingHeight, mountingHeight, addressCnt, imageId, article, copyGroupId, location, ugoName, string.Empty, ceilingHeightIndex, false)
      {
         // One address for the panel itself; this stays 1 when no modbus cable is connected.
         AddressCnt = 1;
         // найти интерфейс модбаса
         var lsModbus = ConnectedLsSegments.FirstOrDefault(x => x.LsType == "interface_modbus");
         // если модбас найден
         if (lsModbus != null)
         {
            // получить все оборудование, связанное с модбасом
            var lsModbEquip =
               GenXmlHelper.Read(lsModbus.LsName, false, true).GetEquipments(PositionTypes.NOADDRESS, false)
                  .OfType<BaseNamedEquipment>().ToList();
            // общее количество адресов = все оборудование + 1 ( + текущий)
            AddressCnt = lsModbEquip.Sum(x => x.AddressCnt) + 1;
         }
      }
      /// <summary>
      /// Reapplying FirstPositionName recomputes the range suffix after AddressCnt changes.
      /// </summary>
      public void UpdatePosName() => SetPositName(FirstPositionName);


      /// <summary>
      /// Получить полностью имя с суффиксом, например S5..13, или задать имя
      /// </summary>
      /// <returns>Крайнее имя</returns>
      public override string ModelPositName(string positionName = "")
      {
         // если имя передано
         if (positionName != string.Empty)
            // задать ему имя
            FirstPositionName = positionName;

         string modelPositName = string.Empty;
         // если имя не начинается с 'x'
         if (!FirstPositionName.StartsWith("x"))
            // создать модельное имя
            modelPositName = (AddressCnt > 1) ? FirstPositionName + ".." + (FirstPositionName.LastNum() + (AddressCnt - 1)) : FirstPositionName;
         else
            modelPositName = FirstPositionName;

         return modelPositName;
      }

      /// <summary>
      /// Переименовать АКП
      /// </summary>
      /// <param name="newPositName">Новое имя</param>
      /// <param name="isChangeImagePosName">Обновлять ли названия на всех оставшихся изображениях(не копия)</param>
      /// <param name="db">База данных, для которой надо обновить позиционное имя</param>
      public override void SetPositName(string newPositName, bool isChangeImagePosName = true, Autodesk.AutoCAD.DatabaseServices.Database db = null)
      {
         // если давать новое название АКП и новое название содержит заглушку '..'
         if (newPositName.Contains(".."))
            // убрать название заглушки
            newPositName = newPositName.PrefixPosName().RemoveFromEnd(".");
         // переименовать основное оборудование 
         base.SetPositName(newPositName, isChangeImagePosName, db);
      }
   }
}
