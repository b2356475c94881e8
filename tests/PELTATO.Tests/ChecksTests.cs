using System;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using PELTATO.Misc;
using PELTATO.ViewModels;
using Xunit;
using Xunit.Abstractions;

namespace PELTATO.Tests
{
    public class ChecksTests
    {
        private readonly ITestOutputHelper _out;
        public ChecksTests(ITestOutputHelper output) => _out = output;

        [Fact]
        public void Explore()
        {
            using (var p = new TestProject())
            {
                p.CleanLine((100, 0, 200, 0, "0"), (200, 0, 260, 0, "1"));
                p.Block("xИПy.z", "IDT-01", 200, 0, "ЛС1");
                p.Block("2.1", "IDT-01", 100, 100, "ЛС2");
                p.Line("ЛС2", "address", "", (0, 100, 100, 100, "1"));
                p.Line("ЛС3", "noaddress", "", (0, 200, 100, 200, "1"));
                p.Riser(100, 200);
                p.Block("1.1", "IDT-01", 300, 300);
                p.Block("1.4", "IDT-01", 300, 300);
                var ip = p.Block("ИП1", "IP12-01", 0, 500, "ЛС4");
                p.Block("НА1", "OZ-24", 100, 500, "ЛС4");
                p.Line("ЛС4", "power12", ip, (0, 500, 100, 500, "2"));
                p.Start();
                StaticHelper.Current.DwgList = new System.Collections.Generic.List<PELTATO.Models.DwgItem>
                {
                    new PELTATO.Models.DwgItem { DwgId = "1", DwgPath = p.Dwg(1) },
                    new PELTATO.Models.DwgItem { DwgId = "2", DwgPath = p.Dwg(2) }
                };
                StaticHelper.Save();
                _out.WriteLine(p.Host.Run("(OpenProjectDwgs)\n"));
                foreach (Document d in Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager)
                    _out.WriteLine("doc " + d.Name);
                _out.WriteLine("equips " + ModulesLibrary.utils.GenXmlHelper.GetEquipments().Count + " " + ModulesLibrary.utils.GenXmlHelper.GetEquipments(new System.Collections.Generic.List<ModulesLibrary.utils.SearchCondit>{new ModulesLibrary.utils.SearchCondit("dwgId", new System.Collections.Generic.List<string>{"1","2"})}).Count);
                _out.WriteLine(System.IO.File.ReadAllText(p.Db("db_proj_equip.xml")).Substring(0, 1500));
                new ProgressBarViewModel();
                var ex = Record.Exception(() => new ErrorList().GetAllErrors());
                _out.WriteLine("ex: " + ex);
                foreach (var e in new ErrorsTableViewModel().Errors)
                    _out.WriteLine($"{e.GetType().Name} {e.ObjectHandle} [{e.Title}] {e.ErrorText} {e.DwgName} {e.Size}");
            }
        }
    }
}
