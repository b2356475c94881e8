using ModulesLibrary.utils;
using ModulesLibrary.Utils;
using Xunit;

namespace DRALAZA.Tests
{
    public class CameraParametersTests
    {
        /// <summary>
        /// A 6 mm matrix at 1600x1200 is 4.8 x 3.6 mm; with a 4 mm lens the angles are 2·atan(0.6) and
        /// 2·atan(0.45). Identification (250 px/m) holds to 5.33 m along the ray, 4.41 m on a 3 m high
        /// floor; tilted down 60° the top of the frame meets the floor first, at 4.17 m.
        /// </summary>
        [Fact]
        public void CoverageEndsAtRecognitionLimitOrFrameEdge()
        {
            var input = new Utils.CameraInputParameters
            {
                MatrixSize = "6", Resolution = "1600x1200", MountingHeight = "3", Tilt = "30", FocusLength = "4",
                Recognition = GlobalData.RecognitionCoeffiDict[250]
            };
            var result = Utils.GetCameraParameters(input);
            Assert.Equal(61.93, result.HorizontalAngle, 0.01);
            Assert.Equal(48.46, result.VerticalAngle, 0.01);
            Assert.Equal(4.41, result.DistanceToFarEdge, 0.01);

            input.Tilt = "60";
            input.Recognition = GlobalData.RecognitionCoeffiDict[20];
            Assert.Equal(4.17, Utils.GetCameraParameters(input).DistanceToFarEdge, 0.01);

            input.Tilt = "";
            Assert.Null(Utils.GetCameraParameters(input));
        }
    }
}
