using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Names;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PELTATO.Tests
{
    /// <summary>
    /// A project (ProjectFolder: the shipped library, drawings "1" DWG/plan1.dwg and "2" DWG/plan2.dwg), the host
    /// started by Start. The project folder is the same for every test: the check module keeps the path of its
    /// settings file for the life of the process.
    /// Drawing 1 starts with a panel (ППК1) and a detector (1.1); CleanLine joins them on ШС1. The objects are
    /// drawn at once and recorded by Start as the LISP program records them: (AddToDbProject …), (FillLs …),
    /// (AddEquipToLs …), (SetHandleMainEquip …), then QSAVE.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        public string Dwg(int id) => Path.Combine(Dir, "DWG", "plan" + id + ".dwg");

        private readonly bool _noProject;
        private readonly Drawing _dwg = new Drawing();
        private readonly Dictionary<string, string> _handles = new Dictionary<string, string>();
        private readonly List<Action> _records = new List<Action>(), _lines = new List<Action>(), _links = new List<Action>();

        /// <param name="noProject">the settings name no current project</param>
        public TestProject(bool noProject = false) : base(Path.Combine(Path.GetTempPath(), "peltato-tests-" + System.Diagnostics.Process.GetCurrentProcess().Id),
            drawings: new[] { "plan1.dwg", "plan2.dwg" })
        {
            if (_noProject = noProject)
                UserSettings(Root, "none");
            Block("ППК1", "PPK-01", 0, 0, "ЛС1");
            Block("1.1", "IDT-01", 100, 0, "ЛС1");
        }

        /// <summary>A block of the article's symbol in drawing 1 and its record, on lsName.</summary>
        public string Block(string positName, string article, double x, double y, string lsName = "")
        {
            var item = XDocument.Load(Path.Combine(Dir, "RCL", "db_equip.xml")).Root.Elements().First(e => (string)e.Attribute("article") == article);
            var handle = _dwg.Insert((string)item.Attribute("ugoName"), x, y);
            if (!_handles.ContainsKey(positName))
                _handles.Add(positName, handle);
            _records.Add(() => AddEquipment(handle, article, positName, "", (string)item.Attribute("positType")));
            if (lsName != "")
                _links.Add(() => Host.Run($"(AddEquipToLs \"{lsName}\" \"{handle}\")\n"));
            return handle;
        }

        /// <summary>A riser (id "1") in drawing 1 and its record.</summary>
        public void Riser(double x, double y)
        {
            var handle = _dwg.Insert("RC-UGO-RISER-01", x, y).Split('#');
            _records.Add(() =>
            {
                SetVars("USERS3", "riser", "USERS2", "1", "USERS4", $"RISER-01###{GlobalNames.FittingsLibFilePath}###0###Ст");
                Host.Run($"(AddToDbProject \"a###b###{handle[0]}###{handle[1]}###c\")\n");
            });
        }

        /// <summary>A line of the type on segments (x1, y1, x2, y2, cable id) in drawing 1, its main device (if any).</summary>
        public void Line(string name, string type, string mainHandle, params (double, double, double, double, string)[] segments)
        {
            var fill = string.Join("||", segments.Select(s => $"{type}##{name}##{name.Replace("ЛС", "ШС")}##{_dwg.Line(s.Item1, s.Item2, s.Item3, s.Item4)}##{s.Item5}"));
            _lines.Add(() => Host.Run($"(FillLs \"{fill}\")\n"));
            if (mainHandle != "")
                _links.Add(() => Host.Run($"(SetHandleMainEquip \"{name}##{type}##{mainHandle}\")\n"));
        }

        /// <summary>The clean line ШС1 from the panel to the detector; the faulty project adds to it.</summary>
        public void CleanLine(params (double, double, double, double, string)[] more) =>
            Line("ЛС1", "address", Handle("ППК1"), new[] { (0d, 0d, 100d, 0d, "1") }.Concat(more).ToArray());

        public string Handle(string positName) => _handles[positName];

        /// <summary>Writes the drawings, starts the host and, in a project, records the objects in drawing 1.</summary>
        public TestProject Start()
        {
            _dwg.Save(Dwg(1));
            new Drawing().Save(Dwg(2));
            StartHost();
            if (_noProject)
                return this;
            Host.Run("OPEN\n" + Dwg(1) + "\n");
            _records.Concat(_lines).Concat(_links).ToList().ForEach(x => x());
            Host.Run("QSAVE\n");
            return this;
        }
    }
}
