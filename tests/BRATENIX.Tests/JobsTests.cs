/*
 * Exercises BRATENIX's LISP functions and commands through the host on a fresh TestProject, one
 * test per task. The tests cover recording items, editing lines, navigation, floor copy, diagram
 * data, areas, settings, saving and closing, undo and script utilities. Calls go in as lines built
 * by Lisp. The host's answers, one per line, are compared in call order, and their effects are
 * read from the project databases through Item and Read or from the drawing through Db and Id.
 * Forms the calls open are handled by the Action<Form> steps passed to Run, one per form in order
 * of appearance. WPF windows are driven through their view models' commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using BRATENIX.ViewModels;
using BRATENIX.Views;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;
using AcApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRATENIX.Tests
{
    // The LISP functions and commands by purpose, through the host on the test project; each group
    // once with a mistake the code checks for.
    public class JobsTests
    {
        /// <summary>
        /// Joins the lines with "\n" and adds one more at the end, so Lisp("1", "nil") is
        /// "1\nnil\n", the same shape as the host's output of one answer per line.
        /// </summary>
        static string Lisp(params string[] lines) => string.Join("\n", lines) + "\n";

        /// <summary>A dialog step: checks the title, then closes the form (a message box answers OK).</summary>
        static Action<Form> Closes(string title) => f => { Assert.Equal(title, f.Text); f.Close(); };

        /// <summary>
        /// The database of the active document, which is the project drawing the host opened.
        /// </summary>
        static Database Db => AcApp.DocumentManager.MdiActiveDocument.Database;

        /// <summary>
        /// TestProject.Handle gives the drawing handle as hex text, which is parsed base 16 into a
        /// Handle and looked up in Db without creating a new id.
        /// </summary>
        static ObjectId Id(string handle) => Db.GetObjectId(false, new Handle(Convert.ToInt64(TestProject.Handle(handle), 16)), 0);

        /// <summary>Adds drawing "2" (other.dwg, not on disk) to the project file.</summary>
        static void AddOtherDrawing(TestProject p)
        {
            var project = XDocument.Load(Path.Combine(p.Dir, GlobalNames.ProjectFileName));
            // The new entry copies the first drawing entry, so it keeps that entry's other child
            // elements; only Id and FileName change, and other.dwg itself is never written.
            var other = new XElement(project.Descendants("ProjectFile").First());
            other.Element("Id").Value = "2";
            other.Element("FileName").Value = "other.dwg";
            project.Root.Element("DwgFiles").Add(other);
            project.Save(Path.Combine(p.Dir, GlobalNames.ProjectFileName));
        }

        [Fact]
        public void InsertedItemsAreRecordedAndLookedUp()
        {
            using (var p = new TestProject())
            {
                // AddToDbProject reads the item kind from USERS3, its fields from USERS4 and the
                // current position name from USERS5, so these are set before each call.
                p.SetVars("USERS3", "equipment", "USERS5", "НА1", "USERS4", $"2.5###2.3###OZ-01###НА###{GlobalNames.EquipLibFilePath}###noaddress###НА###False######");
                // The first call records handle 21#500 and prints 1, after which USERS5 and USERS2
                // both read НА2, the name after НА1; a string with no fourth field is refused with
                // 0.
                Assert.Equal(Lisp("1", "\"НА2\"", "\"НА2\"", "0", "nil"), p.Host.Run(Lisp("(AddToDbProject \"a###b###21###500###c\")",
                    "(getvar \"USERS5\")", "(getvar \"USERS2\")", "(AddToDbProject \"a###b###22\")", "(SaveDbMemToDisk)")));
                // A record is looked up by the third and fourth fields of the added string joined
                // with "#".
                Assert.Equal("noaddress", (string)p.Item("db_proj_equip.xml", "21#500").Attribute("positType"));

                p.SetVars("USERS3", "break", "USERS2", "Р1", "USERS4", $"BREAK-01###{GlobalNames.FittingsLibFilePath}###4###Р");
                // Each of the two breaks prints 1, and GetCurrentGroupCnt "0" then counts 2.
                Assert.Equal(Lisp("1", "1", "2"), p.Host.Run(Lisp("(AddToDbProject \"a###b###23###600###c\")", "(AddToDbProject \"a###b###24###601###c\")", "(GetCurrentGroupCnt \"0\")")));

                p.SetVars("USERS3", "unit", "USERS2", "У2", "USERS4", $"UNIT-01###{GlobalNames.FittingsLibFilePath}###У");
                // A unit takes a second handle pair, 26#701: USERS2 moves from У2 to У3, the pair
                // of 25#700 is "26", and the second part carries the name У2.
                Assert.Equal(Lisp("1", "\"У3\"", "\"26\"", "\"У2\""), p.Host.Run(Lisp("(AddToDbProject \"a###b###25###700###c###26###701\")",
                    "(getvar \"USERS2\")", "(GetTelepPairObjectId \"25#700\" \"1\")", "(GetUnitNameByHandle \"26#701\")")));

                // an Mrk record without its ceiling height is refused
                p.SetVars("USERS3", "radio3", "USERS4", "3###3###X###Y###Z###address###R###False");
                // The refused record prints 0; UpdateObjectInDb moves the riser's record to handle
                // 29#1000 with a new brand, and the name Ст1 is then found under that handle.
                Assert.Equal(Lisp("0", "\"Ст1\"", "2", "nil", "\"Ст1\"", "nil"), p.Host.Run(Lisp("(AddToDbProject \"a###b###27###800###c\")",
                    $"(GetTelepNameByHandle \"{p.Riser}\")", $"(GetCeilingHeightByHandle \"{p.Detector2}\")",
                    $"(UpdateObjectInDb \"{p.Riser}\" \"29#1000\" \"RC-UGO-RISER-01\" \"Новый\")", "(GetTelepNameByHandle \"29#1000\")", "(SaveDbMemToDisk)")));
                // The file is read after SaveDbMemToDisk has run at the end of the same call.
                Assert.Equal("Новый", (string)p.Item("db_proj_fittings.xml", "29#1000").Attribute("brand"));
            }
        }

        [Fact]
        public void LinesAreQueriedCheckedRenumberedAndEdited()
        {
            // the line also runs on drawing "2"
            using (var p = new TestProject(x =>
            {
                // Copies the first cable segment as handle 40#900 on drawing "2", so
                // IsOnSeveralDwg later answers T for the first cable.
                AddOtherDrawing(x);
                var lines = XDocument.Load(x.DbPath("db_proj_ls.xml"));
                var segment = new XElement(lines.Descendants("CableSegment").First());
                segment.SetAttributeValue("handle", "40#900");
                segment.SetAttributeValue("dwgId", "2");
                lines.Descendants("CommunicLine").First().Add(segment);
                lines.Save(x.DbPath("db_proj_ls.xml"));
            }))
            {
                // segment is the answer expected both from GetCablesInfoByHandles for the two
                // cables and from GetOutputCables for the detector.
                string c1 = p.Cable1, c2 = p.Cable2, segment = "\"address##ШС1.1##ШС1.1##1\"";
                // Answers follow call order: the panel's limits 250 and 1000, an address count of
                // 2 with or without the detector, then 7 and 8 from the two length queries. In
                // "ШС1.1||НЕТ" the unknown name adds nothing, and only the second cable is found
                // at (30 10 0). CheckLimits prints "1" for the real line and "0" for НЕТ, and one
                // message form is closed.
                Assert.Equal(Lisp("250", "1000", "2", "2", "7", "8", "T", "\"ШС1.1\"", $"\"{p.Ppk}\"", $"\"{p.Ppk}\"", $"\"{c1}##{c2}\"", segment, segment,
                    "\"ШС1.1\"", $"(<Entity name: {TestProject.Handle(c2)}>)", $"(<Entity name: {TestProject.Handle(c1)}> <Entity name: {TestProject.Handle(c2)}>)", "\"1\"", "\"0\"", "nil", "nil"),
                    p.Run(Lisp($"(GetMaxAddressCnt \"{p.Ppk}\")", $"(GetMaxLsLength \"{p.Ppk}\")", "(GetCurrentAddressCnt \"ШС1.1\")",
                        $"(GetCurrentAddressCnt \"ШС1.1\" \"{p.Detector}\")", $"(GetCurrentLsLength \"{c1}\" 1 0)", $"(GetCurrentLsLength \"{c1}\" 0 10)",
                        $"(IsOnSeveralDwg \"{c1}\")", $"(GetLsNameByCableHandle \"{c2}\")", "(GetMainByLsName \"ШС1.1\")", "(GetLsMainHandle \"ШС1.1\")",
                        "(GetLsHandlers \"ШС1.1||НЕТ\" \"1\")", $"(GetCablesInfoByHandles \"{c1}||{c2}\")", $"(GetOutputCables \"{p.Detector}\")",
                        "(GetUserLsNamesByPoint '(30 10 0))", "(GetObjectIdsInPoint '(30 10 0))", $"(SortObjectIdByLsTypePrior \"{c1}\" \"{c2}\")",
                        $"(CheckLimits \"0\" \"ШС1.1\" \"{p.Detector}\")", $"(CheckLimits \"0\" \"НЕТ\" \"{p.Detector}\")", "(Renumber \"ШС1.1\")", "(SaveDbMemToDisk)"),
                        Closes("Сообщение SelvetraCAD")));
                // Renumber gave the two detectors consecutive names on line ШС1.1.
                Assert.Equal(new[] { "1.1.1", "1.1.2" }, new[] { p.Detector, p.Detector2 }.Select(h => (string)p.Item("db_proj_equip.xml", h).Attribute("positName")));

                // The new detector is recorded while AddEquipToLs prints nil; the address count of
                // 3 that follows shows the detector joined the line.
                p.SetVars("USERS3", "equipment", "USERS5", "1.1.9", "USERS4", $"3###3###IDT-01###ИП###{GlobalNames.EquipLibFilePath}###address###.###False######");
                // ERASE prints its prompt, and the empty line ends the selection. The next line is
                // the LISP call the erase set off, carrying the first cable's handle.
                // GetLsHandlers then lists only the first cable and the segment on drawing "2".
                Assert.Equal(Lisp("1", "nil", "3", "nil", "nil", "\"\"", "Select objects: ",
                    $"; RC-OPS.vlx: (C:RC-DELETE-USIK ((0.0 0.0 0.0) (10.0 40.0 0.0) (10.0 10.0 0.0) (30.0 10.0 0.0)) \"{TestProject.Handle(c1)}\")", "nil", $"\"{c1}##40#900\"", "nil", "nil"),
                    p.Host.Run(Lisp("(AddToDbProject \"a###b###30###950###c\")", "(AddEquipToLs \"ШС1.1\" \"30#950\")", "(GetCurrentAddressCnt \"ШС1.1\")",
                        $"(DeleteLsSegment \"plan##{c2}\" '(10 10 0) '(30 10 0))", $"(DeleteLsSegment \"##{c1}\" '(10 40 0) '(10 10 0))",
                        $"(RemoveItemByHandle \"box\" \"{p.Box}\")", "ERASE", "", "(UpdateMLeads)", "(GetLsHandlers \"ШС1.1\" \"0\")", "(CalcCableSegmentsLength)", "(SaveDbMemToDisk)")));
                // after the erase the line is updated: the detector whose cable was deleted leaves it, the other is renumbered
                Assert.Equal(new[] { "1.1.1", "x.y.z" }, new[] { p.Detector, p.Detector2 }.Select(h => (string)p.Item("db_proj_equip.xml", h).Attribute("positName")));
                // The box's record is gone after RemoveItemByHandle.
                Assert.Null(p.Item("db_proj_fittings.xml", p.Box));
                // The lead entity is erased in the drawing itself, not only in the databases.
                Assert.True(Id(p.Lead).IsErased);
                // After CalcCableSegmentsLength the first cable's stored length is 4000.
                Assert.Equal("4000", (string)p.Item("db_proj_ls.xml", c1).Attribute("length"));
            }
        }

        [Fact]
        public void NavigationZoomsToCablesAndItems()
        {
            using (var p = new TestProject())
            {
                var ed = AcApp.DocumentManager.MdiActiveDocument.Editor;
                // ZoomToCable centres the view at (20, 10) and leaves the cable as the implied
                // selection.
                Assert.Equal(Lisp("nil"), p.Host.Run(Lisp($"(ZoomToCable \"{p.Cable2}\")")));
                Assert.Equal(new Point2d(20, 10), ed.GetCurrentView().CenterPoint);
                Assert.Equal(new[] { Id(p.Cable2) }, ed.SelectImplied().Value.GetObjectIds());

                // An unknown handle prints nil, and a not-found form is closed first.
                // ZoomToCableCheckDwg "1" puts "0###" and the drawing path into USERS3, while
                // after "7" USERS3 reads "". A warning form is closed second.
                Assert.Equal(Lisp("nil", "nil", $"\"0###{p.DwgPath}\"", "nil", "\"\"", "nil"),
                    p.Run(Lisp("(ZoomToCable \"99#1\")", "(ZoomToCableCheckDwg \"1\")", "(getvar \"USERS3\")", "(ZoomToCableCheckDwg \"7\")", "(getvar \"USERS3\")",
                        "(FocuseBy \"1\" \"positName\" \"1.1.1\")"), Closes("Сегмент не найден"), Closes("Внимание")));
                // FocuseBy found the item named 1.1.1 and moved the view centre to (30, 10).
                Assert.Equal(new Point2d(30, 10), ed.GetCurrentView().CenterPoint);
            }
        }

        /// <summary>Copies the entities by (0,100) as the LISP program's copy does: clones appended to model space.</summary>
        static void Copy(params string[] handles)
        {
            // Each clone is made from an entity opened for read, moved 100 up, appended to model
            // space and registered with the transaction, so an end at (10, 10) lands at (10, 110);
            // nothing is added unless Commit runs.
            using (var tr = Db.TransactionManager.StartTransaction())
            {
                var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForWrite);
                foreach (var h in handles)
                {
                    var clone = (Entity)tr.GetObject(Id(h), OpenMode.ForRead).Clone();
                    clone.TransformBy(Matrix3d.Displacement(new Vector3d(0, 100, 0)));
                    ms.AppendEntity(clone);
                    tr.AddNewlyCreatedDBObject(clone, true);
                }
                tr.Commit();
            }
        }

        [Fact]
        public void FloorCopyRecordsTheCopiedItemsOnTheNewFloor()
        {
            // handles.txt holds the cables on its first line and the detectors on its fifth, each
            // joined with "||", with three empty lines between, in code page 1251.
            using (var p = new TestProject(x => File.WriteAllLines(Path.Combine(x.Dir, "handles.txt"),
                new[] { x.Cable1 + "||" + x.Cable2, "", "", "", x.Detector + "||" + x.Detector2 }, Encoding.GetEncoding(1251))))
            {
                // FloorCopy "start" "x" ends in the format error text checked below, and "start"
                // "2" then begins the copy.
                var output = p.Host.Run(Lisp($"(FloorCopyObjects \"{Path.Combine(p.Dir, "handles.txt")}\" \"Здание 1\" \"\" \"1\" \"0\" \"\" \"\" \"\" \"\" \"0\")",
                    "(FloorCopy \"start\" \"x\")", "(FloorCopy \"start\" \"2\")"));
                Assert.Contains("Ошибка метода FloorCopy: Input string was not in a correct format.", output);
                // The copies are made between FloorCopy start and end, as the LISP copy would make
                // them. With the native copy flag at 1 the detector is copied once more, then the
                // flag is reset and the databases saved.
                Copy(p.Cable2, p.Detector2);
                p.Run(Lisp("(CopyPostAction)", "(FloorCopy \"end\")", "(SetNativeCopyFlag \"1\")"), Closes("Внимание"));
                Copy(p.Detector);
                p.Host.Run(Lisp("(SetNativeCopyFlag \"0\")", "(SaveDbMemToDisk)"));

                // The copied line is a new line ШС1 of the same type, its segment at location
                // "Здание 1##2".
                var copy = p.Read("db_proj_ls.xml").Elements().Single(x => (string)x.Attribute("lsName") == "ШС1");
                Assert.Equal(("address", "Здание 1##2"), ((string)copy.Attribute("type"), (string)copy.Element("CableSegment").Attribute("location")));
                var equipment = p.Read("db_proj_equip.xml").Elements().ToList();
                // The equipment database ends with four records, and the one with a port on ШС1
                // has the new location.
                Assert.Equal(4, equipment.Count);
                Assert.Equal("Здание 1##2", (string)equipment.Single(x => x.Descendants("port").Any(y => (string)y.Attribute("lsName") == "ШС1")).Attribute("location"));
            }
        }

        [Fact]
        public void StructuralDiagramDataIsWritten()
        {
            using (var p = new TestProject())
            {
                // IsAnyFloorInProject prints "2", and CreateDataFileStructSchema prints nil with
                // two arguments and the temp file path with three. CreateEquipTree prints a
                // message naming EquipTree.rdt in the database folder.
                var output = p.Host.Run(Lisp("(IsAnyFloorInProject)", "(CreateDataFileStructSchema \"0\" \"0\")", "(CreateDataFileStructSchema \"0\" \"0\" \"0\")",
                    $"(GetEquipInfoByHandle \"{p.Detector2}\")", "CreateEquipTree"));
                Assert.Equal(Lisp("\"2\"", "nil", $"\"{GlobalNames.DocTempFilePath}\"", "\"RC-UGO-IDT-01#1.1.1\"") +
                    $"Файл с деревом устройств успешно сформирован: {p.DbPath("EquipTree.rdt")}", output);
                // The temp file starts with location, floor, line name and type, then the panel
                // and both detectors, each followed by "&&&&&&", all joined by "##".
                Assert.StartsWith($"Здание 1##1##ШС1.1##address||{p.Ppk}&&&&&&##{p.Detector}&&&&&&##{p.Detector2}&&&&&&",
                    File.ReadAllText(GlobalNames.DocTempFilePath, Encoding.GetEncoding(1251)));
            }
        }

        [Fact]
        public void AreasAreRenamedAndANewOneIsAsked()
        {
            using (var p = new TestProject())
            {
                // a click that opens a form returns once that form is closed
                Assert.Equal(Lisp("\"Зона В##1\""), p.Run(Lisp("(ShowAreaEditorWindow)"),
                    f =>
                    {
                        // In the first form the first area is checked, selected and renamed "Зона
                        // В"; btnShowAndAddArea then opens the second form, whose step runs before
                        // the click returns.
                        var list = TestProject.Find<CheckedListBox>(f, "сhLtBxAreas");
                        list.SetItemChecked(0, true);
                        list.SelectedIndex = 0;
                        TestProject.Click(f, "btnRename");
                        TestProject.Find<TextBox>(f, "tbAreaName").Text = "Зона В";
                        TestProject.Click(f, "btnShowAndAddArea");
                    },
                    f =>
                    {
                        // The second form proposes "Зона А"; two names are tried in turn, the one
                        // with "#" first.
                        Assert.Equal("Зона А", TestProject.Find<TextBox>(f, "tbAreaName").Text);
                        foreach (var name in new[] { "Зона#Б", "Зона Б" })
                        {
                            TestProject.Find<TextBox>(f, "tbAreaName").Text = name;
                            TestProject.Click(f, "btnOk");
                        }
                    },
                    Closes("Внимание")));
                // In the end the drawing holds one area, named "Зона Б".
                Assert.Equal("Зона Б", AcDbHelper.GetDwgAreas(p.DwgPath, ItemTypes.Area).Single().Name);
            }
        }

        // ShowAreaSelectionWindow returns the DialResult of its window's view model (the window cannot show here:
        // OK is pressed through the bound command)
        [Fact]
        public void AreaSelectionGivesTheProjectTheChosenDrawingsOrAreas()
        {
            using (var p = new TestProject())
            {
                // Each new window builds a fresh view model as its DataContext, so every case
                // starts from the defaults.
                AreaSelectionViewModel Vm() => (AreaSelectionViewModel)new AreaSelectionWindow().DataContext;
                var vm = Vm();
                vm.OkCommand.Execute(null);
                // The default whole-project choice gives "1##" followed by the drawing path.
                Assert.Equal("1##" + p.DwgPath, vm.DialResult);

                vm = Vm();
                (vm.IsAllProj, vm.IsSelectedDwg) = (false, true);
                vm.OkCommand.Execute(null);
                Assert.Equal("exit", vm.DialResult); // no drawing checked: refused, the window stays
                vm.AllDwgs.Single(x => x.Name == "plan.dwg").IsChecked = true;
                vm.OkCommand.Execute(null);
                // With plan.dwg checked the result starts with 2 instead.
                Assert.Equal("2##" + p.DwgPath, vm.DialResult);

                vm = Vm();
                (vm.IsAllProj, vm.IsSelectedArea.Value, vm.IsBreakByAreas) = (false, true, true);
                vm.AllAreas.Single(x => x.Name == "Зона А").IsChecked = true;
                vm.OkCommand.Execute(null);
                // Chosen areas with break by areas give "3##1##" and the drawing file name joined
                // to the area by "$$".
                Assert.Equal("3##1##plan.dwg$$Зона А", vm.DialResult);
            }
        }

        [Fact]
        public void SettingsAreAppliedAndRead()
        {
            using (var p = new TestProject(x =>
                {
                    // The first callback gives the second detector the position text ИП; the
                    // second callback sets that symbol's text to ИП and the address line prefix to
                    // АЛС in the settings.
                    var equip = XDocument.Load(x.DbPath("db_proj_equip.xml"));
                    equip.Root.Elements().Single(e => (string)e.Attribute("handle") == x.Detector2).SetAttributeValue("positText", "ИП");
                    equip.Save(x.DbPath("db_proj_equip.xml"));
                },
                s =>
                {
                    s.Element("UGO").Element("RC-UGO-IDT-01").Element("PositText").Value = "ИП";
                    s.Element("CommunicationLines").Element("address").Element("Prefix").Value = "АЛС";
                }))
            {
                // ApplySettings prints nil. The queries give the common flag, "" for a section
                // without a key, the address line's attributes, the table keys, and (1.0 100.0)
                // for scale2, while scale3 prints nil. The output is cut at "Библиотека", the text
                // that precedes the last two nils.
                var output = p.Host.Run(Lisp("(ApplySettings \"1##2##5\")", "(GetAttributeFromXml \"COMMON\" \"IsAutoUpdateLead\")", "(GetAttributeFromXml \"COMMON\")",
                    "(GetAttributesFromXml \"CommunicationLines\" \"address\")", "(GetSectionKeysFromXml \"TABLES\")", "(Scale \"scale2\")", "(Scale \"scale3\")",
                    "(rc-update-project-lib)", "(SaveDbMemToDisk)"));
                Assert.Equal(Lisp("nil", "\"True\"", "\"\"", "(\"Адресная линия связи\" \"АЛС\" \"RC-CABLE\" \"1\")", "(\"Рамки\" \"Таблицы\" \"Схемы\" \"Выноски\")",
                    "(1.0 100.0)", "nil"), output.Substring(0, output.IndexOf("Библиотека")));
                Assert.EndsWith(Lisp("nil", "nil"), output);
                // a detector whose position text is already the new one (read first) is passed over, the next one is renamed
                Assert.Equal(("ИП", "1ИП1ИП2"), ((string)p.Item("db_proj_equip.xml", p.Detector).Attribute("positText"), (string)p.Item("db_proj_equip.xml", p.Detector).Attribute("positName")));
                Assert.Equal("1.1.1", (string)p.Item("db_proj_equip.xml", p.Detector2).Attribute("positName"));
                // The line is renamed with the new prefix, and every non-empty port reference
                // follows it.
                Assert.Equal("АЛС1.1", (string)p.Read("db_proj_ls.xml").Element("CommunicLine").Attribute("lsName"));
                Assert.All(p.Read("db_proj_equip.xml").Descendants("port").Select(x => (string)x.Attribute("lsName")).Where(x => x != ""), x => Assert.Equal("АЛС1.1", x));
            }
        }

        [Fact]
        public void ProjectDrawingsAreSavedCheckedAndClosed()
        {
            using (var p = new TestProject(x =>
            {
                AddOtherDrawing(x);
                // Two records with no entity behind them: one on drawing "1", one on the added
                // drawing "2".
                var stray = x.Record("OZ-01", "50#1", "НА1");
                var other = x.Record("OZ-01", "51#1", "НА2");
                other.SetAttributeValue("dwgId", "2");
                x.AddTo("db_proj_equip.xml", stray, other);
            }))
            {
                string help = null;
                // The help form's text is kept so it can be checked after the run.
                var output = p.Run(Lisp("(IsCurrentDwgInProject)", "(IsCurDocReadOnly)", "(IsCurDocReadOnly \"x\")", "(SetActiveIfAlreadyRun \"no-such-program\")",
                    "(UnwrapUgoWindow)", "(EraseBadObjects)", $"(DeleteDwgFromDbs \"{Path.Combine(p.Dir, "DWG", "other.dwg")}\")", "(SaveDbMemToDisk)",
                    "SaveAllProjectDwgs", "(ShowHelpWindow)"),
                    f => { help = TestProject.Find<RichTextBox>(f, "rtbProgramInfo").Text; f.Close(); });
                // The answers 1, 0, 0, 0 and four nils come before the backup path line that
                // SaveAllProjectDwgs prints.
                Assert.StartsWith(Lisp("1", "0", "0", "0", "nil", "nil", "nil", "nil") + "Путь к резервной копии проекта: ", output);
                Assert.Contains("Имя текущего проекта: project", help);
                // Both extra records are gone, the project file lists one drawing again, and one
                // zip backup exists.
                Assert.Null(p.Item("db_proj_equip.xml", "50#1"));
                Assert.Null(p.Item("db_proj_equip.xml", "51#1"));
                Assert.Single(XDocument.Load(Path.Combine(p.Dir, GlobalNames.ProjectFileName)).Descendants("ProjectFile"));
                Assert.Single(Directory.GetFiles(Path.Combine(p.Dir, "Backups"), "*.zip"));

                // two of the drawings in a folder picked under the home folder were made by the other program;
                // on this machine the list's C:\ path lands in a "C:" folder of the current one
                var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Path.GetFileName(p.Root));
                // Three drawings are saved there, two of them marked by the named-object
                // dictionary key; sub/b.dwg needs its folder created first.
                foreach (var (name, marked) in new[] { ("a.dwg", true), ("sub/b.dwg", true), ("c.dwg", false) })
                {
                    var db = new Database(true, true);
                    using (var tr = db.TransactionManager.StartTransaction())
                    {
                        var record = new Xrecord();
                        ((DBDictionary)tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForWrite)).SetAt(marked ? "RUBEZHCAD" : "OTHER", record);
                        tr.AddNewlyCreatedDBObject(record, true);
                        tr.Commit();
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, name)));
                    db.SaveAs(Path.Combine(folder, name), DwgVersion.Current);
                }
                // The desktop folder is created if missing, because the list file is written
                // there.
                var desktop = Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory)).FullName;
                p.Run(Lisp("SearchRCadDwg"), f =>
                {
                    var tree = f.Controls.OfType<TreeView>().Single();
                    // Picks Personal under the tree's first root, expands it, selects the test
                    // folder and presses OK; the results form is closed next.
                    var home = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Personal");
                    home.Expand();
                    tree.SelectedNode = home.Nodes.Cast<TreeNode>().First(n => n.Text == Path.GetFileName(folder));
                    f.Controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
                }, Closes("Результаты экспорта"));
                // The folder is removed before the check. The list file is named with today's
                // date, and its lines are sorted by length so the check does not depend on search
                // order.
                Directory.Delete(folder, true);
                Assert.Equal(new[] { "Список dwg файлов созданных в SelvetraCAD:", Path.Combine(folder, "a.dwg"), Path.Combine(folder, "sub/b.dwg") },
                    File.ReadAllLines(Path.Combine(desktop, $"Rcad dwg list {DateTime.Now:yyyy-MM-dd}.txt")).OrderBy(x => x.Length));

                // QSAVE and ProjectClose print nothing, the drawing is no longer open, and the
                // current project setting becomes "none".
                output = p.Host.Run(Lisp("QSAVE", "ProjectClose"));
                Assert.Equal("", output);
                Assert.DoesNotContain(AcApp.DocumentManager.Cast<Autodesk.AutoCAD.ApplicationServices.Document>(), d => d.Name == p.DwgPath);
                Assert.Equal("none", XmlConfigWorker.Read(SettingsNames.KeyCurrentProject, SettingsNames.SectionPaths));
            }
        }

        // ProjectClose offers the unsaved project drawings in its window and saves those of the view model's SelectionInfo
        [Fact]
        public void ProjectCloseSavesTheDrawingsLeftChecked()
        {
            var vm = (SaveProjectDwgViewModel)new SaveProjectDwgWindow().DataContext;
            // All three paths start checked; unchecking the second leaves the other two joined by
            // "||".
            vm.Initialize(new List<string> { "/p/DWG/a.dwg", "/p/DWG/b.dwg", "/p/DWG/c.dwg" });
            vm.UnsavedProjectDwgs[1].IsChecked = false;
            vm.OkCommand.Execute(null);
            Assert.Equal("/p/DWG/a.dwg||/p/DWG/c.dwg", vm.SelectionInfo);
        }

        [Fact]
        public void UndoRecordingBlocksTooltipsAndImageCopyAreSwitched()
        {
            using (var p = new TestProject())
            {
                // "0" turns undo recording off and "1" back on; starting an undo block turns it
                // off until "end".
                p.Host.Run(Lisp("(SetUndoRecording \"0\")"));
                Assert.False(Db.UndoRecording);
                p.Host.Run(Lisp("(SetUndoRecording 1)", "(SetUndoRecording \"1\")"));
                Assert.True(Db.UndoRecording);
                p.Host.Run(Lisp("(SetUndoBlockState \"start\")"));
                Assert.False(Db.UndoRecording);

                // a block the LISP program inserted in the undo block goes with its undo
                string inserted;
                using (var tr = Db.TransactionManager.StartTransaction())
                {
                    // The block reference is inserted into model space while the undo block is
                    // open, and its handle is kept for AddToDbProject.
                    var block = new BlockReference(new Point3d(80, 20, 0), ((BlockTable)tr.GetObject(Db.BlockTableId, OpenMode.ForRead))["RC-UGO-IDT-01"]);
                    ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForWrite)).AppendEntity(block);
                    tr.AddNewlyCreatedDBObject(block, true);
                    tr.Commit();
                    inserted = block.Handle.ToString();
                }
                p.SetVars("USERS3", "equipment", "USERS5", "НА1", "USERS4", $"2.5###2.3###OZ-01###НА###{GlobalNames.EquipLibFilePath}###noaddress###НА###False######");
                p.Host.Run(Lisp($"(AddToDbProject \"a###b###{inserted}###500###c\")", "(SetUndoBlockState \"end\")"));
                Assert.True(Db.UndoRecording);
                // One UNDO step erases the block inserted within the block; the tooltip and
                // image-copy flags are then switched in MyCommands.
                p.Host.Run(Lisp("UNDO", "1", "(TlTipIsEnabled \"0\")", "(SetImageCopyFlag \"1\")"));
                Assert.True(Id(inserted).IsErased);
                Assert.False(MyCommands.ToolTipIsEnabled);
                Assert.True(MyCommands.IsCopyImage);
                p.Host.Run(Lisp("(TlTipIsEnabled \"1\")", "(SetImageCopyFlag \"0\")"));
                Assert.True(MyCommands.ToolTipIsEnabled);
                Assert.False(MyCommands.IsCopyImage);
            }
        }

        [Fact]
        public void ScriptUtilitiesTimeAndLog()
        {
            using (var p = new TestProject())
            {
                // In order: nil for the key, timer start and stop, a format error for StProgBar
                // "x", nil for the warning, then an error text and nil each for the unknown
                // "debug" type and the missing message.
                Assert.Equal(Lisp("nil", "nil", "nil", "Ошибка метода StProgBar: Input string was not in a correct format.", "nil", "nil",
                        "Неверный тип лога команды WriteLog: ", "nil", "Неверное число аргументов команды WriteLog ", "nil"),
                    p.Host.Run(Lisp("(IsKeyPressed \"shift\")", "(StTmr \"расстановка\")", "(SpTmr)", "(StProgBar \"Шаги\" \"x\")",
                        "(WriteLog \"warn\" \"проверка предупреждения\")",
                        "(WriteLog \"debug\" \"x\")", "(WriteLog \"info\")")));
                // The log is named by today's date and holds the warning line and the timer
                // message for "расстановка".
                var log = File.ReadAllText(Path.Combine(GlobalNames.LogsDirectoryPath, DateTime.Now.ToString("yyyy-MM-dd") + ".log"));
                Assert.Contains("WARN проверка предупреждения", log);
                Assert.Contains("Операция расстановка выполнена за", log);
            }
        }
    }
}
