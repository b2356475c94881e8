/*
 * Keeps application-wide settings, namely a list of projects and a default project folder, in one
 * lazily created instance that is stored as XML at AppPaths.RCPath. Load replaces that instance
 * from the file. If reading fails, Load deletes a file that exists but can't be read, warns the
 * user, and writes the current settings back out. Static fields hold the open project and DWG
 * file. Rename moves that file on disk, updates its entry in the project and then calls Save,
 * which rewrites the XML from Current.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using Common.Helpers;
using Common.Helpers.AutoCad;
using ModulesLibrary.utils;
using MelneTec.Models;
using Environment = System.Environment;

namespace MelneTec.Logic
{
    public class GlobalSettings
    {
        public static Project Project;
        public static bool IsProjectEdit;
        public static bool IsDwgEdit;
        public static ProjectFile ProjectFile;

        /// <summary>
        /// Stays null until Current is first read or Load deserializes a file.
        /// </summary>
        private static GlobalSettings _current;

        /// <summary>
        /// XmlSerializer calls this constructor too, so these values remain whenever the XML lacks
        /// the matching elements.
        /// </summary>
        public GlobalSettings()
        {
            DefaultProjectFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Projects = new List<Project>();
        }

        /// <summary>
        /// The first access creates a default instance, so Save and the failure branch of Load
        /// write defaults when nothing was loaded.
        /// </summary>
        public static GlobalSettings Current => _current ?? (_current = new GlobalSettings());

        /// <summary>
        /// With three projects this gives 4, and with a null list it gives 1.
        /// </summary>
        public int LastProjectNumber
        {
            get
            {
                if (Projects != null)
                    return Projects.Count + 1;
                return 1;
            }
        }

        public List<Project> Projects { get; set; }
        public string DefaultProjectFolder { get; set; }

        public static void Load()
        {
            try
            {
                using (Stream reader = File.OpenRead(AppPaths.RCPath))
                {
                    var serializer = new XmlSerializer(typeof (GlobalSettings));
                    _current = (GlobalSettings) serializer.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                // On a first run the file is missing, so no warning is shown and a new file is
                // simply created.
                if (File.Exists(AppPaths.RCPath))
                {
                    File.Delete(AppPaths.RCPath);
                    Logger.Error(ex, "Ошибка при чтении файла RC.xml (файл поврежден или пуст): ");
                    MessageBox.Show("Файл настроек программы оказался поврежден, список последних проектов будет потерян.",
                        "Предупреждение", MessageBoxButton.OK, MessageBoxImage.Error);
                }
                using (Stream stream = File.Create(AppPaths.RCPath))
                {
                    var serializer = new XmlSerializer(typeof(GlobalSettings));
                    serializer.Serialize(stream, Current);
                }
            }
        }

        public static bool Rename(string newName)
        {
            // Both paths sit in the project's DWG subfolder. Project and ProjectFile must be set
            // first, or dereferencing them throws NullReferenceException.
            var lastName = Path.Combine(Path.Combine(Project.ProjectFolderPath, "DWG"), ProjectFile.FileName);
            var fileName = Path.Combine(Path.Combine(Project.ProjectFolderPath, "DWG"), newName);
            // Returns false without changing anything when the old file is missing or
            // Dwg.CanDeleteDwg refuses it.
            if (File.Exists(lastName) && Dwg.CanDeleteDwg(lastName))
            {
                if (File.Exists(fileName))
                {
                    MessageBox.Show("Файл таким с именем уже существует в папке проекта.");
                    return false;
                }

                File.Move(lastName, fileName);
                if (File.Exists(fileName))
                    File.Delete(lastName);
                ProjectFile.FileName = newName;
                // Replaces the first project entry whose Id matches ProjectFile.
                if (Project.DwgFiles.Select(x => x.Id).Contains(ProjectFile.Id))
                {
                    for (var i = 0; i < Project.DwgFiles.Count; i++)
                    {
                        if (Project.DwgFiles[i].Id == ProjectFile.Id)
                        {
                            Project.DwgFiles[i] = ProjectFile;
                            break;
                        }
                    }
                }
                Save();
                return true;
            }
            return false;
        }

        public static void Save()
        {
            // FileMode.OpenOrCreate does not truncate, so deleting first stops trailing bytes from
            // a longer old file from following the new XML.
            if (File.Exists(AppPaths.RCPath))
                File.Delete(AppPaths.RCPath);
            using (Stream writer = new FileStream(AppPaths.RCPath, FileMode.OpenOrCreate))
            {
                var serializer = new XmlSerializer(typeof (GlobalSettings));
                serializer.Serialize(writer, Current);
            }
        }
    }
}
