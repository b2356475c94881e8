using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;

namespace ALVENIX.PackageHelper
{
    /// <summary>
    /// Input carries Width, Height and UgoName; SetPosition produces new instances that also carry
    /// Position and PageNum.
    /// </summary>
    public class Block
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public string UgoName { get; set; }
        public Point2d Position { get; set; }
        public int PageNum { get; set; }
    }
    public static class BlockPosition
    {
        #region PatternParameters для формата А4
        private const double IndentX = 25; // Отступ штампа
        private const double IndentY = 10; // Отступ штампа
        private const double FirstStampXForA4 = 185; // Первый блок после штампа (координата Х)
        private const double FirstStampYForA4 = 55; // Первый блок после штампа (координата Y)
        private const double NextStampYForA4 = 15; // Следующий блок после штампа (координата Y)
        /// <summary>
        /// From the stamp origin the usable sheet is 385 wide and 277 tall (55 + 7 + 215) in
        /// drawing units before scaling.
        /// </summary>
        private const double SheetWidthForA4 = FirstStampXForA4 + 200; // Ширина листа А4 от штампа
        private const double SheetHeightForA4 = FirstStampYForA4 + 7 + 215; // Высота листа А4 от штампа
        #endregion
        /// <summary>
        /// All layout state is static, so concurrent SetPosition calls would interfere with each
        /// other.
        /// </summary>
        private static double _interval, _firstStampY, _maxX, _maxY, _stampX, _freeX, _freeY, _posX, _posY, _startYpos, _firstElementX, _nextAreaX;
        private static bool _mark;
        private static int _pageNum;
        public static double Scale;

        private static void SetDefault()
        {
            #region Присваивание
            _firstStampY = FirstStampYForA4; // Штамп для первого листа
            _maxX = SheetWidthForA4; // Максимальная ширина листа
            _maxY = SheetHeightForA4; // Максимальная высота листа
            _stampX = FirstStampXForA4; // Запретная зона для записи блоков (по Х)
            _freeX = _maxX - FirstStampXForA4; // Доступная длина для записи блоков (по Х)
            _freeY = _maxY; // Доступная высота для записи блоков (по Y)
            _posX = 0; // Координата Х
            _posY = 0; // Координата Y
            _startYpos = 0; // Начальная координата Y 
            _firstElementX = 0; // Длина первого элемента для расчета длины зоны
            _nextAreaX = 0; // Длина зоны
            _mark = true;
            _pageNum = 1; // Первый лист, по умолчанию
            // Scale comes from the current drawing's info; First throws if none is returned.
            Scale = DwgHelper.GetProjectDwgsInfo(new List<string> { DwgHelper.GetDwgId("") }).First().ScaleCoeff;
            #endregion
        }

        /// <summary>
        /// Consumes the input list: placed blocks are removed, and the ref parameter is replaced by
        /// the positioned copies.
        /// </summary>
        public static void SetPosition(ref List<Block> blocks, double interval)
        {
            // присваиваются дефолтные значения для формата А4
            SetDefault();
            // Интервал между блоками
            _interval = interval;

            List<Block> outBlocks = new List<Block>();

            // цикл определения координат и размещения блоков до их исчерпания
            while (_mark)
            {
                int countBefore = blocks.Count;
                // размещение блоков слева направо
                outBlocks.AddRange(Stack(blocks));

                // новый блок размещается справа, определение координат
                _posX += _nextAreaX;
                // Second pass starts at the top of the next column strip but with height reduced
                // by the first-page stamp offset.
                _startYpos = 0;
                _posY = _startYpos;
                _freeX = _maxX - _posX;
                _freeY = _maxY - _firstStampY;
                _firstElementX = 0;
                outBlocks.AddRange(Stack(blocks));

                // A block larger than any free area is never taken by Max; once a page after the
                // first places nothing, later pages are identical and the loop stops.
                if (blocks.Count == 0 || (blocks.Count == countBefore && _pageNum > 1))
                {
                    _mark = false;
                }
                else
                {
                    _posY = 0;
                    _startYpos = 0;
                    // Pages after the first use the smaller stamp offset of 15 instead of 55.
                    _firstStampY = NextStampYForA4;
                    _freeX = _maxX - _stampX;
                    _freeY = _maxY;
                    _firstElementX = 0;
                    _nextAreaX = 0;
                    _posX = 0;
                    _pageNum++;
                }
            }

            blocks = outBlocks;
        }
        /// <summary>
        /// Размещение блоков друг над другом
        /// </summary>
        /// <param name="blocks">Список блоков</param>
        private static List<Block> Stack(List<Block> blocks)
        {
            List<Block> outBlocks = new List<Block>();
            // заполнение зоны размещения блоками
            while (blocks.Max(_freeX, _freeY).Width > 0)
            {
                // новая зона высотой с первый элемент
                _posX += _firstElementX + _interval + 2;
                // отрезание горизонтальной зоны с длинной равной длине первого элемента
                _freeX -= _interval;
                _firstElementX = 0;

                outBlocks.AddRange(blocks.Fill(_posX, _posY, _freeX, _freeY));

                // определение ширины новой зоны
                _nextAreaX = _firstElementX;
            }
            return outBlocks;
        }
        /// <summary>
        /// Заполнение зоны блоками
        /// </summary>
        /// <param name="blocks">Список блоков</param>
        /// <param name="x">Координата Х</param>
        /// <param name="y">Координата Y</param>
        /// <param name="allW">Доступная ширина зоны</param>
        /// <param name="allH">Доступная высота зоны</param>
        private static List<Block> Fill(this List<Block> blocks, double x, double y, double allW, double allH)
        {
            List<Block> outBlocks = new List<Block>();
            double maxW = 0;
            int maxCount = 0;

            // перебор блоков в коллекции
            while (maxCount < 1000000)
            {
                maxCount++;
                Block max = blocks.Max(allW, allH);
                // A zero-size result means nothing fits the remaining space, so the zone is
                // finished.
                if (Math.Abs(max.Width) < 0.001 || Math.Abs(max.Height) < 0.001) break;
                // максимальная ширина первых элементов
                if (maxW < max.Width)
                {
                    maxW = max.Width;
                }
                // Длина первого элемента для определения длины зоны
                if (_firstElementX < max.Width)
                {
                    _firstElementX = max.Width;
                }
                // размещение блоков
                outBlocks.Add(new Block
                {
                    Position = new Point2d((x + IndentX) * Scale, (y + IndentY) * Scale),
                    UgoName = max.UgoName,
                    PageNum = _pageNum,
                    Height = max.Height,
                    Width = max.Width
                });

                // Blocks stack downward in the column; the column's width is narrowed to the block
                // just placed.
                allH = allH - max.Height - _interval; //Длину забора вычитаем из нового допустимого пространства по игреку
                allW = max.Width;
                double yRemember = y; //Запоминаем координату по y для добавления в следующую новую область плюс высота блока
                y = y + max.Height + _interval; //Следующий блок перемещаем на длину предыдущего блока и расстояния указанного пользователем
                double xNewArea = x + max.Width; //Добавляем длину блока в новую область по игреку
                // The recursive call fills the gap to the right of a narrower block, e.g. a
                // 30-wide block under a 50-wide column leaves a 20 by (height − interval) pocket.
                double allWNext = maxW - max.Width; //вычитаем длину блока и расстояния забора из длины области по иксу
                double allHNext = max.Height - _interval;
                // Removal must precede recursion so the same block cannot be placed twice.
                blocks.Remove(max);
                outBlocks.AddRange(Fill(blocks, xNewArea, yRemember, allWNext, allHNext)); //Вызываем метод для новой области внутри области с учетом уменьшенного пространства
            }

            _posY = _startYpos;
            // The column's widest block is subtracted from the remaining page width once per Fill
            // call, including nested ones.
            _freeX -= maxW;

            return outBlocks;
        }
        /// <summary>
        /// Определение блока с максимальной шириной и высотой
        /// </summary>
        /// <param name="blocks">Список блоков</param>
        /// <param name="width">Доступная ширина для размещения</param>
        /// <param name="height">Доступная высота для размещения</param>
        public static Block Max(this List<Block> blocks, double width, double height)
        {
            // Default block with zero size acts as the "nothing fits" sentinel.
            Block max = new Block();
            foreach (Block x in blocks)
            {
                if (x.Width <= width && x.Height <= height)
                {
                    if (x.Width > max.Width) { max = x; }
                    // Among blocks within 0.01 of the widest, the taller one wins, so ties in
                    // width favour height.
                    if (Math.Abs(x.Width - max.Width) < 0.01 && x.Height > max.Height) { max = x; }
                }
            }
            return max;
        }
    }
}
