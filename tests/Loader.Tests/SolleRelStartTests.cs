/*
 * Checks the loader's start through the host. A full install run must copy RP_Settings.xml into
 * the user's data folder with RC_main pointing at the install folder, and must run the queued LISP
 * lines. Bare copies holding only the host, the loader and optionally the settings file test when
 * the user's copy is replaced, and what is printed when the program's copy is absent.
 */
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace Loader.Tests
{
    // 016: the plug-in's start (Initialize → InstallRc) through the host
    public class SolleRelStartTests
    {
        /// <summary>
        /// The user copy lies under the child's XDG data folder, so each home gets its own copy.
        /// </summary>
        static string UserSettings(string home) => Path.Combine(Install.UserData(home), "SelvetraCad", "RP_Settings.xml");

        // A copy of the program with only the loader (and its settings file when asked)
        static string BareInstall(bool withSettings)
        {
            string dir = Install.TempDir();
            foreach (string f in new[] { "AcadHost.exe", "AutoCAD.dll", "SolleRel.dll" })
                File.Copy(Path.Combine(Install.Out, f), Path.Combine(dir, f));
            string assets = Path.Combine(dir, "Modules", "Assets");
            Directory.CreateDirectory(assets);
            if (withSettings)
                File.Copy(Path.Combine(Install.Out, "Modules", "Assets", "RP_Settings.xml"), Path.Combine(assets, "RP_Settings.xml"));
            return dir;
        }

        [Fact]
        public void StartCopiesUserSettingsAndRunsLispProgram()
        {
            string home = Install.TempDir();
            string printed = Install.RunHost(Install.Out, home);

            Assert.Equal(Install.Out, XDocument.Load(UserSettings(home)).Root.Element("PATHS").Element("RC_main").Value);
            // the two queued lines ran; the LISP program is not part of this code
            Assert.Contains($"; error: LOAD failed: \"{Install.Out}/RC-OPS.vlx\"", printed);
            Assert.Contains("; error: no function definition: RC-OPS-MAIN", printed);
        }

        [Theory]
        [InlineData(true, "/p")]     // same version: the user's copy is kept
        [InlineData(false, "none")]  // another version: replaced by the program's copy
        public void UserCopyReplacedOnlyOnOtherVersion(bool sameVersion, string currentProject)
        {
            string dir = BareInstall(true), home = Install.TempDir();
            // The user copy starts as the program's own file with CurrentProject set to "/p"; in
            // the other-version case its Version becomes "0.0.1".
            XDocument user = XDocument.Load(Path.Combine(dir, "Modules", "Assets", "RP_Settings.xml"));
            user.Root.Element("PATHS").Element("CurrentProject").Value = "/p";
            if (!sameVersion) user.Root.Element("COMMON").Element("Version").Value = "0.0.1";
            Directory.CreateDirectory(Path.GetDirectoryName(UserSettings(home)));
            user.Save(UserSettings(home));

            Install.RunHost(dir, home);

            XElement paths = XDocument.Load(UserSettings(home)).Root.Element("PATHS");
            // Same version keeps "/p", while another version gets the program's copy with "none".
            // In both cases RC_main ends up as dir.
            Assert.Equal(currentProject, paths.Element("CurrentProject").Value);
            Assert.Equal(dir, paths.Element("RC_main").Value);
        }

        [Fact]
        public void MissingProgramSettingsIsReported()
        {
            string dir = BareInstall(false), home = Install.TempDir();
            string printed = Install.RunHost(dir, home);

            // The message names the full expected path, and no user copy is written.
            Assert.Contains("Не найдем файл настроек " + Path.Combine(dir, "Modules", "Assets", "RP_Settings.xml"), printed);
            Assert.False(File.Exists(UserSettings(home)));
        }
    }
}
