/*
 * Holds one project's flags, folder, name and DWG list, and stores them as XML in RCP.rcad inside
 * the project folder. Load reads that file and takes the folder path from its argument. Save
 * stamps LastAccessTime and rewrites the whole file. InitializeFS builds the project's subfolders
 * and copies in template files from the application folder. Equality and hashing both go through
 * ID.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Common.Helpers;
using ModulesLibrary.utils;
using MelneTec.Logic;

namespace MelneTec.Models
{
    [Serializable]
    public class Project
    {
        public Project()
        {
            LastAccessTime = DateTime.Now;
            ID = new Guid();
        }
        public Guid ID { get; set; }
        public bool HasRVi { get; set; }
        public bool HasSonar { get; set; }
        public bool HasStrazh { get; set; }
        public bool IsGlobal { get; set; }
        public bool IsSelvetra { get; set; }
        public string ProjectFolderPath { get; set; }
        public string ProjectName { get; set; }
        public List<ProjectFile> DwgFiles { get; set; }
        public DateTime CreationDate { get; set; }
        public DateTime LastAccessTime { get; set; }

        internal void Save()
        {
            LastAccessTime = DateTime.Now;
            // File.Create truncates an existing RCP.rcad, so each save replaces the whole document
            // rather than merging with it.
            using (Stream writer = File.Create(Path.Combine(ProjectFolderPath, "RCP.rcad")))
            {
                XmlSerializer x = new XmlSerializer(this.GetType());
                x.Serialize(writer, this);
            }
        }

        public static Project Load(string path)
        {
            string projectFile = "RCP.rcad";
            // An RCP.xml is renamed to RCP.rcad so the read below finds it; File.Move throws if
            // RCP.rcad is also present.
            if (File.Exists(Path.Combine(path, "RCP.xml")))
                File.Move(Path.Combine(path, "RCP.xml"), Path.Combine(path, "RCP.rcad"));
            using (FileStream file = File.OpenRead(Path.Combine(path, projectFile)))
            {
                XmlSerializer xg = new XmlSerializer(typeof(Project));
                Project project = (Project)xg.Deserialize(file);
                // The folder path comes from where the file was found and overrides any serialized
                // path, so a moved project folder still resolves its DWG and settings paths.
                project.ProjectFolderPath = path;
                return project;
            }
        }

        internal void InitializeFS(bool rewrite = false)
        {
            if (Directory.Exists(Path.Combine(AppPaths.ParentDirectory, "RCPD")) && Directory.Exists(Path.Combine(AppPaths.ParentDirectory, "_RCL")))
            {

                // If any of the three folders is missing, all four are created (CreateDirectory
                // leaves existing ones alone) and a settings file is written; a missing SETTINGS
                // folder alone does not trigger this.
                if (!Directory.Exists(Path.Combine(ProjectFolderPath, "DWG")) || !Directory.Exists(Path.Combine(ProjectFolderPath,"RCPD")) || !Directory.Exists(Path.Combine(ProjectFolderPath, "RCL")))
                {
                    Directory.CreateDirectory(Path.Combine(ProjectFolderPath, "DWG"));
                    Directory.CreateDirectory(Path.Combine(ProjectFolderPath, "RCPD"));
                    Directory.CreateDirectory(Path.Combine(ProjectFolderPath, "RCL"));
                    Directory.CreateDirectory((Path.Combine(ProjectFolderPath, "SETTINGS")));
                    XmlConfigWorker.AddEmptySettings( Path.Combine(ProjectFolderPath, "SETTINGS", "RP_Settings.xml"));
                }

                foreach (var file in Directory.GetFiles(Path.Combine(AppPaths.ParentDirectory, "RCPD")))
                {
                    // rewrite is File.Copy's overwrite flag: when false, the copy throws
                    // IOException as soon as a template file already exists in the project. Only
                    // top-level template files are copied.
                    File.Copy(file, Path.Combine(ProjectFolderPath, "RCPD", Path.GetFileName(file)), rewrite);
                }

                foreach (var file in Directory.GetFiles(Path.Combine(AppPaths.ParentDirectory, "_RCL")))
                {
                    File.Copy(file, Path.Combine(ProjectFolderPath, "RCL", Path.GetFileName(file)), rewrite);
                }
                
            }
            else
            {
                System.Windows.MessageBox.Show("Нарушена файловая инфраструктура программы. Невозможно создать проект.");
            }
            
       
        }

        /// <summary>
        /// Two projects are equal when their IDs match; GetHashCode hashes the same ID so the two
        /// stay consistent.
        /// </summary>
        public override bool Equals(object obj)
        {
            return ID == ((Project)obj).ID;
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
