using ModulesLibrary.Names;
using DRALAZA.Models.DatabaseModels;
using System;
using System.Globalization;
using GlobalNames = ModulesLibrary.Names.GlobalNames;

namespace DRALAZA.Misc
{
    public class CameraViewAreaHelper
    {
        /// <summary>
        /// res must look like "WxH" and Dimension like "w#h". A missing part throws rather than
        /// failing the parse. If any value does not parse, the returned points are all null.
        /// </summary>
        public static CameraViewAreaPoints GetAreaPoints(CameraItem camera, string res, int recognitionCoefficient, string verticalAng, string horisontalAng)
        {
            verticalAng = string.IsNullOrEmpty(verticalAng) ? "0" : verticalAng;
            horisontalAng = string.IsNullOrEmpty(horisontalAng) ? "0" : horisontalAng;
            var points = new CameraViewAreaPoints();
            bool success1, success2, success3, success4, success5, success6, success7, success8;
            double height, focus;
            int resW, resH;
            double visH, visW;
            double verticalAngleContVal, horisontalAngleContVal;

            success1 = Int32.TryParse(res.Split('x')[0], NumberStyles.Any, CultureInfo.InvariantCulture, out resW);
            success2 = Int32.TryParse(res.Split('x')[1], NumberStyles.Any, CultureInfo.InvariantCulture, out resH);
            success3 = double.TryParse(camera.Dimension.Split('#')[0], NumberStyles.Any, CultureInfo.InvariantCulture, out visW);
            success4 = double.TryParse(camera.Dimension.Split('#')[1], NumberStyles.Any, CultureInfo.InvariantCulture, out visH);
            success5 = double.TryParse(camera.Height, NumberStyles.Any, CultureInfo.InvariantCulture, out height);
            success6 = double.TryParse(verticalAng, NumberStyles.Any, CultureInfo.InvariantCulture, out verticalAngleContVal);
            success7 = double.TryParse(horisontalAng, NumberStyles.Any, CultureInfo.InvariantCulture, out horisontalAngleContVal);
            success8 = double.TryParse(camera.FocusLength, NumberStyles.Any, CultureInfo.InvariantCulture, out focus);

            // Angles are entered in degrees and converted to radians here.
            if (success1 && success8 && success7 && success6 && success5 && success2 && success3 && success4)
            {
                verticalAngleContVal = verticalAngleContVal * (Math.PI / 180);
                horisontalAngleContVal = horisontalAngleContVal * (Math.PI / 180);

                // This is the pinhole view angle. For example, a 4.8 mm sensor with a 4 mm focus
                // gives 2·atan(0.6) ≈ 62°. A zero focus gives 180°.
                double angle_V = 2 * Math.Atan(visH / (2 * focus));
                double angle_H = 2 * Math.Atan(visW / (2 * focus));

                double angleBottom_V = verticalAngleContVal + angle_V / 2;//Общий нижний угол верт обзора
                double angleTop_V = verticalAngleContVal - angle_V / 2; //Общий верхний угол верт. обзора

                double distance_near_V = height / Math.Cos(Math.PI / 2 - angleBottom_V);//дальность до ближнего по верт угла (на расст)
                double distance_far_V = height / Math.Cos(Math.PI / 2 - angleTop_V); // дальность до дальнего по верт. угла (на расст)

                double width_far_H = 2 * distance_far_V * Math.Tan(angle_H / 2); //Ширина проекции зоны обз на дальней границе
                double width_near_H = 2 * distance_near_V * Math.Tan(angle_H / 2); //ширина проекции зоны обз на ближней границе

                // This caps the depth at the distance where the horizontal resolution divided by
                // recognitionCoefficient still fits. A zero coefficient makes it infinite, so the
                // cap has no effect.
                double far_val_H = (double)resW / recognitionCoefficient / 2 * Math.Tan(Math.PI / 2 - angle_H / 2); //дальняя граница по горизонтали
                double h_far = height * Math.Tan(Math.PI / 2 - angleBottom_V); //высота проекции дальнего края по горизонтали
                // The far edge is clamped to whichever is nearer: the geometric ground distance or
                // the recognition limit.
                h_far = h_far < far_val_H ? h_far : far_val_H;
                double h_near = height * Math.Tan(Math.PI / 2 - angleTop_V); //высота проекции ближнего края по горизонтали

                double diagonal_far_H = Math.Sqrt(h_far * h_far + width_near_H / 2 * (width_near_H / 2));//длина половины диагонали зоны обзора по вертик ус из-за гориз соют
                double diagonal_near_H = Math.Sqrt(h_near * h_near + width_far_H / 2 * (width_far_H / 2));//длина половины диаг.зоны обзора по вертик ус из-за гориз соот 

                double corner_far_H = Math.Atan(width_near_H / 2 / h_far); //значение половины угла обзора по горизонтали
                double corner_near_H = Math.Atan(width_far_H / 2 / h_near);

                double azimuthR_near = horisontalAngleContVal - corner_near_H; //Правый азимут для ближней стороны
                double azimuthL_near = horisontalAngleContVal + corner_near_H; //Левый азимут
                double azimuthR_far = horisontalAngleContVal - corner_far_H; //Правый азимут для дальней стороны
                double azimuthL_far = horisontalAngleContVal + corner_far_H; //Левый азимут

                // The corners are polar offsets from the camera along its horizontal azimuth, in
                // the same units as height.
                double FarLeftPointX = diagonal_far_H * Math.Cos(azimuthR_far);//диаг - диагональ, hor - горизонталь
                double FarRightPointX = diagonal_far_H * Math.Cos(azimuthL_far);
                double NearLeftPointX = diagonal_near_H * Math.Cos(azimuthR_near);
                double NearRightPointX = diagonal_near_H * Math.Cos(azimuthL_near);

                double FarLeftPointY = diagonal_far_H * Math.Sin(azimuthR_far);//диаг - диагональ, hor - горизонталь
                double FarRightPointY = diagonal_far_H * Math.Sin(azimuthL_far);
                double NearLeftPointY = diagonal_near_H * Math.Sin(azimuthR_near);
                double NearRightPointY = diagonal_near_H * Math.Sin(azimuthL_near);

                // Coordinates are joined with "###" and formatted in the current culture, unlike
                // the invariant-culture parsing above.
                points.FarLeft = $"{FarLeftPointX}###{FarLeftPointY}";
                points.FarRight = $"{FarRightPointX}###{FarRightPointY}";
                points.NearLeft = $"{NearLeftPointX}###{NearLeftPointY}";
                points.NearRight = $"{NearRightPointX}###{NearRightPointY}";
            }

            return points;
        }
    }

    public struct CameraViewAreaPoints
    {
        public string FarLeft { get; set; }
        public string FarRight { get; set; }
        public string NearLeft { get; set; }
        public string NearRight { get; set; }
    }
}
