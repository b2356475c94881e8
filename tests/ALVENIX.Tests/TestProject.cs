using System;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ALVENIX.Tests
{
    /// <summary>
    /// A project (ProjectFolder: drawing "1" DWG/plan.dwg) whose drawing holds a control panel, a detector
    /// joined to it by loop ШС1 (one cable line) and a sounder; the databases record them. The host is
    /// started on the install layout with the drawing open.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        /// <param name="beforeStart">runs on the project folder before the host starts</param>
        public TestProject(Action<TestProject> beforeStart = null) : base(TempRoot("alvenix"))
        {
            var dwg = new Drawing();
            string ppk = dwg.Insert("RC-UGO-PPK-01", 10, 10), detector = dwg.Insert("RC-UGO-IDT-01", 110, 10),
                sounder = dwg.Insert("RC-UGO-OS-01", 10, 110), line = dwg.Line(10, 10, 110, 10);
            dwg.Save(DwgPath);

            AddTo("db_proj_equip.xml", Record("PPK-01", ppk, "ППК1", ("ШС1", "ШС1")), Record("IDT-01", detector, "1.1", ("ШС", "ШС1")),
                Record("OZ-01", sounder, "НА1"));
            AddTo("db_proj_ls.xml", Line("ШС1", "ШС1", "address", ppk, Segment(line, "1", "1500")));

            beforeStart?.Invoke(this);
            StartHost(DwgPath);
        }

        /// <summary>Records a library article in the equipment database.</summary>
        public void AddRecord(string article, string handle, string positName) =>
            AddTo("db_proj_equip.xml", Record(article, handle + "#1", positName));

        /// <summary>Calls a LISP function without arguments and returns what the host printed.</summary>
        public string Call(string function) => Host.Run("(" + function + ")\n").Trim();
    }
}
