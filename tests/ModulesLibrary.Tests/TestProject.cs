using Autodesk.AutoCAD.DatabaseServices;
using TestShared;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ModulesLibraryTests
{
    /// <summary>
    /// A fresh project (ProjectFolder: one drawing, id "1", plan.dwg, scale 1:100) named current in the
    /// per-user global settings.
    /// </summary>
    public static class TestProject
    {
        public const string DwgId = "1";
        public static string DwgPath => _project.DwgPath;

        private static ProjectFolder _project;

        public static void Delete() => _project?.Dispose();

        public static void Create()
        {
            // Position-name writes switch undo recording of the working drawing off and on.
            if (HostApplicationServices.WorkingDatabase == null)
                HostApplicationServices.WorkingDatabase = new Database(true, true);
            _project = new ProjectFolder(ProjectFolder.TempRoot("ml"));
        }
    }
}
