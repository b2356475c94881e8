/*
 * Tests line sorting and length rules, and the round trip of the project's XML databases. Lines
 * are appended to the backup copy, reads see that copy, and SaveDbChanges merges one drawing's
 * changes into the main file at LsDbFilePath. Segment builds a segment with a ready line of the
 * given length along x, so no drawing geometry is needed. The last tests copy library items into
 * the project databases and read them back as typed items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace ModulesLibraryTests
{
    // Line ordering and lengths, and the project databases' round trip through the backup copy.
    public class LinesAndDatabaseTests : IDisposable
    {
        public LinesAndDatabaseTests() => TestProject.Create();
        public void Dispose() => TestProject.Delete();

        /// <summary>
        /// The segment's line is set directly; the drawing id defaults to the test project's
        /// drawing.
        /// </summary>
        private static LsSegment Segment(string lsName, string handle, double length, string dwgId = TestProject.DwgId) =>
            new LsSegment(lsName, lsName, LsTypes.Noaddress, handle, "1", "", "", dwgId)
            {
                _line = new LineSegment3d(new Point3d(0, 0, 0), new Point3d(length, 0, 0))
            };

        /// <summary>Line НШС1 holding the given segments, added to the backup database.</summary>
        private static void AppendLine(params LsSegment[] segments) =>
            GenXmlHelper.AppendToDb(new List<Ls> { new Ls("НШС1", "НШС1", LsTypes.Noaddress, "", "", segments.ToList(), false) });

        /// <summary>Line НШС1 with a segment on this drawing and one on drawing "2", saved from this drawing.</summary>
        private static void SaveSharedLine()
        {
            // One segment belongs to this drawing and one to drawing "2", and both are merged into
            // the main file.
            AppendLine(Segment("НШС1", "10#1", 5), Segment("НШС1", "11#2", 3, "2"));
            GenXmlHelper.SaveDbChanges(GlobalNames.LsDbFilePath, TestProject.DwgId, true);
        }

        [Fact]
        public void LinesSortByConfiguredTypeThenNaturalNumber()
        {
            var lines = new List<Ls>
            {
                new Ls("НШС10", "НШС10", LsTypes.Noaddress), new Ls("НШС2", "НШС2", LsTypes.Noaddress),
                new Als("ШС3", "ШС3", LsTypes.Address), new Als("ШС1.2", "ШС1.2", LsTypes.Address),
                new Als("ШС1.1", "ШС1.1", LsTypes.Address), new Ls("П1", "П1", LsTypes.Power12)
            };
            // Address lines come first, then non-address lines, then the power line, each ordered
            // by number, so НШС2 precedes НШС10.
            Assert.Equal(new[] { "ШС1.1", "ШС1.2", "ШС3", "НШС2", "НШС10", "П1" },
                lines.SortByTypeAndSystemLsNum().Select(x => x.UserName));
            // For these pairs the comparers put the larger number first: 1.2.9 compares above
            // 1.2.10 and ШС10 below ШС9.
            Assert.True(Utils.CompareEquipPosname("1.2.9", "1.2.10") > 0);
            Assert.True(Utils.CompareUserLsNames("ШС10", "ШС9") < 0);
        }

        [Fact]
        public void SegmentLengthAddsVerticalRunsToScaledLine()
        {
            var segment = Segment("НШС1", "10#1", 5);
            segment.VertLength = 2;
            // 2500 = 2 m × 1000 + 5 units × 100.
            Assert.Equal(2500, segment.Length());            // 2 m vertical + 5 units at 1:100
            segment.PriorityAdditive = 1;
            // A priority additive of 1 adds another 1000, giving 3500.
            Assert.Equal(3500, segment.PriorityLength());
            segment.IsFake = true;
            // A fake segment keeps only its 2 m vertical run.
            Assert.Equal(2000, segment.Length());
        }

        [Fact]
        public void LinesAreEditedInBackupAndMergedIntoMainFileOnSave()
        {
            AppendLine(Segment("НШС1", "10#1", 5), Segment("НШС1", "11#2", 3));
            // Lists the lsName attributes of the main file's top-level elements, joined by commas.
            string MainLines() => string.Join(",", XDocument.Load(GlobalNames.LsDbFilePath).Root.Elements().Select(x => (string)x.Attribute("lsName")));

            // Right after the append the main file is still empty: the change exists only in the
            // backup, which Read returns.
            Assert.Equal("", MainLines());
            var read = GenXmlHelper.Read("НШС1", true, false);
            Assert.Equal(new[] { "10#1", "11#2" }, read.Segments.Select(x => x.Handle).OrderBy(x => x));

            GenXmlHelper.SaveDbChanges(GlobalNames.LsDbFilePath, TestProject.DwgId, true);
            Assert.Equal("НШС1", MainLines());
            // The merged entry carries no isSaved attribute.
            Assert.Null(XDocument.Load(GlobalNames.LsDbFilePath).Root.Element("CommunicLine").Attribute("isSaved"));

            GenXmlHelper.SetLsInfoByLsName(GlobalNames.LsDbFilePath, "НШС1", "НШС7", "2");
            GenXmlHelper.SaveDbChanges(GlobalNames.LsDbFilePath, TestProject.DwgId, true);
            // Reading by the old system name still finds the line, now with user name НШС7.
            Assert.Equal("НШС7", GenXmlHelper.Read("НШС1", true, false).UserName);
            Assert.Equal("2", XDocument.Load(GlobalNames.LsDbFilePath).Descendants("CableSegment").First().Attribute("id").Value);

            GenXmlHelper.DeleteLsFromDb(GlobalNames.LsDbFilePath, "НШС1");
            // Deleting changes only the backup; the main file loses the line after the next save.
            Assert.Equal("НШС1", MainLines());
            GenXmlHelper.SaveDbChanges(GlobalNames.LsDbFilePath, TestProject.DwgId, true);
            Assert.Equal("", MainLines());
        }

        [Fact]
        public void SavingOneDrawingKeepsOtherDrawingsSegmentsOfSharedLine()
        {
            SaveSharedLine();

            GenXmlHelper.DeleteSegmemntLsDb(GlobalNames.LsDbFilePath, "НШС1", "10#1");
            GenXmlHelper.SaveDbChanges(GlobalNames.LsDbFilePath, TestProject.DwgId, true);
            // Saving this drawing removes only its own segment, and drawing 2's segment stays.
            Assert.Equal(new[] { "11#2" }, XDocument.Load(GlobalNames.LsDbFilePath).Descendants("CableSegment").Select(x => (string)x.Attribute("handle")));
        }

        [Fact]
        public void ClosingDrawingWithoutSaveKeepsOtherDrawingsUnsavedSegments()
        {
            SaveSharedLine();
            // This segment of drawing 2 is left unsaved in the backup.
            AppendLine(Segment("НШС1", "12#2", 4, "2"));

            // An empty drawing is saved at the project path so it can be opened as a document
            // while the sync runs.
            using (var db = new Database(true, true))
                db.SaveAs(TestProject.DwgPath, DwgVersion.Current);
            var doc = Application.DocumentManager.Open(TestProject.DwgPath);
            try
            {
                GenXmlHelper.SynkBakDbIfCloseDwgWithoutSave(GlobalNames.LsDbFilePath);
            }
            finally
            {
                // Closed in finally so the document does not stay open if the sync throws.
                doc.CloseAndDiscard();
            }
            // All three segments remain, including drawing 2's unsaved one.
            Assert.Equal(new[] { "10#1", "11#2", "12#2" }, GenXmlHelper.Read("НШС1", true, false).Segments.Select(x => x.Handle).OrderBy(x => x));
        }

        [Fact]
        public void MissingEquipmentDatabaseReadsAsEmpty()
        {
            File.Delete(GlobalNames.EquipDbFilePath);
            Assert.Empty(GenXmlHelper.GetEquipments());
        }

        [Fact]
        public void LibraryItemsCopiedToProjectReadBackAsTypedItems()
        {
            var riserAttrs = new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("handle", "20#5"), new KeyValuePair<string, string>("dwgId", "1"),
                new KeyValuePair<string, string>("id", "7"), new KeyValuePair<string, string>("distance", "3.5"),
                new KeyValuePair<string, string>("positText", "Ст")
            };
            GenXmlHelper.AddToProjectDb(GlobalNames.FittingsLibFilePath, GlobalNames.FittingsDbFilePath, "RISER-01", riserAttrs);
            GenXmlHelper.AddToProjectDb(GlobalNames.EquipLibFilePath, GlobalNames.EquipDbFilePath, "PPK-01",
                new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>("handle", "30#6"), new KeyValuePair<string, string>("dwgId", "1"), new KeyValuePair<string, string>("positName", "ППК1") });

            // The same attribute list is reused for a second riser on drawing 2 with the same id
            // "7".
            riserAttrs[0] = new KeyValuePair<string, string>("handle", "21#5");
            riserAttrs[1] = new KeyValuePair<string, string>("dwgId", "2");
            GenXmlHelper.AddToProjectDb(GlobalNames.FittingsLibFilePath, GlobalNames.FittingsDbFilePath, "RISER-01", riserAttrs);

            // Asking for drawing 1 returns only the first riser; its name "стояк" and the other
            // values come from the library.
            var riser = Assert.IsType<Riser>(GenFittingHelper.GetAllTeleports(new List<string> { "1" }).Single());
            Assert.Equal(("7", 3.5, "стояк", "Ст"), (riser.TelepId, riser.Distance, riser.Name, riser.PositionText));
            var byHandle = Assert.IsType<Riser>(GenXmlHelper.GetItemByHandle("20#5", GlobalNames.FittingsDbFilePath));
            Assert.Equal(riser.PositionText, byHandle.PositionText);
            // The riser on drawing 2 is listed as the first riser's only groupmate.
            Assert.Equal("21#5", Assert.Single(riser.Groupmate).Handle);

            var ppk = Assert.IsType<Equipment>(GenXmlHelper.GetEquipments().Single());
            Assert.True(ppk.IsMainAddressEquip);
            // The ports come from the library entry for PPK-01.
            Assert.Equal(new[] { "ШС1", "ШС2", "RS-485", "Питание" }, ppk.GetPorts().Select(x => x.Name));
            Assert.Equal("1", GenXmlHelper.GetPpkNum("30#6", GlobalNames.EquipDbFilePath));
        }
    }
}
