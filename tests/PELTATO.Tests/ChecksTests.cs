using System;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using ModulesLibrary.Names;
using PELTATO.Misc;
using PELTATO.Models;
using PELTATO.ViewModels;
using Xunit;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace PELTATO.Tests
{
    // The check module on a project: choices made in the check window's model, the drawings opened
    // through the host (OpenProjectDwgs), then the checks run (ErrorList.GetAllErrors, the work of
    // the progress window) and the list the errors window shows.
    public class ChecksTests
    {
        /// <summary>
        /// Ticks all checks and drawings, then what the test asks, in the check window's model and starts: the
        /// choices are saved; the hand-off to the window (queuing the next step from its dispatcher)
        /// has no WPF window here.
        /// </summary>
        private static void Choose(Action<CheckBoxesViewModel> choose = null)
        {
            var window = new CheckBoxesViewModel { IsAllChecksSelected = true, IsAllDwgsSelected = true };
            choose?.Invoke(window);
            Record.Exception(() => window.CheckCommand.Execute());
        }

        /// <summary>Runs the checks as the progress window does and returns the errors window's list.</summary>
        private static TypError[] RunChecks()
        {
            new ProgressBarViewModel();
            // The run ends by handing the result to the progress window, which Mono lacks.
            Record.Exception(() => new ErrorList().GetAllErrors());
            return new ErrorsTableViewModel().Errors.ToArray();
        }

        /// <summary>
        /// Adds to the clean project one fault of each kind the checks find: on ШС1 a cable with no
        /// mark (id 0), an unnumbered detector and a dangling end past it, 1011 m against the panel's
        /// 1000; ШС2 without a panel, ШС3 without devices ending at a lone riser; two unconnected
        /// detectors on one point, one named as an existing one; a 24 V voice unit on a 12 V supply.
        /// </summary>
        private static TestProject Faulty(TestProject p)
        {
            p.CleanLine((100, 0, 200, 0, "0"), (200, 0, 10110, 0, "1"));
            p.Block("xИПy.z", "IDT-01", 200, 0, "ЛС1");
            p.Block("2.1", "IDT-01", 100, 100, "ЛС2");
            p.Line("ЛС2", "address", "", (0, 100, 100, 100, "1"));
            p.Line("ЛС3", "noaddress", "", (0, 200, 100, 200, "1"));
            p.Riser(100, 200);
            p.Block("1.1", "IDT-01", 300, 300);
            p.Block("1.4", "IDT-01", 300, 300);
            var source = p.Block("G1", "IP12-N", 0, 500, "ЛС4");
            p.Block("SNR1", "SNR-01", 100, 500, "ЛС4");
            p.Line("ЛС4", "power12", source, (0, 500, 100, 500, "1"));
            return p.Start();
        }

        [Fact]
        public void FaultyProjectGivesAnErrorOfEachKindOnItsObject()
        {
            using (var p = Faulty(new TestProject()))
            {
                Choose();
                // both drawings opened (the project runtime starts on plan2), then the checks queued: the second result is theirs
                Assert.Equal(new[] { "nil", "nil" }, p.Host.Run("(OpenProjectDwgs)\n").Split('\n').Where(x => x == "nil"));
                var open = Application.DocumentManager.Cast<Document>().Select(x => x.Name).ToList();
                Assert.Contains(p.Dwg(1), open);
                Assert.Contains(p.Dwg(2), open);

                var errors = RunChecks();
                var found = errors.Select(x => x.Title + ": " + x.ErrorText).ToList();
                foreach (var expected in new[]
                         {
                             "xИПy.z: Не пронумеровано адресное оборудование",
                             "ШС1: Не назначена марка кабеля для линии связи",
                             "ШС2: Адресная линия связи не подключена к ППК",
                             "ШС3: К линии связи не подключено оборудование",
                             "ШС1: Участок линии связи ни к чему не подключен",
                             "1.4: Не подключенное неавтономное устройство",
                             "1.1: Повторяющиеся имена оборудования",
                             "ШС1: Длина линии связи превышает максимально допустимую на 11 м.",
                             "ШС2: КЖ - Отрезок не имеет начального или конечного устройства",
                             "ШС1: Отличается марка кабеля на участке АЛС",
                             "SNR1: Величина напряжения устройства не соответствует величине напряжения подключенного источника питания",
                             "1.1: Точка вставки совпадает у двух и более устройств",
                             "ШС3: Линии связи ШС3 заведена в стояк 1 и нигде не выведена"
                         })
                    Assert.Contains(expected, found);
                // both detectors named 1.1 are reported, the lone riser coincides with nothing
                Assert.Equal(2, found.Count(x => x == "1.1: Повторяющиеся имена оборудования"));
                Assert.DoesNotContain(errors, x => x.ErrorText.StartsWith("Точка") && x.Title != "1.1");
                Assert.All(errors, x => Assert.Equal(("plan1.dwg", 20d), (x.DwgName, x.Size)));
                var noMark = (LineError)errors.Single(x => x.ErrorText.StartsWith("Не назначена"));
                Assert.Equal(new[] { noMark.ObjectHandle, "1" }, noMark.SingleLsHandles.Single());

                // a double-click brings the error's drawing forward and selects the object
                Application.DocumentManager.MdiActiveDocument = Application.DocumentManager.Cast<Document>().First(x => x.Name == p.Dwg(2));
                ErrorsTableViewModel.DoubleClickHighlight(errors.First(x => x.Title == "xИПy.z"));
                var active = Application.DocumentManager.MdiActiveDocument;
                Assert.Equal(p.Dwg(1), active.Name);
                Assert.Equal(p.Handle("xИПy.z"), active.Editor.SelectImplied().Value.GetObjectIds().Single().Handle + "#1");
            }
        }

        [Fact]
        public void CleanProjectHasNoErrors()
        {
            using (var p = new TestProject())
            {
                p.CleanLine();
                p.Start();
                Choose();
                p.Host.Run("(OpenProjectDwgs)\n");
                Assert.Empty(RunChecks());
            }
        }

        [Fact]
        public void OnlyTheChosenChecksOnTheChosenDrawingsRunAndTheChoiceIsKept()
        {
            using (Faulty(new TestProject()))
            {
                Choose(window =>
                {
                    window.IsAllChecksSelected = false;
                    window.Checks.Single(x => x.CheckName == "RepeatingNames").IsChecked = true;
                    window.Dwgs.Single(x => x.DwgId == "2").IsChecked = false;
                });
                Assert.All(RunChecks(), x => Assert.Equal("Повторяющиеся имена оборудования", x.ErrorText));

                var reopened = new CheckBoxesViewModel();
                Assert.Equal("RepeatingNames", reopened.Checks.Single(x => x.IsChecked).CheckName);
                Assert.Equal("1", reopened.Dwgs.Single(x => x.IsChecked).DwgId);
                Assert.True(File.Exists(Path.Combine(GlobalNames.ProjectSettingsPath, "CheckModuleUserPreferences.xml")));
            }
        }

        [Fact]
        public void ShowListWithoutAProjectAsksToOpenOne()
        {
            using (var p = new TestProject(noProject: true).Start())
            {
                var console = Console.Out;
                var shown = new StringWriter();
                Console.SetOut(shown);
                try
                {
                    p.Host.Run("(ShowList)\n");
                }
                finally
                {
                    Console.SetOut(console);
                }
                Assert.Contains("Для того чтобы начать работу сперва создайте или откройте проект.", shown.ToString());
            }
        }
    }
}
