/*
 * Looks up AutoCAD drawings in the current project file and saves modified project drawings. The
 * project file is an XML document whose Project/DwgFiles/ProjectFile entries carry Id, FileName
 * and ratio elements. Each lookup reloads that file from the project directory, so results always
 * follow its current contents. Each lookup returns an empty value, or null for the info list, when
 * the configured project path is "none". A drawing is tied to an entry by comparing its full path
 * with the project DWG folder joined to FileName, and the entry's Id then keys the other lookups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.ApplicationServices.Core;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using static System.String;

namespace ModulesLibrary.DWG
{

    public static class DwgHelper
    {
        /// <summary>
        /// An empty path means the active document. The path is first turned into an id through
        /// GetDwgId and the entries are then scanned for that id, so a drawing counts as in the
        /// project only when its full path matches an entry's FileName under the DWG folder.
        /// </summary>
        public static bool IsDwgInProject(string docPath = "")
        {
            if (docPath == "")
                docPath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;
            bool res = false;
            string dwgId = GetDwgId(docPath);
            string currentProjectPath = GlobalNames.CurrentProjectDirPath;
            if (currentProjectPath == "none")
                return false;
            XDocument doc = XDocument.Load(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            foreach (XElement projectFile in doc.Descendants("Project").Descendants("DwgFiles").Elements("ProjectFile"))
            {
                if (projectFile.Elements("Id").Any())
                {
                    string id = projectFile.Elements("Id").First().Value;
                    if (dwgId == id)
                    {
                        res = true;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// When the id is unknown the name is empty, and Path.Combine then returns just the project
        /// DWG folder.
        /// </summary>
        public static string GetDwgPathById(string dwgId)
        {
            return Path.Combine(GlobalNames.ProjectDwgDirectoryPath, GetDwgNameById(dwgId));
        }

        /// <summary>
        /// The first entry that has both FileName and Id and a matching id wins; entries missing
        /// either element are skipped.
        /// </summary>
        public static string GetDwgNameById(string dwgId)
        {
            string currentProjectPath = GlobalNames.CurrentProjectDirPath;
            if (currentProjectPath == "none")
                return string.Empty;
            XDocument doc = XDocument.Load(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            foreach (XElement projectFile in doc.Descendants("Project").Descendants("DwgFiles").Elements("ProjectFile"))
            {
                if (projectFile.Elements("FileName").Any() && projectFile.Elements("Id").Any())
                {
                    string id = projectFile.Elements("Id").First().Value;
                    string name = projectFile.Elements("FileName").First().Value;
                    if (dwgId == id)
                        return name;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Only the first matching entry is removed, so later duplicates with the same id stay. The
        /// file is saved only when something was removed.
        /// </summary>
        public static void EraseDwgFromProjFile(string dwgId)
        {
            string currentProjectPath = GlobalNames.CurrentProjectDirPath;
            if (currentProjectPath == "none")
                return;
            XElement dwgToRemove = null;
            XDocument doc = XDocument.Load(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            foreach (XElement projectFile in doc.Descendants("Project").Descendants("DwgFiles").Elements("ProjectFile"))
            {
                if (projectFile.Elements("FileName").Any() 
                    && projectFile.Elements("Id").Any()
                    && projectFile.Elements("Id").First().Value == dwgId)
                {
                    dwgToRemove = projectFile;
                    break;
                }
            }
            if(dwgToRemove != null)
            {
                dwgToRemove.Remove();
                doc.Save(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            }
        }

        /// <summary>
        /// Reads the child element named keyAttr from the active drawing's entry. An empty string
        /// comes back when the drawing, the entry or the element is not found.
        /// </summary>
        public static string GetDwgDataByKey(string keyAttr)
        {
            var res = "";
            string dwgId = GetDwgId();
            string currentProjectPath = GlobalNames.CurrentProjectDirPath;
            if (currentProjectPath == "none")
                return "";
            XDocument doc = XDocument.Load(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            foreach (XElement projectFile in doc.Descendants("Project").Descendants("DwgFiles").Elements("ProjectFile"))
            {
                if (projectFile.Elements("FileName").Any())
                {
                    var id = projectFile.Elements("Id").First().Value;
                    if (dwgId == id && projectFile.Elements(keyAttr).Any())
                    {
                        XElement attr = projectFile.Element(keyAttr);
                        if (attr == null)
                            break;
                        res = attr.Value;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Returns null when no project is open but an empty list when nothing matches. A null
        /// dwgIds means all entries; otherwise only the listed ids are kept. Entries lacking
        /// FileName, Id or either drawing ratio are skipped.
        /// </summary>
        public static List<DwgInfo> GetProjectDwgsInfo(List<string> dwgIds = null)
        {
            List<DwgInfo> results = new List<DwgInfo>();
            string currentProjectPath = GlobalNames.CurrentProjectDirPath;
            if (currentProjectPath == "none")
                return null;
            XDocument doc = XDocument.Load(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            foreach (XElement projectFile in doc.Descendants("Project").Descendants("DwgFiles").Elements("ProjectFile"))
            {
                if (projectFile.Elements("FileName").Any() 
                    && projectFile.Elements("Id").Any()
                    && projectFile.Elements("DrawingRatioFrom").Any()
                    && projectFile.Elements("DrawingRatioTo").Any())
                {
                    string id = projectFile.Elements("Id").First().Value;
                    if (dwgIds != null && !dwgIds.Contains(id))
                        continue;
                    string fileName = projectFile.Elements("FileName").First().Value;
                    string path = Path.Combine(GlobalNames.ProjectDwgDirectoryPath, fileName);
                    string drawingRatioFromStr = projectFile.Elements("DrawingRatioFrom").First().Value;
                    string drawingRatioToStr = projectFile.Elements("DrawingRatioTo").First().Value;
                    double drawingRatioFrom;
                    double drawingRatioTo;
                    double scaleDwg = 0;
                    // Ratios parse with the invariant culture, so "0.5" needs a dot. Example:
                    // DrawingRatioFrom 1 and DrawingRatioTo 100 give scaleDwg 100. A failed parse
                    // leaves 0, and a From of 0 yields infinity rather than an exception, since
                    // this is double division.
                    if (double.TryParse(drawingRatioFromStr, NumberStyles.Any,
                            CultureInfo.InvariantCulture, out drawingRatioFrom)
                        && double.TryParse(drawingRatioToStr, NumberStyles.Any,
                            CultureInfo.InvariantCulture, out drawingRatioTo))
                    {
                        scaleDwg = drawingRatioTo / drawingRatioFrom;
                    }
                    
                    string printRatioFromStr = projectFile.Elements("PrintRatioFrom").First().Value;
                    string printRatioToStr = projectFile.Elements("PrintRatioTo").First().Value;
                    double printRatioFrom;
                    double printRatioTo;
                    double scalePrint = 0;
                    // The print scale is derived the same way; for example, PrintRatioFrom 1 and
                    // PrintRatioTo 200 give 200.
                    if (double.TryParse(printRatioFromStr, NumberStyles.Any,
                            CultureInfo.InvariantCulture, out printRatioFrom)
                        && double.TryParse(printRatioToStr, NumberStyles.Any,
                            CultureInfo.InvariantCulture, out printRatioTo))
                    {
                        scalePrint = printRatioTo / printRatioFrom;
                    }
                    results.Add(new DwgInfo(id, path, scaleDwg, scalePrint));
                }
            }
            return results;
        }

        /// <summary>
        /// The path must exactly equal, case-sensitively, the DWG folder joined to FileName. An
        /// empty path means the active document's name, and an empty string is returned when
        /// nothing matches.
        /// </summary>
        public static string GetDwgId(string dwgPath = "")
        {
            if (dwgPath == "")
                dwgPath = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Name;
            string res = "";
            string currentProjectPath = GlobalNames.CurrentProjectDirPath;
            if (currentProjectPath == "none")
                return "";
            XDocument doc = XDocument.Load(currentProjectPath + "\\" + GlobalNames.ProjectFileName);
            foreach (XElement projectFile in doc.Descendants("Project").Descendants("DwgFiles").Elements("ProjectFile"))
            {
                if (projectFile.Elements("FileName").Any())
                {
                    string nameFile = projectFile.Elements("FileName").First().Value;
                    if(dwgPath == Path.Combine(GlobalNames.ProjectDwgDirectoryPath, nameFile)
                    && projectFile.Elements("Id").Any())
                    {
                        res = projectFile.Elements("Id").First().Value;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// Saves every open, writable project drawing that has unsaved changes, then reactivates
        /// the drawing that was active at the start, matched by name.
        /// </summary>
        public static void SaveProjectDwgs()
        {
            DocumentCollection docCollect = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            var curDoc = docCollect.MdiActiveDocument?.Name;
            foreach (Document doc in docCollect)
            {
                if (IsDwgInProject(doc.Name) && !doc.IsReadOnly)
                {
                    // DBMOD is read through the application, which reports it for the active
                    // document, so each drawing is made active before it is checked.
                    if (docCollect.MdiActiveDocument != null
                        && docCollect.MdiActiveDocument != doc)
                        docCollect.MdiActiveDocument = doc;
                    var dbMod = Convert.ToInt32(Autodesk.AutoCAD.ApplicationServices.Core.Application.GetSystemVariable("DBMOD"));
                    // A non-zero DBMOD means the drawing has changes. The trailing space in
                    // "_QSAVE " ends the command as Enter would.
                    if (dbMod != 0)
                        AcDbHelper.GetMyAcadDocument(doc)?.SendCommand("_QSAVE ");
                }
                    
            }
            // The first loop leaves a different drawing active after switching, so the originally
            // active one is restored by name here.
            foreach (Document doc in docCollect)
            {
                if (docCollect.MdiActiveDocument != null && curDoc == doc.Name)
                    docCollect.MdiActiveDocument = doc;
            }
        }
    }

    /// <summary>
    /// Holds one project drawing's id, full path, drawing scale and print scale, as built by
    /// GetProjectDwgsInfo.
    /// </summary>
    public class DwgInfo
    {
        public DwgInfo(string id, string path, double scaleDwg, double scalePrint)
        {
            Id = id;
            Path = path;
            ScaleDwg = scaleDwg;
            ScalePrint = scalePrint;
        }

        public string Id { get; set; }
        public string Path { get; set; }
        public double ScaleDwg { get; set; }
        public double ScalePrint { get; set; }
        /// <summary>
        /// Example: ScaleDwg 100 and ScalePrint 200 give ScaleCoeff 2 and a half size of 40. With
        /// ScaleDwg 0 the coefficient becomes infinite or NaN.
        /// </summary>
        public double GetZoomWindowHalfSize => 20 * ScaleCoeff;
        public string Name => System.IO.Path.GetFileName(Path);
        public double ScaleCoeff => ScalePrint / ScaleDwg;
    }
}
