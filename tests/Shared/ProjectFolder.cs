using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace TestShared
{
    /// <summary>
    /// A throw-away project laid out as the program reads it, under Root (a temporary folder, emptied first):
    /// the per-user settings (see UserSettings) naming Dir = Root/project the current project, which holds
    /// SETTINGS (empty project settings), RCPD (the install's empty databases), RCL (the install's libraries),
    /// DWG and RCP.rcad listing the drawings (ids 1, 2... at 1:ratio; without scales when ratio is 0).
    /// ProjectFolder.Host.cs adds the host (stopped on Dispose), runs with dialogs and stand-in drawings.
    /// </summary>
    public partial class ProjectFolder : IDisposable
    {
        public static string InstallDir => Utils.AssemblyDirectoryParent;
        public string Root { get; }
        public string Dir => Path.Combine(Root, "project");
        public string DwgPath => Path.Combine(Dir, "DWG", "plan.dwg");

        /// <param name="settings">edits the per-user settings before they are saved</param>
        /// <param name="installDir">the install folder the project and settings come from (default: the tests' bin)</param>
        /// <param name="drawings">the drawings' file names (default: plan.dwg)</param>
        public ProjectFolder(string root, int ratio = 100, Action<XElement> settings = null, string installDir = null, string[] drawings = null)
        {
            Root = root;
            if (Directory.Exists(root))
                Directory.Delete(root, true);
            installDir = installDir ?? InstallDir;
            foreach (var sub in new[] { "SETTINGS", "RCPD", "RCL", "DWG" })
                Directory.CreateDirectory(Path.Combine(Dir, sub));
            foreach (var (from, to) in new[] { ("RCPD", "RCPD"), ("_RCL", "RCL") })
                foreach (var file in Directory.GetFiles(Path.Combine(installDir, from)))
                    File.Copy(file, Path.Combine(Dir, to, Path.GetFileName(file)));
            new XDocument(new XElement("Project", new XElement("DwgFiles", (drawings ?? new[] { "plan.dwg" }).Select((file, i) =>
                new XElement("ProjectFile", new XElement("Id", i + 1), new XElement("FileName", file), ratio == 0 ? null : new[] {
                    new XElement("DrawingRatioFrom", "1"), new XElement("DrawingRatioTo", ratio),
                    new XElement("PrintRatioFrom", "1"), new XElement("PrintRatioTo", ratio) })))))
                .Save(Path.Combine(Dir, GlobalNames.ProjectFileName));
            UserSettings(root, Dir, settings, installDir);
            XmlConfigWorker.AddEmptySettings(Path.Combine(Dir, "SETTINGS", "RP_Settings.xml"));
        }

        public static string TempRoot(string name) => Path.Combine(Path.GetTempPath(), name + "-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Points XDG_DATA_HOME at root/appdata (with its Temp folder, always there on a real system) and
        /// saves there the per-user settings: the program's own, naming the install folder and the current
        /// project, after edit.
        /// </summary>
        public static void UserSettings(string root, string project, Action<XElement> edit = null, string installDir = null)
        {
            installDir = installDir ?? InstallDir;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "appdata"));
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.DocTempFilePath));
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalNames.RcSettingsGlobPath));
            var settings = XDocument.Load(Path.Combine(installDir, "Modules", "Assets", "RP_Settings.xml"));
            settings.Root.Element("PATHS").Element("RC_main").Value = installDir;
            settings.Root.Element("PATHS").Element("CurrentProject").Value = project;
            edit?.Invoke(settings.Root);
            settings.Save(GlobalNames.RcSettingsGlobPath);
        }

        public string DbPath(string name) => Path.Combine(Dir, "RCPD", name);

        /// <summary>A project database as the program reads it (its working copy while edits are unsaved).</summary>
        public XElement Read(string db) => XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(DbPath(db))).Root;

        /// <summary>
        /// A record of the item of the article in the project's equipment or fittings library placed in drawing
        /// "1" with the handle: its position name (if any) and the lines of the named ports.
        /// </summary>
        public XElement Record(string article, string handle, string positName, params (string port, string ls)[] ports)
        {
            var item = new XElement(new[] { "db_equip.xml", "db_fittings.xml" }.SelectMany(x => XDocument.Load(Path.Combine(Dir, "RCL", x)).Root.Elements())
                .First(x => (string)x.Attribute("article") == article));
            item.Add(new XAttribute("handle", handle), new XAttribute("dwgId", "1"));
            item.SetAttributeValue("positName", positName);
            foreach (var (port, ls) in ports)
                item.Descendants("port").First(x => (string)x.Attribute("name") == port).SetAttributeValue("lsName", ls);
            return item;
        }

        /// <summary>Adds the items to the project database on disk.</summary>
        public void AddTo(string db, params XElement[] items)
        {
            var doc = XDocument.Load(DbPath(db));
            doc.Root.Add(items);
            doc.Save(DbPath(db));
        }

        /// <summary>A line record with its main device (if any), then more (attributes, segments).</summary>
        public static XElement Line(string lsName, string userLsName, string type, string main, params object[] more) =>
            new XElement("CommunicLine", new XAttribute("lsName", lsName), new XAttribute("userLsName", userLsName),
                new XAttribute("type", type), main == null ? null : new XAttribute("handleMainEqip", main), more);

        /// <summary>A cable segment of a line in drawing "1".</summary>
        public static XElement Segment(string handle, string id, string length = "0") => new XElement("CableSegment",
            new XAttribute("handle", handle), new XAttribute("id", id), new XAttribute("length", length), new XAttribute("dwgId", "1"));

        partial void Stop();

        public void Dispose()
        {
            Stop();
            if (Directory.Exists(Root))
                Directory.Delete(Root, true);
        }
    }
}
