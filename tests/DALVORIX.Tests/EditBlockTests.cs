/*
 * Tests the block edit window's view model on a TestProject. EditCameras writes the two camera
 * handles to a temp file and runs the LISP EditBlockWindow on it. Afterwards the tests read the
 * static EditBlockMainWindowViewModel.ItemsEditParameters and SelectedEquips, or build a new view
 * model from them. They check the fields the window is given, that Apply writes a chosen
 * recognition to each camera, that a comma parses in a comma culture, that copies of one well
 * count once, and what position name parts accept.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DALVORIX.ViewModels;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;
using Xunit;

namespace DALVORIX.Tests
{
    public class EditBlockTests
    {
        /// <summary>(EditBlockWindow file) on the two cameras: what the edit window is given.</summary>
        private static void EditCameras(TestProject p)
        {
            var file = Path.Combine(p.Dir, "edit.tmp");
            // EditBlockWindow takes the path of a file that lists the handles separated by "||",
            // not the handles themselves.
            File.WriteAllText(file, p.H["ВК1"] + "||" + p.H["ВК2"]);
            p.Host.Run("(EditBlockWindow \"" + file + "\")\n");
        }

        [Fact]
        public void EditBlockWindowGivesTheCommonCameraFieldsAndLeavesTheCameraAsIs()
        {
            using (var p = new TestProject())
            {
                EditCameras(p);
                // Field 4 of the "equipment" entry holds the camera fields joined by "##". A field
                // whose value differs between the cameras reads MyCommands.DifferentValues. The
                // camera objects still keep their own resolution lists, as the next assertion
                // checks.
                var fields = EditBlockMainWindowViewModel.ItemsEditParameters["equipment"].Split(new[] { "||" }, System.StringSplitOptions.None);
                Assert.Equal("1920x1080##1920x1080$$1280x720##4##2.8-12##30##" + MyCommands.DifferentValues, fields[4]);
                Assert.All(EditBlockMainWindowViewModel.SelectedEquips.OfType<Camera>(), c => Assert.Equal(new[] { "1280x720", "1920x1080" }, c.Resolutions));
            }
        }

        /// <param name="imageMates">the two cameras are images of one device (one ImageId)</param>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ChoosingOneRecognitionForCamerasThatDifferWritesItToEach(bool imageMates)
        {
            using (var p = new TestProject())
            {
                if (imageMates)
                {
                    // A shared ImageId makes both cameras images of one device. The theory checks
                    // that the chosen recognition reaches each camera either way.
                    var db = XDocument.Load(p.DbPath("db_proj_equip.xml"));
                    foreach (var camera in db.Root.Elements().Where(x => (string)x.Attribute("article") == "CAM-01"))
                        camera.SetAttributeValue("ImageId", "img1");
                    db.Save(p.DbPath("db_proj_equip.xml"));
                }
                EditCameras(p);
                var vm = new EditBlockMainWindowViewModel();
                // The two cameras start with different recognitions, so the view model opens on
                // DifferentValues.
                Assert.Equal(MyCommands.DifferentValues, vm.Recognition.Value);
                vm.Recognition.Value = "Распознавание (100 пикс./м)";
                vm.ApplyCommand.Execute();

                Assert.Equal(new[] { "100", "100" }, new[] { "ВК1", "ВК2" }.Select(x => (string)p.Equip(x).Attribute("recognition")));
                // The third line of the doc temp file, read as code page 1251, lists records
                // separated by "||". Two records ending in "##100" show that both cameras carry
                // the new value.
                Assert.Equal(2, File.ReadAllLines(GlobalNames.DocTempFilePath, System.Text.Encoding.GetEncoding(1251))[2].Split(new[] { "||" }, System.StringSplitOptions.None).Count(x => x.EndsWith("##100")));
            }
        }

        // A comma typed on a system whose decimal separator is a comma still gives the camera figures.
        [Fact]
        public void CameraFiguresAreWorkedOutForACommaInACommaCulture()
        {
            using (var p = new TestProject())
            {
                EditCameras(p);
                var culture = Thread.CurrentThread.CurrentCulture;
                // ru-RU uses a comma as its decimal separator. The previous culture is restored in
                // finally so the rest of the thread's work is unaffected.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
                try
                {
                    var vm = new EditBlockMainWindowViewModel();
                    vm.Recognition.Value = "Распознавание (100 пикс./м)";
                    vm.FocusLength.Value = "2,8";
                    // Joining the two figures lets one check find a "-" in either of them.
                    Assert.DoesNotContain("-", vm.CameraDistanceToFarEdge + vm.CameraHorizontalAngle);
                }
                finally
                {
                    Thread.CurrentThread.CurrentCulture = culture;
                }
            }
        }

        [Fact]
        public void TwoCopiesOfOneWellAreCountedOnce()
        {
            using (var p = new TestProject())
            {
                var wells = new[] { "B1#1", "B2#1" };
                p.AddTo("db_proj_fittings.xml", wells.Select(h =>
                {
                    var well = p.Record("BREAK-01", h, null);
                    // Both records carry id Р1, so they are two copies of one well.
                    well.SetAttributeValue("id", "Р1");
                    well.SetAttributeValue("distance", "5");
                    return well;
                }).ToArray());
                var file = Path.Combine(p.Dir, "edit.tmp");
                File.WriteAllText(file, string.Join("||", wells));
                p.Host.Run("(EditBlockWindow \"" + file + "\")\n");
                Assert.Equal("5##2", EditBlockMainWindowViewModel.ItemsEditParameters["break"]);
            }
        }

        [Theory]
        [InlineData("1.2", false)]
        [InlineData("a1", true)]
        [InlineData("1a", true)]
        public void PositionNamePartsTakeDigitsAndDotsOnly(string text, bool isError)
        {
            // This test starts no host, so the static parameters are set to an empty dictionary
            // before the view model is built.
            EditBlockMainWindowViewModel.ItemsEditParameters = new System.Collections.Generic.Dictionary<string, string>();
            var vm = new EditBlockMainWindowViewModel();
            vm.PosNamePrefix.Value = text;
            vm.PosNameSuffix.Value = text;
            Assert.Equal(isError, vm.PosNamePrefix.HasErrors);
            Assert.Equal(isError, vm.PosNameSuffix.HasErrors);
            // OK is enabled exactly when neither part has an error: "1.2" passes, while a letter
            // at either end fails.
            Assert.Equal(!isError, vm.IsOkEnabled);
        }
    }
}
