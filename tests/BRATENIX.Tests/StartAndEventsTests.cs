/*
 * Starts the host on a TestProject and checks what happens at start-up and on drawing events. It
 * covers the check and load run when the project drawing is opened, the archiving of a leftover
 * bak database and the pruning of dated logs. It also covers how erasing a recorded block or a
 * floor changes the equipment records, and what QSAVE and stopping the host leave on disk. Each
 * test builds its own project in a using block, and anything that must exist before start goes in
 * the beforeStart action.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace BRATENIX.Tests
{
    public class StartAndEventsTests
    {
        [Fact]
        public void OpeningAProjectDrawingChecksAndLoadsTheProject()
        {
            // A bak file left by an unclean exit is archived and replaced by a fresh copy.
            using (var p = new TestProject(x => File.WriteAllText(x.DbPath("db_proj_equip.bak"), "<EquipmentList />")))
            {
                Assert.Contains("---- Проверка завершена ----", p.Output);
                Assert.True(File.Exists(Path.Combine(p.Dir, "RCL", "db_equip.xml")));
                var zip = Assert.Single(Directory.GetFiles(Path.Combine(p.Dir, "RCPD"), "bak_*.zip"));
                using (var archive = Ionic.Zip.ZipFile.Read(zip))
                    Assert.EndsWith("/db_proj_equip.bak", Assert.Single(archive.Entries).FileName);
                // The bak now lists the handles of db_proj_equip.xml in the order TestProject
                // wrote them (panel, then the two detectors), not the empty list written before
                // start.
                Assert.Equal(new[] { p.Ppk, p.Detector, p.Detector2 }, p.Handles(p.DbPath("db_proj_equip.bak")));
            }
        }

        [Fact]
        public void StartDeletesTheOldestDatedLogsOverTheLimit()
        {
            string logs = null;
            using (new TestProject(x =>
                   {
                       // The limit goes into the global settings before the host starts, so the
                       // start-up pass already sees it.
                       var settings = XDocument.Load(GlobalNames.RcSettingsGlobPath);
                       settings.Root.Element("COMMON").Element("LogFileMaxCnt").Value = "2";
                       settings.Save(GlobalNames.RcSettingsGlobPath);
                       logs = GlobalNames.LogsDirectoryPath;
                       if (Directory.Exists(logs))
                           Directory.Delete(logs, true); // earlier runs' logs of other days would be the newest
                       Directory.CreateDirectory(logs);
                       foreach (var name in new[] { "2020-01-01", "2020-01-02", "2020-01-03", "2020-01-04", "2020-01-05", "notes" })
                           File.WriteAllText(Path.Combine(logs, name + ".log"), "");
                   }))
            {
                // With a limit of 2, 2020-01-03 must be gone and 2020-01-05 kept, while notes,
                // whose name is no date, stays in place.
                var left = Directory.GetFiles(logs).Select(Path.GetFileNameWithoutExtension).ToList();
                Assert.DoesNotContain("2020-01-03", left);
                Assert.Contains("2020-01-05", left);
                Assert.Contains("notes", left);
            }
        }

        [Fact]
        public void ErasingARecordedBlockDropsItsRecordAndSavingWritesIt()
        {
            using (var p = new TestProject())
            {
                Assert.Equal(3, GenXmlHelper.GetEquipments().Count);
                // ERASE takes the entity part of the handle (BlockHandle), while the databases
                // store the full "entity#time" form (FullHandle); the blank line ends the
                // selection.
                p.Host.Run("ERASE\n" + p.BlockHandle + "\n\n");
                Assert.Equal(2, GenXmlHelper.GetEquipments().Count);
                // The erase changes only the in-memory records; the file on disk still lists the
                // detector until QSAVE writes it.
                Assert.Contains(p.FullHandle, p.Handles(p.DbPath("db_proj_equip.xml")));

                p.Host.Run("QSAVE\n");
                Assert.DoesNotContain(p.FullHandle, p.Handles(p.DbPath("db_proj_equip.xml")));
            }
        }

        [Fact]
        public void ErasingAFloorTakesItsEquipmentOutOfTheFloor()
        {
            using (var p = new TestProject())
            {
                Assert.All(GenXmlHelper.GetEquipments(), x => Assert.Equal(1, ((BaseEquipment)x).Location.FloorNum));
                p.Host.Run("ERASE\n" + p.FloorHandle + "\n\n");
                // After the floor is erased, every record's floor number goes from 1 to -100.
                Assert.All(GenXmlHelper.GetEquipments(), x => Assert.Equal(-100, ((BaseEquipment)x).Location.FloorNum));
            }
        }

        [Fact]
        public void ClosingTheLastProjectDrawingUnsavedKeepsTheDatabaseAndCleansUp()
        {
            using (var p = new TestProject())
            {
                p.Host.Run("ERASE\n" + p.BlockHandle + "\n\n");
                // Stopping without a save leaves the file as it was, removes any .bak from RCPD
                // and resets the current project setting to none.
                p.Host.Stop();
                Assert.Contains(p.FullHandle, p.Handles(p.DbPath("db_proj_equip.xml")));
                Assert.Empty(Directory.GetFiles(Path.Combine(p.Dir, "RCPD"), "*.bak"));
                Assert.Equal("none", XmlConfigWorker.Read(SettingsNames.KeyCurrentProject, SettingsNames.SectionPaths));
            }
        }
    }
}
