using System.Linq;
using ModulesLibrary.Names;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WELLATIA.Tests
{
    /// <summary>
    /// A project from the shipped data (ProjectFolder, drawing "1" DWG/plan.dwg at 1:1000, so a drawing unit is
    /// 1 m), the host started on the install layout and the drawing opened. The drawing holds the voice line РЛ1:
    /// the Sonar unit SNR1 (SNR-01) at (0,0), 100 m of cable to speaker A (OR-01, 10 W) at (100,0), from A 50 m
    /// each to speaker B (10 W) at (100,50) and speaker C (20 W) at (150,0); cable 2 (1.5 mm²), reserve 10 %.
    /// They are recorded as the LISP program records them: (AddToDbProject …) with the chosen power, (FillLs …),
    /// (AddEquipToLs …), QSAVE.
    /// </summary>
    public sealed class TestProject : ProjectFolder
    {
        public string SpeakerA, SpeakerB, SpeakerC;

        public TestProject() : base(TempRoot("wellatia"), 1000)
        {
            var dwg = new Drawing { Time = 100, Step = 1 };
            var m = dwg.Insert("RC-UGO-SNR-01", 0, 0);
            SpeakerA = dwg.Insert("RC-UGO-OR-01", 100, 0);
            SpeakerB = dwg.Insert("RC-UGO-OR-01", 100, 50);
            SpeakerC = dwg.Insert("RC-UGO-OR-01", 150, 0);
            var lines = new[] { dwg.Line(0, 0, 100, 0), dwg.Line(100, 0, 100, 50), dwg.Line(100, 0, 150, 0) };
            dwg.Save(DwgPath);
            StartHost();
            Host.Run("OPEN\n" + DwgPath + "\n");

            foreach (var (handle, article, positName, power) in new[] { (m, "SNR-01", "SNR1", ""), (SpeakerA, "OR-01", "BA1", "10"),
                         (SpeakerB, "OR-01", "BA2", "10"), (SpeakerC, "OR-01", "BA3", "20") })
            {
                SetVars("USERS3", "equipment", "USERS5", positName, "USERS4",
                    $"2###2###{article}######{GlobalNames.EquipLibFilePath}###noaddress###{positName}###False###{power}###");
                Host.Run($"(AddToDbProject \"a###b###{handle.Replace("#", "###")}###c\")\n");
            }
            Host.Run($"(FillLs \"{string.Join("||", lines.Select(h => $"notif_voice##РЛ1##РЛ1##{h}##2"))}\")\n" +
                     string.Concat(new[] { m, SpeakerA, SpeakerB, SpeakerC }.Select(h => $"(AddEquipToLs \"РЛ1\" \"{h}\")\n")) + "QSAVE\n");
        }
    }
}
