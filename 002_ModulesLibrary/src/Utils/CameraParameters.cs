using System;
using System.Globalization;
using System.Linq;
using ModulesLibrary.Utils;

namespace ModulesLibrary.utils
{
    public static partial class Utils
    {
        /// <summary>
        /// Исходные данные камеры для расчёта зоны обзора; числа - текст с точкой в качестве разделителя.
        /// </summary>
        public class CameraInputParameters
        {
            /// <summary>
            /// Диагональ матрицы, мм
            /// </summary>
            public string MatrixSize { get; set; }

            /// <summary>
            /// Разрешение "ширина x высота", пикс. (разделитель 'x', ':' или '#')
            /// </summary>
            public string Resolution { get; set; }

            /// <summary>
            /// Высота установки, м
            /// </summary>
            public string MountingHeight { get; set; }

            /// <summary>
            /// Наклон оси камеры вниз от горизонта, °
            /// </summary>
            public string Tilt { get; set; }

            /// <summary>
            /// Фокусное расстояние, мм
            /// </summary>
            public string FocusLength { get; set; }

            /// <summary>
            /// Функция распознавания: значение из GlobalData.RecognitionCoeffiDict
            /// </summary>
            public string Recognition { get; set; }
        }

        /// <summary>
        /// Результат расчёта зоны обзора камеры
        /// </summary>
        public class CameraOutputParameters
        {
            /// <summary>
            /// Расстояние по полу до дальней границы зоны, где выполняется функция распознавания, м
            /// </summary>
            public double DistanceToFarEdge { get; set; }

            /// <summary>
            /// Горизонтальный угол обзора, °
            /// </summary>
            public double HorizontalAngle { get; set; }

            /// <summary>
            /// Вертикальный угол обзора, °
            /// </summary>
            public double VerticalAngle { get; set; }
        }

        /// <summary>
        /// Углы обзора считаются по размерам матрицы (диагональ, разделённая по соотношению сторон
        /// разрешения) и фокусному расстоянию. Дальняя граница - ближайшая из двух: где верхний край
        /// кадра опускается на пол, и где на метр сцены приходится меньше пикселей, чем требует функция.
        /// Если какое-либо значение не разобрано, возвращается null.
        /// </summary>
        public static CameraOutputParameters GetCameraParameters(CameraInputParameters input)
        {
            string[] resolution = input.Resolution?.Split(new[] { 'x', ':', '#' }, StringSplitOptions.RemoveEmptyEntries);
            int pixelsPerMeter = GlobalData.RecognitionCoeffiDict.FirstOrDefault(x => x.Value == input.Recognition).Key;
            if (resolution == null || resolution.Length != 2 || pixelsPerMeter == 0 ||
                !int.TryParse(resolution[0].Trim(), out int resolutionW) || !int.TryParse(resolution[1].Trim(), out int resolutionH) ||
                !double.TryParse(input.MatrixSize, NumberStyles.Float, CultureInfo.InvariantCulture, out double matrixSize) ||
                !double.TryParse(input.MountingHeight, NumberStyles.Float, CultureInfo.InvariantCulture, out double height) ||
                !double.TryParse(input.Tilt, NumberStyles.Float, CultureInfo.InvariantCulture, out double tilt) ||
                !double.TryParse(input.FocusLength, NumberStyles.Float, CultureInfo.InvariantCulture, out double focus) ||
                resolutionW <= 0 || resolutionH <= 0 || matrixSize <= 0 || focus <= 0)
            {
                return null;
            }

            double diagonalPixels = Math.Sqrt((double)resolutionW * resolutionW + (double)resolutionH * resolutionH);
            double matrixWidth = matrixSize * resolutionW / diagonalPixels;
            double matrixHeight = matrixSize * resolutionH / diagonalPixels;
            double angleH = 2 * Math.Atan(matrixWidth / (2 * focus));
            double angleV = 2 * Math.Atan(matrixHeight / (2 * focus));

            // Дальность по лучу, на которой ширина кадра равна resolutionW / pixelsPerMeter метров
            double recognitionRange = resolutionW * focus / (pixelsPerMeter * matrixWidth);
            double recognitionDistance = recognitionRange > height ? Math.Sqrt(recognitionRange * recognitionRange - height * height) : 0;

            // Верхний край кадра не выше горизонта - кадр кончается на полу
            double topEdge = tilt * Math.PI / 180 - angleV / 2;
            double frameDistance = topEdge > 0 ? height / Math.Tan(topEdge) : double.PositiveInfinity;

            return new CameraOutputParameters
            {
                DistanceToFarEdge = Math.Min(frameDistance, recognitionDistance),
                HorizontalAngle = angleH * 180 / Math.PI,
                VerticalAngle = angleV * 180 / Math.PI
            };
        }
    }
}
