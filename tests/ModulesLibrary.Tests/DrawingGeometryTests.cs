/*
 * Builds a drawing in memory with the AutoCAD database API, saves it to the test project's drawing
 * path, then calls AcDbHelper on that closed file. Add tags each entity with xdata holding a type
 * text and a number, and returns the handle text used by AcDbHelper: the entity handle, a #, then
 * that number. The test drawing has a 100 × 50 floor rectangle at the origin and a 10 × 10 area at
 * x 200. It also has a cable crossing the floor's right edge at (100, 25), one inside the floor
 * and one in the area, and a detector block at (10, 10).
 */
using System;
using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using Xunit;

namespace ModulesLibraryTests
{
    // AcDbHelper on a stand-in drawing saved in the project and read back while closed.
    public class DrawingGeometryTests : IDisposable
    {
        /// <summary>
        /// Each test gets a freshly created project, which Dispose deletes.
        /// </summary>
        public DrawingGeometryTests() => TestProject.Create();
        public void Dispose() => TestProject.Delete();

        private static string Add(Transaction tr, BlockTableRecord modelSpace, Entity ent, string type, int time)
        {
            // The entity is appended and added to the transaction before XData is set. Group 1001
            // names the registered application, 1000 holds the type text and 1071 holds the
            // number.
            modelSpace.AppendEntity(ent);
            tr.AddNewlyCreatedDBObject(ent, true);
            ent.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, type), new TypedValue(1071, time));
            return ent.Handle + "#" + time;
        }

        private static Polyline Rectangle(double x1, double y1, double x2, double y2)
        {
            var pline = new Polyline();
            // Corners go (x1,y1), (x2,y1), (x2,y2), (x1,y2) with zero bulge and width, and the
            // polyline is closed back to the first corner.
            foreach (var pt in new[] { new Point2d(x1, y1), new Point2d(x2, y1), new Point2d(x2, y2), new Point2d(x1, y2) })
                pline.AddVertexAt(pline.NumberOfVertices, pt, 0, 0, 0);
            pline.Closed = true;
            return pline;
        }

        [Fact]
        public void HandleTextThatIsNotHexIsNotValid()
        {
            Assert.False("".IsHandleValid(out _));
            // An empty text and a text whose handle part is not hex are both rejected.
            Assert.False("ZZ#5".IsHandleValid(out _));
        }

        [Fact]
        public void FloorOutlineFindsAreasCablesCrossingsAndBlocks()
        {
            string path = TestProject.DwgPath, crossing, inside, outside, detector;
            using (var db = new Database(true, true))
            {
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    // The application name must be registered in the drawing before the entities
                    // can carry xdata under it.
                    var regApps = (RegAppTable)tr.GetObject(db.RegAppTableId, OpenMode.ForWrite);
                    var app = new RegAppTableRecord { Name = "selvetra" };
                    regApps.Add(app);
                    tr.AddNewlyCreatedDBObject(app, true);
                    var blocks = (BlockTable)tr.GetObject(db.BlockTableId, OpenMode.ForWrite);
                    var ugo = new BlockTableRecord { Name = "RC-UGO-IDT-01" };
                    blocks.Add(ugo);
                    tr.AddNewlyCreatedDBObject(ugo, true);
                    var ms = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForWrite);

                    // The type text holds ##-separated fields; the assert below reads them as
                    // building "Корпус 1", an empty typical area, floor 2 and height 3.3.
                    Add(tr, ms, Rectangle(0, 0, 100, 50), "floor##Корпус 1####2##3.3", 1);
                    Add(tr, ms, Rectangle(200, 0, 210, 10), "area##Зона А", 2);
                    crossing = Add(tr, ms, new Line(new Point3d(50, 25, 0), new Point3d(150, 25, 0)), "cable", 3);
                    inside = Add(tr, ms, new Line(new Point3d(10, 10, 0), new Point3d(20, 10, 0)), "cable", 4);
                    outside = Add(tr, ms, new Line(new Point3d(200, 5, 0), new Point3d(205, 5, 0)), "cable", 5);
                    var blockRef = new BlockReference(new Point3d(10, 10, 0), ugo.ObjectId);
                    detector = Add(tr, ms, blockRef, "ugo", 6);
                    var attr = new AttributeReference { Tag = AcDbHelper.AttrNamePositName, TextString = "ИП1" };
                    blockRef.AttributeCollection.AppendAttribute(attr);
                    tr.AddNewlyCreatedDBObject(attr, true);
                    tr.Commit();
                }

                // Saved and closed before any AcDbHelper call, so the helpers read the file from
                // disk.
                db.SaveAs(path, DwgVersion.Current);
            }

            var floor = Assert.IsType<Floor>(Assert.Single(AcDbHelper.GetDwgAreas(path, ItemTypes.Floor)));
            Assert.Equal(("Корпус 1", "", 2, 3.3), (floor.Location.BuildingName, floor.Location.TypicalAreaName, floor.Location.FloorNum, floor.Height));
            Assert.Equal("Зона А", Assert.Single(AcDbHelper.GetDwgAreas(path, ItemTypes.Area)).Name);

            Assert.True(AcDbHelper.IsPointInPolygone(path, floor.Handle, new Point3d(50, 25, 0)));
            // A point on the boundary, (0, 25), counts as inside, while (150, 25) lies to the
            // right of the floor.
            Assert.True(AcDbHelper.IsPointInPolygone(path, floor.Handle, new Point3d(0, 25, 0)));
            Assert.False(AcDbHelper.IsPointInPolygone(path, floor.Handle, new Point3d(150, 25, 0)));
            Assert.True(AcDbHelper.IsPointOnPolyline(path, floor.Handle, new Point3d(100, 10, 0)));
            // The floor's centre is inside the outline but not on it.
            Assert.False(AcDbHelper.IsPointOnPolyline(path, floor.Handle, new Point3d(50, 25, 0)));

            var segments = new[] { crossing, inside, outside }
                .Select(h => new LsSegment("НШС1", "НШС1", LsTypes.Noaddress, h, "1", "", "", TestProject.DwgId)).ToList();
            AcDbHelper.InitLines(segments);
            // Line lengths 100 + 10 + 5 give 115, compared to six decimal places.
            Assert.Equal(115, segments.Sum(x => x.Line.Length), 6);
            // Only the crossing cable cuts the floor outline, once, at x = 100.
            var cut = AcDbHelper.GetAllLinesAndPointsIntersectPolyline(TestProject.DwgId, floor.Handle, out var points, segments);
            Assert.Equal(crossing, Assert.Single(cut).Handle);
            Assert.True(Assert.Single(points).IsToleranEqualTo(new Point3d(100, 25, 0)));
            // (20, 10) is the end point of the cable inside the floor.
            Assert.Equal(inside, Assert.Single(AcDbHelper.GetLsSegmentInPoint(TestProject.DwgId, new Point3d(20, 10, 0), segments)).Handle);

            AcDbHelper.GetFloorCabEquipHandles(floor.Handle, out var cabs, out var equips, "plan.dwg");
            // The crossing cable is not counted among the floor's cables; only the one fully
            // inside is.
            Assert.Equal(new[] { inside }, cabs);
            Assert.Equal(new[] { detector }, equips);

            AcDbHelper.SetBlockAttr(detector, AcDbHelper.AttrNamePositName, "ИП7", path);
            Assert.Equal(new Point3d(10, 10, 0), AcDbHelper.BlockInsertionPoint(detector, path));
            // The attribute is read back from a newly opened copy of the file, which shows that
            // SetBlockAttr saved its change.
            using (var db = AcDbHelper.GetDb(path))
            using (var tr = db.TransactionManager.StartTransaction())
            {
                Assert.True(detector.IsHandleValid(out var id, db));
                var blockRef = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                var attr = (AttributeReference)tr.GetObject(blockRef.AttributeCollection.Cast<ObjectId>().Single(), OpenMode.ForRead);
                Assert.Equal("ИП7", attr.TextString);
            }
        }
    }
}
