using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Names;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENDEVEL_FLOOR_MANAGER.Tests
{
    /// <summary>
    /// A project (ProjectFolder, drawing "1" DWG/plan.dwg) whose drawing holds two floors of typical area
    /// "ТО" of "Здание 1": floor 1 in (0,0)-(100,100) and floor 2 in (200,0)-(300,100), height 3, masks "1.1"/"S" for devices and "S"/"" for lines. Each floor holds a
    /// detector (positName "1.1" / "2.1"), a unit "1" of copy group "1" and a cable of its own
    /// non-address line ("1НШС.1" / "2НШС.1"). The host is started on the install layout with the drawing
    /// open; the detectors and cables are then recorded through it as the LISP program records them
    /// ((AddToDbProject …), (FillLs …)), with no location until a floor copy gives one.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        public const string Building = "Здание 1", Area = "ТО";
        /// <summary>Per floor (index 0 = floor 1): full handles of the detector, the unit and the cable.</summary>
        public string[] Detectors { get; } = new string[2];
        public string[] Units { get; } = new string[2];
        public string[] Cables { get; } = new string[2];

        public TestProject() : base(TempRoot("fendevel"))
        {
            var dwg = new Drawing { Time = 101, Step = 1 };
            for (var i = 0; i < 2; i++)
            {
                double x = 200 * i;
                dwg.Rectangle(x, 0, x + 100, 100, $"floor##{Building}##{Area}##{i + 1}##3##1.1##S##S##");
                Detectors[i] = dwg.Insert("RC-UGO-IDT-01", x + 10, 10, "ugo");
                Units[i] = dwg.Insert("RC-UGO-UNIT-01", x + 50, 50, "unit");
                Cables[i] = dwg.Line(x + 10, 10, x + 60, 10, "cable");
            }
            dwg.Save(DwgPath);

            for (var i = 0; i < 2; i++)
            {
                var unit = Record("UNIT-01", Units[i], null);
                unit.Add(new XAttribute("id", "1"), new XAttribute("copyGroupId", "1"));
                AddTo("db_proj_fittings.xml", unit);
            }

            // a fresh session: the line counts of multiplication (cleared by 009's later steps) start anew
            TypicalFloorsData.LsByTextCntDict.Clear();
            StartHost(DwgPath);
            for (var i = 0; i < 2; i++)
            {
                AddEquipment(Detectors[i], "IDT-01", (i + 1) + ".1");
                Host.Run($"(FillLs \"noaddress##НШС{i + 1}##{i + 1}НШС.1##{Cables[i]}##1\")\n");
            }
        }

        /// <summary>Attribute values of the records of a project database, unsaved edits (its bak file) included.</summary>
        public string[] Attrs(string db, string element, string attr) =>
            Read(db).Descendants(element).Select(x => (string)x.Attribute(attr)).ToArray();
    }
}
