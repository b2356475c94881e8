/*
 * Builds timestamped zip backups of the current project and deletes the oldest ones beyond a
 * configured count. It also holds two small helpers: one for the backup interval and one for a
 * one-time warning. CreateBackup reads the backup count and current project from the XML config,
 * stages copies in a temporary folder and writes the archive into the project's backup folder. It
 * then prunes older archives. A full backup first flushes the in-memory database and re-saves open
 * project drawings, so unsaved work is captured; a partial backup zips the files as they are on
 * disk. GlobalNames.IsNowBackupSave stays raised for the whole run.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using Autodesk.AutoCAD.DatabaseServices;
using Ionic.Zip;
using ModulesLibrary.DWG;
using ModulesLibrary.Names;
using System;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Encoding = System.Text.Encoding;

namespace ModulesLibrary.utils
{
    public static class BackupHelper
    {
        /// <summary>
        /// Static, so once set it holds for the rest of the process unless something sets it back
        /// to false.
        /// </summary>
        public static bool IsShowedWarningSaveMessage { get; set; } = false;

        /// <summary>
        /// Shows the advice message box only while IsShowedWarningSaveMessage is false, then sets
        /// it, so later calls do nothing.
        /// </summary>
        public static void ShowSaveWarning()
        {
            if (!IsShowedWarningSaveMessage)
            {
                MessageBox.Show(@"В связи с изменением механизма создания резервных копий, рекомендуем периодически " +
                                @"сохранять проект по кнопке панели SelvetraCAD.", @"Внимание", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);

                IsShowedWarningSaveMessage = true;
            }
        }

        /// <summary>
        /// Normalises a backup interval: 0 becomes 10, a value above 120 is cut to 120, and any
        /// other value is returned unchanged; for example 0 gives 10, 45 gives 45 and 150 gives
        /// 120.
        /// </summary>
        public static int GetRightInterval(int currentInterval)
        {
            if (currentInterval != 0 && currentInterval <= 120)
                return currentInterval;
            return currentInterval == 0 ? 10 : 120;
        }

        public static bool IsBackupCreationEnabled { get; set; } = true;

        public static Stopwatch Stopwatch { get; set; } = new Stopwatch();

        /// <summary>
        /// isFullBackup chooses between flushing and re-saving current data and zipping stored
        /// files; isNewState only adds " Full" to the archive name.
        /// </summary>
        public static void CreateBackup(bool isFullBackup = true, bool isNewState = false)
        {
            var isShowMessage = true;
            var zipPath = string.Empty;
            // Exceptions in the try block below are caught, so this flag is lowered by the last
            // line after a failed run as well.
            GlobalNames.IsNowBackupSave = true;

            try
            {
                var strCntBackup = XmlConfigWorker.Read(SettingsNames.KeyCntBackup, SettingsNames.SectionBackup);
                var prCurrentProject = XmlConfigWorker.Read(SettingsNames.KeyCurrentProject, SettingsNames.SectionPaths);

                // With no current project ("none") or a non-numeric backup count, nothing is
                // created or pruned.
                if (prCurrentProject != "none")
                {
                    if (int.TryParse(strCntBackup, out var cntBackup))
                    {
                        // A stored count of 0 means keeping 10 archives.
                        if (cntBackup == 0)
                            cntBackup = 10;

                        // Проверяем существует ли папка Backup в текущем проекте
                        if (!Directory.Exists(GlobalNames.BackupFolderPath))
                            Directory.CreateDirectory(GlobalNames.BackupFolderPath);

                        // Если произошел какой-то сбой и временная папка - существует, 
                        // Удаляем временную папку
                        if (Directory.Exists(GlobalNames.BackupTempDirectoryPath))
                            Utils.DeleteDirectory(GlobalNames.BackupTempDirectoryPath, recursive: true);

                        // Recreated empty so the staged copies below start from a known state; it
                        // is not removed at the end and is cleared at the start of the next call.
                        Directory.CreateDirectory(GlobalNames.BackupTempDirectoryPath);
                        // The name is year-month-day, a space, then hour_minute_second, plus "
                        // Full" when isNewState; pruning later turns this name back into a date
                        // through ToDate.
                        zipPath = Path.Combine(GlobalNames.BackupFolderPath,
                            DateTime.Now.ToString("yyyy\\-MM\\-dd HH\\_mm\\_ss") +
                            (isNewState ? " Full" : string.Empty) + ".zip");
                        var isZipFileCreateSuccessfully = true;
                        using (var zip = new ZipFile())
                        {
                            // Entry names the default zip encoding cannot represent, such as
                            // Cyrillic file names, are stored in UTF-8.
                            zip.AlternateEncoding = Encoding.UTF8;
                            zip.AlternateEncodingUsage = ZipOption.AsNecessary;

                            //Добавляем папку из проекта с документами
                            if (Directory.Exists(GlobalNames.ProjectDocsDirectoryPath))
                                zip.AddDirectory(GlobalNames.ProjectDocsDirectoryPath, "Docs");

                            // Если полный Backup - сохраняем БД из памяти на диск
                            if (isFullBackup)
                            {
                                // Must run before the copies below, otherwise the staged XML would
                                // miss changes held only in memory.
                                GenXmlHelper.SaveDbMemToDisk(true, true);

                                // Копируем все файлы из папки RCPD и DWG
                                FileSystem.CopyDirectory(GlobalNames.ProjectDbDirectoryPath,
                                    GlobalNames.BackupTempDirectoryPath);
                                // The database and drawing folders are both merged into the same
                                // flat staging folder.
                                FileSystem.CopyDirectory(GlobalNames.ProjectDwgDirectoryPath,
                                    GlobalNames.BackupTempDirectoryPath);

                                // Only the staged XML copies are collected; they receive the
                                // per-drawing changes below and are the ones zipped, so the
                                // project's own XML files stay as they were.
                                var projectDbPath =
                                    Directory.GetFiles(GlobalNames.BackupTempDirectoryPath)
                                        .Where(x => Path.GetExtension(x) == ".xml")
                                        .ToList();
                                // Only writable documents that DwgHelper reports as project
                                // drawings are re-saved.
                                var openedDwgs = Application.DocumentManager
                                    .OfType<Document>()
                                    .Where(doc => DwgHelper.IsDwgInProject(doc.Name) && !doc.IsReadOnly).ToList();
                                foreach (var openedDwg in openedDwgs)
                                {
                                    var dwgName = Path.GetFileName(openedDwg.Name);

                                    try
                                    {

                                        // Overwrites the staged copy of this drawing with its
                                        // current in-memory state.
                                        openedDwg.Database.SaveAs(
                                            Path.Combine(GlobalNames.BackupTempDirectoryPath, dwgName),
                                            DwgVersion.Newest);

                                        var dwgId = DwgHelper.GetDwgId(openedDwg.Name);

                                        // Each staged XML whose file name appears in DbForBakList
                                        // gets this drawing's changes; the last argument is true
                                        // only for the file named like the LS database.
                                        foreach (var dbPath in projectDbPath)
                                        {
                                            var fileName = Path.GetFileName(dbPath);
                                            if (GlobalNames.DbForBakList().Select(Path.GetFileName).Contains(fileName))
                                            {
                                                var isLsDb =
                                                    fileName == Path.GetFileName(GlobalNames.LsDbFilePath);
                                                GenXmlHelper.SaveDbChanges(dbPath, dwgId, isLsDb);
                                            }
                                        }

                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure is logged and echoed, and the loop moves on to
                                        // the next drawing.
                                        Logger.Error(ex, $@"Ошибка сохранения файла {dwgName} во время бекапа.");
                                        if (isShowMessage)
                                            Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                                                $@"Ошибка сохранения файла {dwgName} во время бекапа" + "\n");
                                    }
                                }

                                // XML entries come from the staging folder, while .rdt files are
                                // taken directly from the project database folder; both go under
                                // RCPD.
                                foreach (var file in projectDbPath.Concat(Directory
                                             .GetFiles(GlobalNames.ProjectDbDirectoryPath, "*.rdt")))
                                {
                                    zip.AddFile(file, "RCPD");
                                }

                                // Добавляем в zip dwg файлы
                                foreach (var file in Directory.GetFiles(GlobalNames.BackupTempDirectoryPath, "*.dwg"))
                                {
                                    zip.AddFile(file, "DWG");
                                }
                            }
                            else
                            {
                                // Если неполный Backup
                                // Добавляем в zip xml и rdt файлы
                                foreach (var file in Directory.GetFiles(GlobalNames.ProjectDbDirectoryPath).Where(x =>
                                             Path.GetExtension(x) == ".xml" || Path.GetExtension(x) == ".rdt").ToList())
                                {
                                    // No flush and no drawing re-save here, so the archive holds
                                    // only what is already on disk.
                                    zip.AddFile(file, "RCPD");
                                }

                                // Добавляем в zip dwg файлы
                                foreach (var file in Directory.GetFiles(GlobalNames.ProjectDwgDirectoryPath, "*.dwg"))
                                {
                                    zip.AddFile(file, "DWG");
                                }
                            }

                            // Добавляем папку RCL
                            zip.AddDirectory(GlobalNames.ProjectLibDirectoryPath, "RCL");
                            // Добавляем папку Settings
                            zip.AddDirectory(GlobalNames.ProjectSettingsPath, "SETTINGS");
                            // Добавляем файл проекта
                            zip.AddFile(GlobalNames.CurrentProjectDirPath + "\\" + GlobalNames.ProjectFileName, "");

                            // A failed save clears isZipFileCreateSuccessfully, which skips the
                            // success message and the pruning below.
                            try
                            {
                                zip.Save(zipPath);
                            }
                            catch (Exception ex)
                            {
                                isZipFileCreateSuccessfully = false;
                                Logger.Error(ex, @"Ошибка сохранения файлов во время бекапа");
                                if (isShowMessage)
                                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                                        @"Ошибка сохранения файлов во время бекапа" + "\n");
                            }
                        }

                        if (isZipFileCreateSuccessfully)
                        {
                            Logger.Info(@"Создание резервной копии проекта. Путь к файлу: " + zipPath);
                            if (isShowMessage)
                                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                                    @"Путь к резервной копии проекта: " + zipPath + "\n");
                            // Only top-level .zip files count, and nothing is deleted while their
                            // number does not exceed cntBackup.
                            var zFiles = Directory.GetFiles(GlobalNames.BackupFolderPath, @"*.zip",
                                System.IO.SearchOption.TopDirectoryOnly);
                            var dcDates = new Dictionary<DateTime, string>();
                            if (zFiles.Length > cntBackup)
                            {
                                foreach (var zFile in zFiles)
                                {
                                    var fileName = Path.GetFileNameWithoutExtension(zFile);
                                    if (fileName == null) continue;
                                    // Files are keyed by the date ToDate parses from their names;
                                    // a later file with an already recorded date is not added, so
                                    // it is neither counted nor deleted.
                                    var fileDate = fileName.ToDate();
                                    if (!dcDates.ContainsKey(fileDate))
                                        dcDates.Add(fileDate, zFile);
                                }

                                // Deletes the archive with the oldest date until cntBackup remain;
                                // with cntBackup 10 and 12 distinct dates, the two oldest are
                                // removed.
                                while (dcDates.Count > cntBackup)
                                {
                                    var firstElement = dcDates.OrderBy(i => i.Key).First().Key;
                                    if (dcDates.ContainsKey(firstElement))
                                    {
                                        FileSystem.DeleteFile(dcDates[firstElement]);
                                        dcDates.Remove(firstElement);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure above ends here: it is logged and echoed to the active editor, and
                // nothing is rethrown.
                Logger.Error(ex, @"Ошибка создания backup:");
                if (isShowMessage)
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(@"Ошибка создания backup" + "\n");
            }

            GlobalNames.IsNowBackupSave = false;
        }
    }
}
