/*
 * Drives the project manager's view models without a window, each test under its own temporary
 * root. The constructor points local application data into that root and writes global settings
 * whose default project folder is the root. It then builds the module manager view model, which
 * tests read through its Current property. Helpers run a command on one screen's view model and
 * then build the next screen's view model, which picks up state through statics such as
 * OpenProjectViewModel.Current and CreateEditDwgFileViewModel.ProjectFile. Answers to confirmation
 * prompts are fed in with Console.SetIn.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Common.Helpers;
using MelneTec.Logic;
using MelneTec.Models;
using MelneTec.ViewModels;
using Xunit;

namespace MelneTec.Tests
{
    // The manager's screens run as the window switches them: each screen's view model is built anew.
    public class ProjectManagerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh root and global
        /// settings file.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "MelneTec.Tests." + Guid.NewGuid().ToString("N"));

        public ProjectManagerTests()
        {
            // The global RP_Settings.xml lives in LocalApplicationData: a fresh one per test.
            Directory.CreateDirectory(Path.Combine(_root, "AppData", "SelvetraCad"));
            // On Unix, .NET resolves LocalApplicationData from XDG_DATA_HOME, so the global
            // settings land under this root.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "AppData"));
            using (var stream = File.Create(AppPaths.RCPath))
                new XmlSerializer(typeof(GlobalSettings)).Serialize(stream, new GlobalSettings { DefaultProjectFolder = _root });
            // Built only for its side effect; tests reach it through
            // MergedModuleManagerViewModel.Current.
            new MergedModuleManagerViewModel();
        }

        /// <summary>
        /// Recursive delete removes every project the test created.
        /// </summary>
        public void Dispose() => Directory.Delete(_root, true);

        /// <summary>
        /// The main window's create command is followed by a fresh create/edit view model, as the
        /// window would switch screens. The first project gets the name RC_ОПС1 under the default
        /// folder.
        /// </summary>
        private static string CreateProject()
        {
            new MainWindowViewModel().CreateProjectCommand.Execute();
            var view = new CreateEditProjectViewModel();
            view.CreateCommand.Execute();
            return view.Project.ProjectFolderPath;
        }

        /// <summary>
        /// The scale is set to 1:200; the created entry is read from the static left by the save
        /// command.
        /// </summary>
        private static ProjectFile NewDrawing(string name)
        {
            new OpenProjectViewModel().CreateNewDWGCommand.Execute();
            var view = new CreateEditDwgFileViewModel { DisplayFileName = name, PrintRatioTo = 200 };
            view.CreateSaveCommand.Execute();
            return CreateEditDwgFileViewModel.ProjectFile;
        }

        /// <summary>
        /// Only sorted file names are compared, so folders at different paths can be checked for
        /// the same contents.
        /// </summary>
        private static string[] Files(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(x => x).ToArray();

        [Fact]
        public void CreateProject_CopiesInstallDatabasesAndListsItInRcXml()
        {
            var folder = CreateProject();

            Assert.Equal(Path.Combine(_root, "RC_ОПС1"), folder);
            // Switch value 2 is the open-project screen, and 1 is the main window in the later
            // tests.
            Assert.Equal(2, MergedModuleManagerViewModel.Current.SwitchView);
            Assert.Equal(Files(Path.Combine(AppPaths.ParentDirectory, "RCPD")), Files(Path.Combine(folder, "RCPD")));
            // The install's _RCL folder is copied as RCL inside the project.
            Assert.Equal(Files(Path.Combine(AppPaths.ParentDirectory, "_RCL")), Files(Path.Combine(folder, "RCL")));
            Assert.Empty(Files(Path.Combine(folder, "DWG")));
            Assert.True(File.Exists(Path.Combine(folder, "SETTINGS", "RP_Settings.xml")));
            Assert.Equal("RC_ОПС1", Project.Load(folder).ProjectName);
            using (var stream = File.OpenRead(AppPaths.RCPath))
                Assert.Equal(folder, ((GlobalSettings)new XmlSerializer(typeof(GlobalSettings)).Deserialize(stream)).Projects.Single().ProjectFolderPath);
        }

        [Fact]
        public void NewDrawing_CopiesEmptyDwgAndSavesItsScales()
        {
            var folder = CreateProject();
            NewDrawing("План");

            Assert.Equal(File.ReadAllText(Path.Combine(AppPaths.ExeFolder, "Assets", "Empty.dwg")), File.ReadAllText(Path.Combine(folder, "DWG", "План.dwg")));
            var saved = Project.Load(folder).DwgFiles.Single();
            // The scale's first number defaults to 1, giving 1:200.
            Assert.Equal(("План.dwg", 1d, 200d), (saved.FileName, saved.PrintRatioFrom, saved.PrintRatioTo));
        }

        [Fact]
        public void NewDrawing_NamedLikeAnExistingOneInOtherCase_AsksBeforeReplacingIt()
        {
            var folder = CreateProject();
            NewDrawing("План");

            // The second name differs only in letter case; answering No keeps the first drawing,
            // so there is still one file and one entry.
            Console.SetIn(new StringReader("No\n"));
            NewDrawing("план");

            Assert.Equal(new[] { "План.dwg" }, Files(Path.Combine(folder, "DWG")));
            Assert.Single(Project.Load(folder).DwgFiles);
        }

        [Fact]
        public void AddExistingDrawing_CopiesItUnderTheGivenName()
        {
            var folder = CreateProject();
            var source = Path.Combine(_root, "source.dwg");
            File.WriteAllText(source, "drawing");

            new OpenProjectViewModel().AddExistingDWGCommand.Execute();
            new AddExistingDwgViewModel { SourceFile = source, DisplayFileName = "Этаж 1" }.CreateCommand.Execute();

            Assert.Equal("drawing", File.ReadAllText(Path.Combine(folder, "DWG", "Этаж 1.dwg")));
            // A copied existing drawing is marked as new in the project file.
            Assert.True(Project.Load(folder).DwgFiles.Single().IsDwgNew);
        }

        [Fact]
        public void EditDrawing_RenamesFileAndEntry()
        {
            var folder = CreateProject();
            var id = NewDrawing("План").Id;

            // Building the view model loads ProjectFiles, which the edit command uses through the
            // selected item.
            new OpenProjectViewModel();
            OpenProjectViewModel.ProjectFiles.Single().IsSelected = true;
            OpenProjectViewModel.Current.EditDWGCommand.Execute();
            new CreateEditDwgFileViewModel { DisplayFileName = "План этажа" }.CreateSaveCommand.Execute();

            Assert.Equal(new[] { "План этажа.dwg" }, Files(Path.Combine(folder, "DWG")));
            var saved = Project.Load(folder).DwgFiles.Single();
            // The rename keeps the entry's Id.
            Assert.Equal(("План этажа.dwg", id), (saved.FileName, saved.Id));
        }

        [Fact]
        public void DeleteDrawing_WithoutHostToClearDatabases_KeepsIt()
        {
            var folder = CreateProject();
            NewDrawing("План");

            new OpenProjectViewModel();
            OpenProjectViewModel.ProjectFiles.Single().IsSelected = true;
            // Even with a Yes answer, the drawing and its entry stay because no host is running to
            // clear the databases.
            Console.SetIn(new StringReader("Yes\n"));
            OpenProjectViewModel.Current.DeleteDWGCommand.Execute();

            Assert.Equal(new[] { "План.dwg" }, Files(Path.Combine(folder, "DWG")));
            Assert.Single(Project.Load(folder).DwgFiles);
        }

        [Fact]
        public void EditProject_SavesItInPlaceOfTheOldEntry()
        {
            var folder = CreateProject();

            new OpenProjectViewModel().EditProjectCommand.Execute();
            new CreateEditProjectViewModel { HasRVi = true }.CreateCommand.Execute();

            Assert.True(Project.Load(folder).HasRVi);
            // The recent list in the global settings holds the edited project instead of the old
            // entry.
            Assert.True(new MainWindowViewModel().LastProjects.Single().Project.HasRVi);
        }

        [Fact]
        public void DeleteProject_RemovesItsFoldersAndEntry()
        {
            var folder = CreateProject();

            new OpenProjectViewModel().EditProjectCommand.Execute();
            Console.SetIn(new StringReader("Yes\n"));
            new CreateEditProjectViewModel().DeleteCommand.Execute();

            Assert.False(Directory.Exists(folder));
            // Deleting the project goes back to the main window and leaves the recent list empty.
            Assert.Equal(1, MergedModuleManagerViewModel.Current.SwitchView);
            Assert.Empty(new MainWindowViewModel().LastProjects);
        }

        [Fact]
        public void OpenProject_DropsMissingDrawingsAndSavesProject()
        {
            var folder = CreateProject();
            NewDrawing("План");
            File.Delete(Path.Combine(folder, "DWG", "План.dwg"));

            // Opening the project drops the entry whose file is gone and saves the project without
            // it.
            new OpenProjectViewModel();

            Assert.Empty(OpenProjectViewModel.ProjectFiles);
            Assert.Empty(Project.Load(folder).DwgFiles);
        }

        [Fact]
        public void OpenProject_ThatCannotBeLoaded_StaysOnTheMainWindow()
        {
            var folder = CreateProject();
            File.WriteAllText(Path.Combine(folder, "RCP.rcad"), "not a project");
            // The view is set to the main window first, so the assert checks that the failed open
            // did not switch away from it.
            MergedModuleManagerViewModel.SetMainWindowView();

            new MainWindowViewModel().OpenProjectCommand.Execute(folder);

            Assert.Equal(1, MergedModuleManagerViewModel.Current.SwitchView);
        }

        [Fact]
        public void RecentProject_ReopensFromRcXml()
        {
            var folder = CreateProject();

            var start = new MainWindowViewModel();
            Assert.Equal(folder, start.LastProjects.Single().Project.ProjectFolderPath);
            start.OpenProjectCommand.Execute(folder);

            Assert.Equal(2, MergedModuleManagerViewModel.Current.SwitchView);
            // Reopening shows the project's name on the open-project screen.
            Assert.Equal("RC_ОПС1", new OpenProjectViewModel().ProjectName);
        }
    }
}
