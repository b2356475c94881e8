/*
 * Drives the floor-multiplication LISP functions through the host that TestProject starts, and
 * checks the project databases and the printed output. CopyFloor writes a cp1251 handles file,
 * with the cable handle on the first line and the detector handle on the fifth, then calls
 * FloorCopyObjects with the building, area, floor, height "3.0" and a line mask. The remaining
 * tests copy floors first and then ask for the names on each floor, or show the busy-name errors.
 * Each test builds its own TestProject in a using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace FENDEVEL_FLOOR_MANAGER.Tests
{
    // The LISP functions of floor multiplication, called by name through the host on the two-floor project.
    public class FloorJobsTests
    {
        /// <summary>
        /// Wraps each argument in quotes and joins them with spaces, so ("a","b") becomes "a" "b"
        /// with quotes. Nothing inside a value is escaped.
        /// </summary>
        static string Lisp(params string[] args) => string.Join(" ", args.Select(x => "\"" + x + "\""));

        /// <summary>Copies the cable and detector of floor i + 1 as base floor `floor` of the area with the line mask.</summary>
        static string CopyFloor(TestProject p, int i, string area, int floor, string lineMask)
        {
            var handlesFile = Path.Combine(p.Dir, "handles.txt");
            // Lines two to four stay empty, so only the cable and the detector are passed.
            File.WriteAllLines(handlesFile, new[] { p.Cables[i], "", "", "", p.Detectors[i] }, Encoding.GetEncoding("windows-1251"));
            // For example, CopyFloor(p,1,"ТО2",3,"S") passes the handles file, "Здание 1", "ТО2",
            // "3", "3.0", "", "", "S", "", "1".
            return p.Host.Run($"(FloorCopyObjects {Lisp(handlesFile, TestProject.Building, area, floor.ToString(), "3.0", "", "", lineMask, "", "1")})\n");
        }

        /// <summary>Copies floor 2's cable and detector as base floor 3 of area "ТО2" with line mask "S".</summary>
        static string CopyFloor2(TestProject p) => CopyFloor(p, 1, "ТО2", 3, "S");

        /// <summary>Each floor's objects copied as the base floor of area "ТО" they lie on, without a line mask.</summary>
        static void CopyEachFloor(TestProject p)
        {
            // Floor 1 is copied as floor 1 and floor 2 as floor 2 of area "ТО", with no mask, so
            // the name queries can list both floors.
            CopyFloor(p, 0, TestProject.Area, 1, "");
            CopyFloor(p, 1, TestProject.Area, 2, "");
        }

        [Fact]
        public void FloorCopyObjectsMovesTheObjectsToTheBaseFloorAndRenamesMaskedLines()
        {
            using (var p = new TestProject())
            {
                // recorded last, floor 2's detector and line come first
                CopyFloor2(p);
                // Only floor 2's detector gets the location "Здание 1#ТО2#3"; floor 1's stays "".
                // The mask renames floor 2's line to "3НШС.1" and sets isPriorUserLsName to true,
                // while floor 1's line keeps "1НШС.1" and has no such attribute.
                Assert.Equal(new[] { "Здание 1#ТО2#3", "" }, p.Attrs("db_proj_equip.xml", "Equipment", "location"));
                Assert.Equal(new[] { "Здание 1#ТО2#3", "" }, p.Attrs("db_proj_ls.xml", "CableSegment", "location"));
                Assert.Equal(new[] { "3НШС.1", "1НШС.1" }, p.Attrs("db_proj_ls.xml", "CommunicLine", "userLsName"));
                Assert.Equal(new[] { "true", null }, p.Attrs("db_proj_ls.xml", "CommunicLine", "isPriorUserLsName"));
            }
        }

        [Fact]
        public void FloorCopyObjectsWithoutTheHandlesFileReportsAndChangesNothing()
        {
            using (var p = new TestProject())
            {
                var before = p.Read("db_proj_ls.xml").ToString();
                // With no handles file, the host prints the error and the line database text must
                // stay exactly as before.
                var output = p.Host.Run($"(FloorCopyObjects {Lisp("/no/such.txt", TestProject.Building, "ТО2", "3", "3.0", "", "", "S", "", "1")})\n");
                Assert.Contains("Ошибка метода FloorCopyObjects: Файла /no/such.txt не существует", output);
                Assert.Equal(before, p.Read("db_proj_ls.xml").ToString());
            }
        }

        [Fact]
        public void ShowCopyErrorsShowsAndClearsTheNamesFoundBusy()
        {
            string first = null, second = null, shown = null;
            Exception error = null;
            // ShowCopyErrors opens a WinForms message box, so the session runs on its own STA
            // thread. Any exception is kept and checked once the thread has been joined.
            var t = new Thread(() =>
            {
                try
                {
                    using (var p = new TestProject())
                    {
                        // the system name of floor 1's line takes the name the mask gives floor 2's line
                        var ls = GenXmlHelper.GetPathToBakupIfExist(p.DbPath("db_proj_ls.xml"));
                        // The rewrite goes to the bak copy when one exists and gives floor 1's
                        // system name the name "3НШС.1" that the mask gives floor 2's line. The
                        // copy then finds that name taken and assigns "НШС1" instead.
                        File.WriteAllText(ls, File.ReadAllText(ls).Replace("lsName=\"НШС1\"", "lsName=\"3НШС.1\""));
                        CopyFloor2(p);
                        // The timer ticks on this thread's message loop while the box is open.
                        // Every 200 ms it records the first open form's caption and closes the
                        // form, so the host call can return.
                        var timer = new System.Windows.Forms.Timer { Interval = 200 };
                        timer.Tick += (s, e) =>
                        {
                            var box = Application.OpenForms.Cast<Form>().FirstOrDefault();
                            if (box == null) return;
                            shown = box.Text;
                            box.Close();
                        };
                        timer.Start();
                        // The first call shows the busy name. The second must no longer report it,
                        // so showing the list also clears it.
                        first = p.Host.Run("(ShowCopyErrors)\n");
                        second = p.Host.Run("(ShowCopyErrors)\n");
                        timer.Dispose();
                    }
                }
                catch (Exception e) { error = e; }
            });
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            t.Join();
            Assert.Null(error);

            Assert.Contains("Имя 3НШС.1 занято, ЛС на 3 этаже было назначено имя НШС1", first);
            Assert.Equal("Внимание", shown);
            Assert.DoesNotContain("занято", second);
        }

        [Fact]
        public void GetAddressTabDataWritesThePositionNamesPerFloor()
        {
            using (var p = new TestProject())
            {
                CopyEachFloor(p);
                Assert.Contains("\"" + GlobalNames.DocTempFilePath + "\"", p.Host.Run($"(GetAddressTabData {Lisp(TestProject.Building, TestProject.Area)})\n"));
                // The layout is the floors, an empty field, then each floor's detector position
                // name in the same order: floors 1 and 2, then "1.1" and "2.1". The file is read
                // as cp1251 with its trailing newline trimmed.
                Assert.Equal("1#2##1.1#2.1", File.ReadAllText(GlobalNames.DocTempFilePath, Encoding.GetEncoding(1251)).TrimEnd());
            }
        }

        [Fact]
        public void GetLsTabDataWritesTheUserLineNamesPerFloor()
        {
            using (var p = new TestProject())
            {
                CopyEachFloor(p);
                Assert.Contains("\"" + GlobalNames.DocTempFilePath + "\"", p.Host.Run($"(GetLsTabData {Lisp(TestProject.Building, TestProject.Area)})\n"));
                // Same layout as the address table, with the user line names "1НШС.1" and
                // "2НШС.1".
                Assert.Equal("1#2##1НШС.1#2НШС.1", File.ReadAllText(GlobalNames.DocTempFilePath, Encoding.GetEncoding(1251)).TrimEnd());
            }
        }
    }
}
