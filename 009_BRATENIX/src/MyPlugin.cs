/*
 * Hooks into AutoCAD as an extension application. On load it subscribes to document creation, logs
 * the program and AutoCAD versions and trims old log files; on unload it unsubscribes and kills
 * helper processes listed by name. The per-document handler loads a VLX package into each new
 * document. For writable drawings that belong to a project it subscribes command events, and only
 * when this is the first open project drawing it repairs and migrates the project's XML databases,
 * archives leftover .bak files and adjusts settings. Each method wraps its body in one try block,
 * so a caught failure skips the remaining steps and is logged and echoed to the command line.
 */
using System;
using System.Collections.Generic;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using ModulesLibrary;
using ModulesLibrary.DWG;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;
using ModulesLibrary.Utils;
using ModulesLibrary.utils;
using System.IO;
using System.Linq;
using Names = ModulesLibrary.Names;

namespace BRATENIX
{
    /// <summary>
    /// AutoCAD finds this class through IExtensionApplication. It has no fields of its own; state
    /// shared between steps lives in static helpers such as GlobalNames, UserOptions and
    /// BackupHelper.
    /// </summary>
    public class MyPlugin : IExtensionApplication
    {
        #region Initialize and Terminate
        void IExtensionApplication.Initialize()
        {
            try
            {
                // Subscribed first, so documents created later still get the handler even if the
                // version or log steps below throw.
                Application.DocumentManager.DocumentCreated += DocumentCreatedHandle;

                var versionFilePath = $@"{Names.GlobalNames.ProgDirPath}\version.txt";
                // Only the first line of version.txt is used, and a missing file gives "-". An
                // existing but empty file makes First() throw, which ends Initialize in the catch
                // below.
                var version = File.Exists(versionFilePath) ? File.ReadAllLines(versionFilePath).First() : "-";
                Logger.Info($"Запуск программы. Версия SelvetraCAD: {version}");

                var acad = Common.Helpers.AutoCad.AcadInstance.AutoCad;
                // The AutoCAD COM instance may be null; the version line is then skipped rather
                // than failing.
                if (!(acad is null))
                {
                    Logger.Info($"Запущенная версия AutoCAD: {AcadHelper.GetAcadYear(acad.Version)} {acad.Version}");
                }

                // A missing log folder is created and nothing is pruned on that run; pruning
                // happens only when the folder already exists.
                if(!Directory.Exists(Names.GlobalNames.LogsDirectoryPath)) { Directory.CreateDirectory(Names.GlobalNames.LogsDirectoryPath); }
                else
                {
                    var logNamesDict = new System.Collections.Generic.Dictionary<DateTime, string>();
                    var logFiles = Directory.GetFiles(Names.GlobalNames.LogsDirectoryPath, "*.log", SearchOption.TopDirectoryOnly);
                    // An unparsable setting leaves maxLogCnt at 0, and a 0 from either parsing or
                    // failure falls back to a limit of 15.
                    _ = int.TryParse(XmlConfigWorker.Read(Names.SettingsNames.KeyLogFileCnt, Names.SettingsNames.SectionCommon),
                        out int maxLogCnt);
                    if (maxLogCnt == 0) maxLogCnt = 15;
                    // Pruning starts only when the raw count of .log files exceeds the limit, and
                    // that count includes files whose names are not dates.
                    if (logFiles.Length > maxLogCnt)
                    {
                        foreach (var lf in logFiles)
                        {
                            var fName = Path.GetFileNameWithoutExtension(lf);
                            if (fName == null) continue;
                            // Only names made of exactly three dash-separated parts count, read as
                            // year, month and day. Three parts that do not form a valid date make
                            // int.Parse or the DateTime constructor throw into the catch.
                            var fNameParts = fName.Split('-');
                            if (fNameParts.Count() != 3) continue;
                            var dt = new DateTime(int.Parse(fNameParts[0]), int.Parse(fNameParts[1]), int.Parse(fNameParts[2]));
                            // Keyed by date, so when two files resolve to the same day only the
                            // first one seen is kept, and the other is never deleted.
                            if (!logNamesDict.ContainsKey(dt))
                            {
                                logNamesDict.Add(dt, lf);
                            }
                        }
                        if (!logNamesDict.Any()) return;
                        // The oldest dated logs are deleted first until the dated count reaches
                        // the limit. With a limit of 15 and 18 dated logs, the count goes 17, 16,
                        // 15, and the loop stops after three deletions.
                        var ostLogsCnt = logNamesDict.Count;
                        foreach (var l in logNamesDict.OrderBy(i => i.Key))
                        {
                            if (logNamesDict.ContainsKey(l.Key))
                            {
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(logNamesDict[l.Key]);
                                ostLogsCnt--;
                            }
                            if (ostLogsCnt <= maxLogCnt) break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and also printed on the active document's command line.
                Logger.Error(ex, "Ошибка метода Initialize:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода Initialize: {ex.Message}\n");
            }
        }

        void IExtensionApplication.Terminate()
        {
            try
            {
                // Mirrors the subscription in Initialize, so the handler is not kept attached
                // after unload.
                Application.DocumentManager.DocumentCreated -= DocumentCreatedHandle;
                // Every running process whose name appears in ComProcessNames is killed, whichever
                // session started it. GetProcessesByName matches names given without the .exe
                // extension.
                foreach (var process in GlobalNames.ComProcessNames
                             .SelectMany(x => System.Diagnostics.Process.GetProcessesByName(x)))
                {
                    // Kill throws when the process has already exited or access is denied. Those
                    // exceptions are not AutoCAD runtime exceptions, so the catch below does not
                    // take them.
                    process.Kill();
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                Logger.Error(ex, "Ошибка метода Terminate:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода Terminate: " + ex.Message + "\n");
            }
        }
        #endregion Initialize and Terminate

        /// <summary>
        /// Проверка и обновление проекта при открытии DWG
        /// </summary>
        private void DocumentCreatedHandle(object sender, DocumentCollectionEventArgs e)
        {
            try
            {
                // Runs for every created document, before the project check, so the VLX package is
                // loaded even into drawings outside a project. The path is built from the
                // assembly's parent directory with backslashes turned into forward slashes.
                Utils.RunSelvetraCad(Application.DocumentManager.MdiActiveDocument,
                    $@"{Utils.AssemblyDirectoryParent.Replace(@"\", @"/")}/{GlobalNames.MainVlxName}");

                // Drawings outside a project stop here; everything below works on the current
                // project's files.
                if (!DwgHelper.IsDwgInProject()) return;


                var doc = Application.DocumentManager.MdiActiveDocument;
                // Read-only drawings get neither the event subscriptions nor any of the checks
                // below.
                if (doc.IsReadOnly) return;
                MyCommands.SubscribeToEvents(doc);
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n ---- Идет проверка проекта ---- \n");
                // Counts the open documents whose names IsDwgInProject accepts. Only a count of
                // exactly one, meaning this drawing, runs the one-time checks; with two project
                // drawings already open the count is 3 and the checks are skipped.
                var isFirstDwg = Application.DocumentManager.OfType<Document>().Count(x => DwgHelper.IsDwgInProject(x.Name)) == 1;
                if (isFirstDwg)
                {
                    Logger.Info("Открытие первого чертежа проекта: " + GlobalNames.CurrentProjectDirPath);
                    GenEquipHelper.UpdateProjectLibs(false);

                    // Collects each article that occurs more than once among the library's
                    // Equipment elements; for example, articles A, B, A give [A].
                    var uniqueArticles = GenXmlHelper.GetAttrListTag(GlobalNames.EquipLibFilePath, "EquipmentList", "Equipment", "article").GroupBy(x => x)
                        .Where(g => g.Count() > 1)
                        .Select(y => y.Key)
                        .ToList();
                    // A duplicate article only warns the user and writes to the log; loading then
                    // continues.
                    if (uniqueArticles.Any())
                    {
                        System.Windows.Forms.MessageBox.Show($"Ошибка дублирования артикулов: {string.Join(", ", uniqueArticles)} \n Работать с проектом до исправления не рекомендуется.",
                            "Внимание", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
                        Logger.Error("Ошибка дублирования артикулов: " + string.Join(", ", uniqueArticles));
                    }

                    // In-memory counters and all undo data are reset at the first drawing, before
                    // InitDwgUndoData below prepares undo data for this drawing.
                    NoAddressEquipLastNum.ClearEquipCategDict();
                    UndoHelper.ClearUndoData("all");
                    // The program's copy of the equipment catalogue overwrites the project's copy
                    // on every first opening, because the overwrite flag is true.
                    File.Copy(Names.GlobalNames.ProgСatCopyEquipFilePath, Names.GlobalNames.ProjСatCopyEquipFilePath, true);
                    // Only the top level of the database folder is searched for .bak files.
                    var newBak = Directory.GetFiles(GlobalNames.ProjectDbDirectoryPath, "*.bak").ToList();
                    if (newBak.Any())
                    {
                        Logger.Warn("При запуске были найдены bak файлы: " + string.Join(", ", newBak.Select(Path.GetFileName)) + ". Возможно был аварийный выход из программы.");
                        // The archive name carries the current time to the second, with
                        // underscores instead of colons, which Windows file names do not allow.
                        var bakFolderName = "bak_" + DateTime.Now.ToString("yyyy-MM-dd HH_mm_ss");
                        var zipBakPath = Path.Combine(GlobalNames.ProjectDbDirectoryPath, bakFolderName + ".zip");
                        var isBakSaved = false;
                        using (var zip = new Ionic.Zip.ZipFile())
                        {
                            // UTF-8 is used for entry names only when needed, so non-ASCII file
                            // names are kept in the archive.
                            zip.AlternateEncoding = System.Text.Encoding.UTF8;
                            zip.AlternateEncodingUsage = Ionic.Zip.ZipOption.AsNecessary;
                            foreach (var bak in newBak)
                            {
                                // Each file is placed in a folder inside the archive that has the
                                // same name as the archive.
                                _ = zip.AddFile(bak, bakFolderName);
                            }
                            try
                            {
                                // A failed save is logged and swallowed, so project loading
                                // continues either way.
                                zip.Save(zipBakPath);
                                isBakSaved = true;
                            }
                            catch (System.Exception ex)
                            {
                                Logger.Error(ex, "Ошибка сохранения архива с bak файлами.");
                            }
                        }
                        // The .bak files are deleted only after the archive was written, so after
                        // a failed save they stay in place for the next start.
                        if (isBakSaved)
                        {
                            foreach (var bak in newBak)
                            {
                                Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(bak);
                            }
                        }
                    }

                    GenXmlHelper.LoadDbInMemory();
                    // Gathers the segment handles from all lines returned by GetLsList and keeps
                    // those seen more than once. For example, handles A, B, A give counts {A:2,
                    // B:1} and the list [A].
                    var duplicatedLsSegHandles = GenXmlHelper.GetLsList(isReadSegments: true, isInitSegments: false).SelectMany(x => x.Segments)
                        .Select(x => x.Handle).GroupBy(x => x).ToDictionary(x => x.Key, y => y.Count())
                        .Where(x => x.Value > 1).Select(x => x.Key).ToList();
                    if (duplicatedLsSegHandles.Any())
                    {
                        Logger.Error("В проекты были найдены и удалены дубликаты хендлов отрезков " +
                                            string.Join(", ", duplicatedLsSegHandles));
                        // The duplicated handles are passed to the removal routine, keyed on the
                        // handle attribute of CommunicLine elements in the line database.
                        GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.LsDbFilePath, "handle", duplicatedLsSegHandles,
                        "CommunicLines", "CommunicLine", true, null, true);
                        duplicatedLsSegHandles.Clear();
                    }
                }

                // These steps run for every writable project drawing, not only the first. This
                // drawing's id is passed to the undo setup and to the zero-length line cleanup.
                var fileName = DwgHelper.GetDwgId();
                UndoHelper.InitDwgUndoData(fileName);
                AcDbHelper.EraseZeroLengthLineInProject(fileName);

                if (isFirstDwg)
                {
                    // A local settings backup is created only if none exists yet, so an earlier
                    // backup is never overwritten here.
                    if (!File.Exists(GlobalNames.XmlBackupPathLocal))
                    {
                        XmlConfigWorker.CreateLocalSettingBackup();
                    }
                    // bool.Parse throws on a missing or non-boolean setting value. That aborts the
                    // rest of the first-drawing checks through the catch below.
                    UserOptions.IsAutoUpdateLead =
                        bool.Parse(XmlConfigWorker.Read(Names.SettingsNames.KeyIsAutoUpdateLead, Names.SettingsNames.SectionCommon));
                    UserOptions.IsCalcAndShowLsLengths =
                        bool.Parse(XmlConfigWorker.Read(Names.SettingsNames.KeyIsCalcAndShowLsLengths, Names.SettingsNames.SectionCommon));

                    // These migrations of the project databases run on every first opening of a
                    // project drawing, not once per project.
                    GenXmlHelper.UpdateUgoNames(GlobalNames.FittingsDbFilePath);
                    GenXmlHelper.UpdateUgoNames(GlobalNames.EquipDbFilePath);
                    GenXmlHelper.AddUserLsNameToAll(GlobalNames.LsDbFilePath);
                    GenXmlHelper.RemoveLsMainInfo(GlobalNames.LsDbFilePath);

                    // changedLsNames receives the line names reported by the port change. Line
                    // entries with those lsName values are then given the type notif_voice_low.
                    GenXmlHelper.ChangePortAttrValue(GlobalNames.EquipDbFilePath, "article",
                        new List<string> { "RBZ-073419", "$$$25", "$$$1111" }, "supportedLsType",
                        new KeyValuePair<string, string>("notif_voice", "notif_voice_low"), out List<string> changedLsNames);
                    GenXmlHelper.AddAttrsByKey(GlobalNames.LsDbFilePath, changedLsNames.ToDictionary(x => x, y => "notif_voice_low"),
                        "lsName", "type", "CommunicLines", "CommunicLine", true);

                    // A key that is missing from the returned dictionary, such as RC-UGO-RISER,
                    // throws KeyNotFoundException when it is indexed below.
                    var ugoSettings = XmlConfigWorker.ReadValueDict(Names.SettingsNames.SectionUgo, 3);
                    // Fittings are matched on type, and riser, break and unit entries get the
                    // configured text written to positText.
                    GenXmlHelper.AddAttrsByKey(GlobalNames.FittingsDbFilePath, new Dictionary<string, string>()
                    {
                        { ItemTypes.Riser, ugoSettings["RC-UGO-RISER"] },
                        { ItemTypes.Break, ugoSettings["RC-UGO-BREAK"] },
                        { ItemTypes.Unit, ugoSettings["RC-UGO-UNIT-01"] }
                    }, "type", "positText", "EquipmentList", "Equipment", false);

                    // Maps old articles to new ones. Keys must be distinct, because the collection
                    // initializer calls Add, which throws on a repeated key; values may repeat,
                    // and two entries here share one target.
                    var articleReplacements = new Dictionary<string, string>()
                    {
                        { "SNR-C1.0105.0110-00", "SNR-$$$3" },
                        { "SNR-C1.0105.0120-00", "SNR-$$$4" },
                        { "SNR-C1.0105.0130-00", "SNR-035296" },
                        { "SNR-C1.0105.0140-00", "SNR-035297" },
                        { "SNR-C1.0105.0210-00", "SNR-035298" },
                        { "SNR-C1.0105.0220-00", "SNR-035299" },
                        { "SNR-C1.0105.0230-00", "SNR-035300" },
                        { "SNR-C1.0105.0240-00", "SNR-035301" },
                        { "K1.0105.0240-00", "SNR-035273" },
                        { "K1.0105.0110-00", "SNR-$$$5" },
                        { "K1.0102.0305-00", "SNR-035290" },
                        { "K1.0102.0310-00", "SNR-$$$6" },
                        { "SNR-C1.0104.0210-00", "SNR-035331" },
                        { "SNR-C1.0104.0201-00", "SNR-$$$7" },
                        { "SNR-C1.0104.0115-00", "SNR-035334" },
                        { "SNR-C1.0104.0202-00", "SNR-$$$8" },
                        { "SNR-C1.0104.0130-00", "SNR-$$$9" },
                        { "SNR-C1.0104.0150-00", "SNR-$$$10" },
                        { "SNR-C1.0103.0103-00", "SNR-035274" },
                        { "SNR-C1.0103.0110-00", "SNR-$$$11" },
                        { "SNR-C1.0103.0120-00", "SNR-185615" },
                        { "SNR-C1.0102.0103-00", "SNR-187347" },
                        { "SNR-035277", "SNR-187347" },
                        { "SNR-C1.0102.0105-00", "SNR-188424" },
                        { "SNR-C1.0102.0106-00", "SNR-187350" },
                        { "SNR-C1.0102.0110-00", "SNR-194997" },
                        { "SNR-C1.0102.0203-00", "SNR-187343" },
                        { "SNR-C1.0102.0303-00", "SNR-187340" },
                        { "SNR-C1.0102.0206-00", "SNR-187320" },
                        { "SNR-C1.0102.0306-00", "SNR-187330" },
                        { "SNR-C1.0108.0110-00", "SNR-035286" },
                        { "SNR-C1.0106.0120-00", "SNR-035288" },
                        { "SNR-C1.0106.0250-00", "SNR-035289" },
                        { "SNR-C1.0106.0380-00", "SNR-035292" },
                        { "SNR-C1.0104.0310-00", "SNR-185612" },
                        { "SNR-C1.0104.0420-00", "SNR-185613" },
                        { "SNR-C1.0101.0101-00", "SNR-220528" },
                        { "SNR-C1.0101.0103-00", "SNR-185589" },
                        { "SNR-C1.0101.0106-00", "SNR-187315" },
                        { "SNR-C1.0101.0110-00", "SNR-194975" },
                        { "SNR-C1.0106.0510-01", "SNR-035481" },
                        { "SNR-C1.0106.0510-00", "SNR-035482" },
                        { "SNR-C1.0106.0430-01", "SNR-035483" },
                        { "SNR-C1.0106.0430-00", "SNR-035484" },
                        { "SNR-C1.0106.0460-01", "SNR-035485" },
                        { "SNR-C1.0106.0460-00", "SNR-035486" },
                        { "SNR-C1.0101.0203-00", "SNR-188054" },
                        { "SNR-C1.0101.0210-00", "SNR-187351" },
                        { "SNR-C1.0101.0303-01", "SNR-035492" },
                        { "SNR-C1.0101.0303-00", "SNR-187212" },
                        { "SNR-C1.0101.0306-00", "SNR-187307" },
                        { "SNR-C1.0101.0310-01", "SNR-035497" },
                        { "SNR-C1.0101.0310-00", "SNR-195131" },
                        { "RBZ-052424", "RBZ-210556" },
                        { "RBZ-119543", "RBZ-237672" },
                        { "RBZ-119544", "RBZ-216603" },
                        { "RBZ-119545", "RBZ-216598" },
                        { "RBZ-119546", "RBZ-216597" },
                        { "RBZ-119547", "RBZ-216605" },
                        { "RBZ-119548", "RBZ-216604" },
                        { "RBZ-119549", "RBZ-216606" },
                        { "RBZ-114729", "RBZ-216599" },
                        { "RBZ-052442", "RBZ-216595" },
                        { "RBZ-052572", "RBZ-052573" }
                    };
                    // Article is both the lookup attribute and the written attribute, so matching
                    // entries are given their new article.
                    GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath, articleReplacements, "article", "article",
                        "EquipmentList", "Equipment", true);

                    // Cabinets get positText from the UGO settings, and entries of type mrkals are
                    // given the type ItemTypes.Krk.
                    GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath,
                        new Dictionary<string, string>() { { ItemTypes.Cabinet, ugoSettings["RC-UGO-SHS-01"] } },
                        "type", "positText", "EquipmentList", "Equipment", false);
                    GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath,
                        new Dictionary<string, string>() { { "mrkals", ItemTypes.Krk } },
                        "type", "type", "EquipmentList", "Equipment", true);

                    // Listed articles are given the NOADDRESS position type through the positType
                    // attribute.
                    var noAddressKeyValue = new Dictionary<string, string>()
                    {
                        { "RBZ-092563", Names.PositionTypes.NOADDRESS },
                        { "RBZ-092565", Names.PositionTypes.NOADDRESS },
                        { "RBZ-092523", Names.PositionTypes.NOADDRESS },
                        { "RBZ-092569", Names.PositionTypes.NOADDRESS },
                        { "RBZ-092567", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC121", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC122", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC123", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC131", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC132", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC133", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC141", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC142", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC143", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC151", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC152", Names.PositionTypes.NOADDRESS },
                        { "STR-SR-DC153", Names.PositionTypes.NOADDRESS },
                        { "RBZ-054962", Names.PositionTypes.NOADDRESS },
                        { "RBZ-054973", Names.PositionTypes.NOADDRESS },
                        { "RBZ-054339", Names.PositionTypes.NOADDRESS },
                        { "RBZ-054543", Names.PositionTypes.NOADDRESS },
                        { "$$$32", Names.PositionTypes.NOADDRESS }
                    };
                    GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath, noAddressKeyValue, "article",
                        "positType", "EquipmentList", "Equipment", true);

                    // This one equipment list feeds both the ceiling-height pass and the
                    // speech-column pass below.
                    var equipment = GenXmlHelper.GetEquipments();
                    // Candidates are full equipment items with an empty ceiling index whose
                    // UgoName starts with any prefix from any key list of CellingHeightDict.
                    var currentEquipment = equipment.OfType<BaseFullEquipment>().Where(x => x.CeilingHeightIndex == string.Empty &&
                        GlobalData.CellingHeightDict.Keys.Any(z => z.Any(u => x.UgoName.StartsWith(u)))).ToList();
                    var ceilingHeightIndexes = new Dictionary<string, string>();
                    // For each prefix list, each matching item gets the 1-based position of the
                    // first UGO in that list whose range contains its mounting height. If the
                    // second UGO is the first match, the index is "2". UGOs without a range entry
                    // are skipped, and an item with no match gets no entry.
                    foreach (var ugoList in GlobalData.CellingHeightDict.Keys)
                    {
                        foreach (var equip in currentEquipment)
                        {
                            if (!ugoList.Any(x => equip.UgoName.StartsWith(x))) continue;
                            foreach (var ugo in GlobalData.CellingHeightDict[ugoList])
                            {
                                if (GlobalData.CellingHeightRangeDict.ContainsKey(ugo) &&
                                    GlobalData.CellingHeightRangeDict[ugo].IsInRange(equip.MountingHeight))
                                {
                                    ceilingHeightIndexes.Add(equip.Handle, $"{GlobalData.CellingHeightDict[ugoList].IndexOf(ugo) + 1}");
                                    break;
                                }
                            }
                        }
                    }
                    // The indexes are written to the ceilingHeight attribute, looked up by handle.
                    GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath, ceilingHeightIndexes, "handle",
                        "ceilingHeight", "EquipmentList", "Equipment", false);

                    // Both queries are deferred, so Any and the loop below each enumerate the
                    // equipment again.
                    var speachColumns = equipment.OfType<SpeachColumn>();
                    var articlesSpeachColumns = speachColumns.Select(x => x.Article).Distinct();
                    if (articlesSpeachColumns.Any())
                    {
                        var speachData = new Dictionary<string, string>();
                        foreach (var sp in articlesSpeachColumns)
                        {
                            // The spl value is read from the equipment library by article. An
                            // empty result is left out of the map and so is not written to the
                            // project database.
                            var s = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", sp),
                                "spl", "EquipmentList", "Equipment");
                            if (s != string.Empty)
                            {
                                speachData.Add(sp, s);
                            }
                        }
                        GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath, speachData, "article",
                        "spl", "EquipmentList", "Equipment", false);
                    }
                    // Each entry pairs an attribute to match with a replacement attribute.
                    // SetAttrByKey receives the replacement first and the match second.
                    var wrongSpeachDict = new Dictionary<KeyValuePair<string, string>, KeyValuePair<string, string>>()
                       {
                            { new KeyValuePair<string, string>("article", "RBZ-123376"), new KeyValuePair<string, string>("article", "RBZ-122616") }
                       };
                    foreach (var wrongArticle in wrongSpeachDict.Keys)
                    {
                        GenXmlHelper.SetAttrByKey(GlobalNames.EquipDbFilePath,
                        new KeyValuePair<string, string>(wrongSpeachDict[wrongArticle].Key, wrongSpeachDict[wrongArticle].Value),
                        new KeyValuePair<string, string>(wrongArticle.Key, wrongArticle.Value), "EquipmentList", "Equipment",
                        false, true);
                    }

                    // Distances written with a decimal comma are changed to use a dot, so "1,5"
                    // becomes "1.5". Values that contain no comma are left out of the update.
                    var notNormalizedDistance = GenXmlHelper.GetDictionaryByKeys(GlobalNames.FittingsDbFilePath, "handle", "distance", false)
                         .Where(x => x.Value.Contains(',')).ToDictionary(x => x.Key, x => x.Value.Replace(',', '.'));
                    GenXmlHelper.SetGroupAttrByKey(GlobalNames.FittingsDbFilePath, "handle", "distance", notNormalizedDistance, "EquipmentList", "Equipment", false);

                    // The returned count is the number of repaired cable segments. A count above
                    // zero is logged as an error and shown on the command line.
                    var repairedCabIdCnt = GenXmlHelper.RepairCabId(GlobalNames.LsDbFilePath);
                    if (repairedCabIdCnt > 0)
                    {
                        Logger.Error($"Исправлена марка у  {repairedCabIdCnt} сегментов кабеля.");
                        Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Исправлена марка у  {repairedCabIdCnt} сегментов кабеля.\n");
                    }
                    // Adds a default cable id of "0" to each subitem of the communication-lines
                    // section in the local settings file.
                    XmlConfigWorker.AddXelementToEachSubitemOfSection(GlobalNames.RcSettingsLocalPath, Names.SettingsNames.SectionCommLines,
                        Names.SettingsNames.KeyDefaultCableId, "0", false);

                    // SAVETIME is read as text, parsed, and replaced only when GetRightInterval
                    // returns a different value. The backup stopwatch is then restarted, so backup
                    // timing counts from this opening.
                    var saveTime = int.Parse(Application.GetSystemVariable("SAVETIME").ToString());
                    var rightInterval = BackupHelper.GetRightInterval(saveTime);
                    if (rightInterval != saveTime)
                    {
                        Application.SetSystemVariable("SAVETIME", rightInterval);
                    }
                    BackupHelper.Stopwatch.Restart();
                }

                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\n ---- Проверка завершена ---- \n");
                // Regen redraws the display once the checks have finished.
                Application.DocumentManager.MdiActiveDocument.Editor.Regen();
            }
            catch (System.Exception ex)
            {
                // Any exception from the steps above is logged and echoed here. Steps after the
                // failing one do not run, and the drawing stays open.
                Logger.Error(ex, "Ошибка метода DocumentCreatedHandle:");
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода DocumentCreatedHandle: " + ex.Message + "\n");
            }
        }
    }
}
