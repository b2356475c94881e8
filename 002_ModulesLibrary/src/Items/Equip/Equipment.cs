using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace ModulesLibrary.Items.Equip
{
   /// <summary>
   /// Класс для работы с оборудованием
   /// </summary>
   public class Equipment : BaseFullEquipment
   {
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
      /// <param name="masterLsTypes">Id интерфейса</param>
      public Equipment(string positionText, string positionName, string handle, string positType, string dwgId, string name, string brand, string manufacturer, double cablingHeight, double mountingHeight, int addressCnt, string imageId, string article, string copyGroupId,
     string location, string ugoName, string masterLsTypes,
     string ceilingHeightIndex, bool isNoCabConnectible) : base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer, cablingHeight, mountingHeight, addressCnt, imageId, article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeightIndex, isNoCabConnectible)
      {
      }
   }
}
