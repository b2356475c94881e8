/*
 * Provides AutoCAD commands and Lisp-callable functions for a project made of several drawings.
 * One builds a test specification XML from the equipment library. Another scans a folder for
 * drawings that carry a RUBEZHCAD named-dictionary entry. CopyPostAction renumbers copied loops
 * together with the base loops and then clears GlobalNames.CopyLsList. The zoom functions select
 * and frame a cable segment, and ZoomToCableCheckDwg reports the state of the matching drawing to
 * its Lisp caller through the USERS3 system variable.
 */
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ModulesLibrary.LsItems;
using ModulesLibrary.DWG;
using System.IO;
using ModulesLibrary.Items;
using ModulesLibrary.Names;
using System.Windows.Forms;
using System.Diagnostics;
using MyZoom = ModulesLibrary.utils.ZoomClass;
using System.Xml.Linq;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace BRATENIX
{
    public partial class MyCommands
    {
        /// <summary>
        /// Чтобы не создавать спецификацию в Опсе вручную
        /// временный тестовый код для проверки формирования заголовка коммерческого предложения
        /// </summary>
        public void CreateTestXmlCommercialProposal()
        {
            // Each Equipment element under EquipmentList becomes one SpecItem only if it has all
            // three of the name, article and units attributes. Entries missing any of them are
            // skipped without notice.
            var equipLib = XDocument.Load(GlobalNames.EquipLibFilePath);

            var newXDocument = new XDocument(new XElement("SpecItems"));

            foreach (var equipment in equipLib.Descendants("EquipmentList").Elements("Equipment"))
            {
                if (equipment.Attributes("name").Any() && equipment.Attributes("article").Any() && equipment.Attributes("units").Any())
                {
                    XElement item = new XElement("SpecItem");
                    item.SetAttributeValue("Name", equipment.Attribute("name").Value);
                    // An article that begins with "$$$" is written as an empty string; any other
                    // article is copied unchanged.
                    item.SetAttributeValue("Article", equipment.Attribute("article").Value.StartsWith("$$$") ? "" : equipment.Attribute("article").Value);
                    item.SetAttributeValue("Units", equipment.Attribute("units").Value);
                    // Quantity is always "1", so the file lists each qualifying library entry
                    // exactly once.
                    item.SetAttributeValue("Quantity", "1");
                    newXDocument.Element("SpecItems")?.Add(item);
                }
            }

            // The Save call below needs the folder to exist.
            if (!Directory.Exists(GlobalNames.ProjectDocsDirectoryPath))
            {
                Directory.CreateDirectory(GlobalNames.ProjectDocsDirectoryPath);
            }

            string outPath = Path.Combine(GlobalNames.ProjectDocsDirectoryPath, "Спецификация.xml");
            // Saving to the same path again overwrites the previous test specification.
            newXDocument.Save(outPath);

            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Создан тестовый xml файл спецификации для формирования заголовка коммерческого предложения. Путь: " + outPath + "\n");
        }

        /// <summary>
        /// перебираются чертежи из выбранной папки и определяется, создавался ли файл в другой САПР
        /// </summary>
        [CommandMethod("SearchRCadDwg")]
        public void SearchRCadDwg()
        {
            // Only AutoCAD runtime exceptions are caught and logged here; other exception types
            // propagate to the caller.
            try
            {
                // pm stays null when the folder dialog is cancelled, which is why later calls
                // guard it.
                ProgressMeterWrapper? pm = null;
                List<string> list = new List<string>();
                using (var folderDialog = new FolderBrowserDialog())
                {
                    folderDialog.RootFolder = Environment.SpecialFolder.Desktop;

                    if (folderDialog.ShowDialog() == DialogResult.OK)
                    {
                        // The search is recursive, so drawings in every subfolder of the chosen
                        // folder are included.
                        var dwgFileList = Directory.GetFiles(folderDialog.SelectedPath, "*.dwg", SearchOption.AllDirectories);
                        // The meter gets one step more than the file count; that extra step is
                        // consumed only when matches are written out.
                        pm = new ProgressMeterWrapper(dwgFileList.Length + 1, "Поиск dwg SelvetraCAD:", false);
                        foreach (var file in dwgFileList)
                        {
                            // A file whose database cannot be obtained gives null and is skipped,
                            // but the meter still advances for it.
                            using (var db = AcDbHelper.GetDb(file))
                            {
                                if (db != null)
                                {
                                    using (Transaction tr = db.TransactionManager.StartTransaction())
                                    {
                                        DBDictionary nod = tr.GetObject(db.NamedObjectsDictionaryId, OpenMode.ForRead) as DBDictionary;
                                        // A drawing qualifies as soon as its named objects
                                        // dictionary contains the RUBEZHCAD key. The transaction
                                        // only reads and is never committed.
                                        if (nod.Contains("RUBEZHCAD"))
                                        {
                                            list.Add(file);
                                        }
                                    }
                                }
                            }
                            if (pm != null)
                            {
                                pm.MeterProgress();
                            }
                        }
                    }
                }
                if (list.Any())
                {
                    pm?.MeterProgress();
                    // The header is inserted after the scan so that it becomes the first line of
                    // the text file.
                    list.Insert(0, "Список dwg файлов созданных в SelvetraCAD:");
                    // The file goes to the desktop with the current date as year-month-day; the
                    // escaped hyphens stay literal under any culture. A second run on the same day
                    // overwrites the file.
                    string outPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "Rcad dwg list " + DateTime.Now.ToString(@"yyyy\-MM\-dd") + ".txt");
                    File.WriteAllLines(outPath, list, Encoding.UTF8);
                    if (MessageBox.Show("Открыть файл?", "Результаты экспорта") == DialogResult.OK)
                    {
                        // Process.Start on a file path opens it with the application associated
                        // with .txt files.
                        Process.Start(outPath);
                    }
                }
                pm?.Stop();
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Logger.Error(ex, "Ошибка SearchRCadDwg");
            }
        }

        [LispFunction("CopyPostAction")]
        public ResultBuffer? CopyPostAction(ResultBuffer args)
        {
            ResultBuffer? resbuf = null;
            try
            {
                // The copied loops are written to the database first, and only then merged with
                // the base loops for renumbering.
                GenXmlHelper.AppendToDb(GlobalNames.CopyLsList);
                // Loops of type interface_485 and address are left out of renumbering.
                var tmpLsList = TypicalFloorsData.BaseLsList.Concat(GlobalNames.CopyLsList).Where(x => x.Type != "interface_485" && x.Type != "address").ToList();
                // Box position data is read from the fittings database for the drawing id that
                // DwgHelper.GetDwgId returns for an empty argument.
                var boxPosInfos = GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath, DwgHelper.GetDwgId(""));
                var renumbedBoxes = new List<Box>();
                // Loops are ordered by the lowest start Y of their segments, so they are processed
                // bottom-up; minimum Y values 100 and 40 put the 40 loop first. A loop with no
                // segments makes Min throw, which the catch below handles.
                var tmpLs = tmpLsList.OrderBy(x => x.Segments.Min(y => y.Line.StartPoint.Y)).ToList();
                // Loops are grouped by GetIdSameEquipPrefix. The lookup inside the loop always
                // finds its key, because the dictionary is built from the same list.
                var equipIdPosDict = tmpLs.GroupBy(x => x.GetIdSameEquipPrefix())
                                .ToDictionary(x => x.Key, x => x.ToList());
                var notFreePos = new List<string>();
                foreach (Ls ls in tmpLs)
                {
                    ls.IsWatched = true;
                    // Each loop receives the other members of its group, with itself excluded by
                    // Except. Designations found to be taken are gathered into notFreePos.
                    ls.Renumber(boxPosInfos, renumbedBoxes, true, equipIdPosDict[ls.GetIdSameEquipPrefix()].Except(new List<Ls> { ls }).ToList(), notFreePos, false);
                }
                if (notFreePos.Any())
                {
                    // Duplicates are removed only in the message, so each occupied designation is
                    // reported once.
                    ErrorInfo.Add("При перенумерации по шлейфу позиционные обозначения " + string.Join(", ", notFreePos.Distinct().ToArray()) +
                                  " оказались занятыми в проекте. Вместо них присвоены первые свободные позиционные обозначения.");
                }
                // Boxes collected while renumbering the loops are renumbered in one pass after all
                // loops are done.
                GenFittingHelper.RenumBox(renumbedBoxes, boxPosInfos);
                // The list is cleared only on success, so the next copy operation does not append
                // the same loops again.
                GlobalNames.CopyLsList.Clear();
                // This buffer is the value returned to Lisp; it stays null if any earlier step
                // throws.
                resbuf = AcDbHelper.UpdateTelepsNames(true);
                // The undo history is cleared after renumbering, and undo recording is switched
                // back on in the finally block.
                UndoHelper.ClearAllUndoStack(DwgHelper.GetDwgId(""), "Мультиплицирование этажей");
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода CopyPostAction:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CopyPostAction: " + ex.Message + "\n");
            }
            finally
            {
                // Runs on both success and failure; passing false re-enables undo recording on the
                // working database.
                HostApplicationServices.WorkingDatabase.DisableUndoRecording(false);
            }
            return resbuf;
        }

        /// <summary>
        /// Проверка по списку чертежей есть ли хотя бы один этаж на чертеже
        /// </summary>
        [LispFunction("IsAnyFloorInProject")]
        public static string IsAnyFloorInProject(ResultBuffer args)
        {
            // The check runs only when the function is called with no arguments; any argument
            // skips straight to "2".
            if (args == null)
            {
                try
                {
                    var dwgList = DwgHelper.GetProjectDwgsInfo(null);
                    List<Floor> projFloors = new List<Floor>();
                    foreach (var dwg in dwgList)
                    {
                        // Floor areas from each project drawing are merged into a single list.
                        projFloors.AddRange(AcDbHelper.GetDwgAreas(dwg.Path, ItemTypes.Floor).OfType<Floor>());
                    }
                    // Return codes: "1" means the user chose to open the floor manager, and "0"
                    // means they declined. "2" covers three cases: floors were found, arguments
                    // were passed, or an exception was logged.
                    if (!projFloors.Any())
                    {
                        if (MessageBox.Show("Структурная схема не может быть создана, так как не найдено ни одного этажа. \n\n Открыть менеджер этажей?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            return "1";
                        }
                        else
                        {
                            return "0";
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.Error(ex, "Ошибка метода IsAnyFloorInProject:");
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода IsAnyFloorInProject: " + ex.Message + "\n");
                }
            }
            return "2";
        }

        [LispFunction("ZoomToCable")]
        public void ZoomToCable(ResultBuffer args)
        {
            try
            {
                if (args != null)
                {
                    // Only the first argument is read, as the cable handle string; any further
                    // arguments are ignored.
                    string cableHandle = args.AsArray()[0].Value.ToString();
                    if (!string.IsNullOrEmpty(cableHandle))
                    {
                        Database db = HostApplicationServices.WorkingDatabase;

                        using (Transaction tr = db.TransactionManager.StartTransaction())
                        {
                            try
                            {
                                // When the handle resolves to an object in the working database,
                                // that object becomes the implied (pickfirst) selection.
                                if (cableHandle.IsHandleValid(out ObjectId res, db))
                                {
                                    Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(new ObjectId[] { res });
                                }
                                tr.Commit();
                            }
                            catch (System.Exception ex)
                            {
                                // A selection failure is logged but does not stop the zoom,
                                // because the segment lookup below uses the loop database file,
                                // not the drawing.
                                tr.Abort();
                                Logger.Error(ex);
                            }
                        }

                        var seg = GenXmlHelper.GetLsSegmByCableHandle(GlobalNames.LsDbFilePath, cableHandle);
                        if (seg != null)
                        {
                            Point3d point1 = seg.Line.StartPoint;
                            Point3d point2 = seg.Line.EndPoint;
                            // The midpoint of the segment: a start of (0,0) and an end of (100,40)
                            // give (50,20).
                            double x = point1.X + (point2.X - point1.X)/2;
                            double y = point1.Y + (point2.Y - point1.Y)/2;
                            // The half-size of the window is 20 times the current drawing's scale
                            // coefficient; a coefficient of 5 gives a 200×200 window around the
                            // midpoint.
                            double halfZoomSize = DwgHelper.GetProjectDwgsInfo(new List<string> { DwgHelper.GetDwgId("") }).First().ScaleCoeff*20;
                            Point3d insPoint = new Point3d(x, y, 0);
                            // point3 is the upper-left corner and point4 the lower-right corner of
                            // the zoom window.
                            Point3d point3 = new Point3d(insPoint.X - halfZoomSize, insPoint.Y + halfZoomSize, 0);
                            Point3d point4 = new Point3d(insPoint.X + halfZoomSize, insPoint.Y - halfZoomSize, 0);
                            MyZoom.Zoom(point3, point4, new Point3d(), 1);
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("Сегмент кабеля не найден на чертеже, возможно он был удален.", "Сегмент не найден", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Asterisk);
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода ZoomToCable:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ZoomToCable: " + ex.Message + "\n");
            }
        }

        [LispFunction("ZoomToCableCheckDwg")]
        public void ZoomToCableCheckDwg(ResultBuffer args)
        {
            try
            {
                if (args != null)
                {
                    string dwgId = args.AsArray()[0].Value.ToString();
                    string? filePath = null;
                    // The lookup runs before the empty-id check; it fills filePath whenever the id
                    // is listed in the project file.
                    bool res = CheckForOpenedDwg(dwgId, ref filePath);
                    // USERS3 is cleared first, so an empty id, a declined prompt or an unknown
                    // drawing all leave it empty for the Lisp caller.
                    Application.SetSystemVariable("USERS3", "");
                    if (!string.IsNullOrEmpty(dwgId))
                    {
                        if (res)
                        {
                            // Names are compared as full paths, and the matching open document is
                            // made active.
                            if (filePath != Application.DocumentManager.MdiActiveDocument.Name)
                            {
                                foreach (Document doc in Application.DocumentManager)
                                {
                                    if (doc.Name == filePath)
                                    {
                                        Application.DocumentManager.MdiActiveDocument = doc;
                                    }
                                }
                            }
                            // The "0###" prefix plus the path tells the caller that the drawing is
                            // already open and now active.
                            Application.SetSystemVariable("USERS3", "0###" + filePath);
                        }
                        else
                        {
                            if (MessageBox.Show("Чертеж, содержащий данный отрезок, в данный момент не открыт. Открыть чертеж?", "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                            {
                                if (filePath != null)
                                {
                                    // The "1###" prefix tells the caller to open the drawing;
                                    // nothing is written when the id was not found in the project
                                    // file.
                                    Application.SetSystemVariable("USERS3", "1###" + filePath);
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода ZoomToCableCheckDwg:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ZoomToCableCheckDwg: " + ex.Message + "\n");
            }
        }

        private bool CheckForOpenedDwg(string dwgId, ref string filePath)
        {
            var openedDocNames = new List<string>();
            // The names of open documents are collected once and then compared by exact,
            // case-sensitive string equality.
            foreach (Document doc in Application.DocumentManager)
            {
                openedDocNames.Add(doc.Name);
            }
            // The project file is loaded from disk on every call.
            var projectXml = XDocument.Load(Path.Combine(GlobalNames.CurrentProjectDirPath, GlobalNames.ProjectFileName));
            XElement dwgFilesList;
            dwgFilesList = projectXml.Root?.Element("DwgFiles");
            if (dwgFilesList != null)
            {
                foreach (XElement file in dwgFilesList.Elements())
                {
                    XElement idEl = file.Element("Id");
                    if (idEl != null && idEl.Value == dwgId)
                    {
                        XElement nameEl = file.Element("FileName");
                        if (nameEl != null)
                        {
                            // filePath is set even when the drawing is not open, which lets the
                            // caller offer to open it.
                            filePath = Path.Combine(GlobalNames.ProjectDwgDirectoryPath, nameEl.Value);
                            if (openedDocNames.Contains(filePath))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            // false when no entry matches or the matching drawing is not open; in the latter case
            // filePath still holds the path of the last matching entry.
            return false;
        }
    }
}
