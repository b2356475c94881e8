using System.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.utils;
using Xunit;

namespace DALVORIX.Tests
{
    public class LineJobsTests
    {
        [Fact]
        public void DeleteLsFromDbRemovesTheNamedLines()
        {
            using (var p = new TestProject())
            {
                p.Host.Run("(DeleteLsFromDb \"ls1||ls3\")\n");
                Assert.Equal(new[] { "ls2" }, p.Db("db_proj_ls.xml", "CommunicLine").Select(x => (string)x.Attribute("lsName")));
            }
        }

        [Fact]
        public void ErasePostActionDropsTheErasedSegmentAndItsEmptyLine()
        {
            using (var p = new TestProject())
            {
                // what the LISP program does before the call: its entdel raises the segment's Erased event
                var db = HostApplicationServices.WorkingDatabase;
                using (var tr = db.TransactionManager.StartTransaction())
                {
                    var line = tr.GetObject(db.GetObjectId(false, new Handle(System.Convert.ToInt64(p.H["seg1"].Split('#')[0], 16)), 0), OpenMode.ForWrite);
                    line.Erased += AcDbHelper.EntOnErased;
                    line.Erase();
                    tr.Commit();
                }
                string output = p.Host.Run("(ErasePostAction \"ls1\")\n");
                Assert.DoesNotContain("Ошибка", output);
                Assert.Equal(new[] { "ls2" }, p.Db("db_proj_ls.xml", "CommunicLine").Select(x => (string)x.Attribute("lsName")));
            }
        }
    }
}
