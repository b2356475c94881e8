using System;
using System.Collections.Generic;
using System.Linq;

namespace ModulesLibrary.Items.Equip
{
   /// <summary>
   /// Класс для работы с камерами
   /// </summary>
   public class Camera : BaseFullEquipment
   {
      /// <summary>
      /// Угол наклона
      /// </summary>
      public double Tilt { get; set; }

      /// <summary>
      /// Фокусное расстояние
      /// </summary>
      public double FocusLength { get; set; }

      /// <summary>
      /// Размер матрицы
      /// </summary>
      public double MatrixSize { get; set; }

      /// <summary>
      /// Разрешение
      /// </summary>
      public string Resolution { get; set; }

      /// <summary>
      /// Функция распознавания 
      /// </summary>
      public string Recognition { get; set; }

      /// <summary>
      /// Список возможных разрешений
      /// </summary>
      public List<string> Resolutions { get; set; }

      /// <summary>
      /// Диапазон фокусного расстояния
      /// </summary>
      public string FocuseLengthRange { get; set; }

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
      /// <param name="tilt">Угол наклона</param>
      /// <param name="focusLength">Фокусное расстояние</param>
      /// <param name="resolution">Разрешение</param>
      /// <param name="resolutionsStr">Список возможных разрешений</param>
      /// <param name="recognition">Функция распознавания</param>
      /// <param name="matrixSize">Размер матрицы</param>
      /// <param name="focuseLengthRange">Диапазон фокусного расстояния</param>
      public Camera(string positionText, string positionName, string handle, string positType, string dwgId, string name, string brand, string manufacturer,
          double cablingHeight, double mountingHeight, int addressCnt, string imageId, string article, string copyGroupId,
          string location, string ugoName, string masterLsTypes,
          string ceilingHeightIndex, double tilt, double focusLength, string resolution, string resolutionsStr, string recognition, double matrixSize, string focuseLengthRange)
          : base(positionText, positionName, handle, positType, dwgId, name, brand, manufacturer, cablingHeight, mountingHeight, addressCnt, imageId, article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeightIndex, false)
      {
         Tilt = tilt;
         FocusLength = focusLength;
         Resolution = resolution;
         // Resolutions are stored as one string joined by "##"; an empty string yields a single
         // empty entry.
         Resolutions = resolutionsStr.Split(new string[] { "##" }, StringSplitOptions.None).ToList();
         FocuseLengthRange = focuseLengthRange;
         Recognition = recognition;
         MatrixSize = matrixSize;
      }

      /// <summary>
      /// Description tooltip
      /// </summary>
      /// <param name="isShowNote">Отображать примечание</param>
      public override string ToolTipDescription(bool isShowNote = true)
      {
         // The base description is built without the note.
         return base.ToolTipDescription(false) +
                "<LineBreak/>" + $"<Underline>Угол наклона:</Underline> {Tilt} °" + "<LineBreak/>" +
                $"<Underline>Разрешение:</Underline> {Resolution} пикс." +
                $"<LineBreak/>" + $"<Underline>Фокус. расст. ({FocuseLengthRange}):</Underline> {FocusLength} мм." +
                $"<LineBreak/>" + $"<Underline>Функция:</Underline> {ModulesLibrary.Utils.GlobalData.RecognitionCoeffiDict[int.Parse(Recognition)]}";
      }
   }
}
