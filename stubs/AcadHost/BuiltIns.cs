// Stand-in for the CAD host program, written for this project: the host's own commands that the
// plug-ins send to the command line (QSAVE/SAVE, UNDO with its options, OPEN, ERASE).
using System;
using System.Collections.Generic;
using System.IO;
using AcadStandIn;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;

namespace AcadHost
{
    public sealed partial class Host
    {
        /// <summary>UNDO Control state per document: "All", "One" or "None" (undo off).</summary>
        private readonly Dictionary<Document, string> _undoControl = new Dictionary<Document, string>();

        /// <summary>Runs a built-in command; false when the name is not one.</summary>
        private bool RunBuiltIn(string name, Document doc)
        {
            switch (name)
            {
                case "QSAVE":
                case "SAVE":
                    HostServices.BeginCommand(doc, name);
                    doc.Database.SaveAs(doc.Name, DwgVersion.Current);
                    HostServices.EndCommand(doc, name, 0);
                    return true;
                case "UNDO":
                {
                    HostServices.BeginCommand(doc, name);
                    int outcome = Undo(doc) ? 0 : 1;
                    HostServices.EndCommand(doc, name, outcome);
                    return true;
                }
                case "OPEN":
                    Open(doc);
                    return true;
                case "ERASE":
                {
                    HostServices.BeginCommand(doc, name);
                    int outcome = 0;
                    try
                    {
                        outcome = Erase(doc) ? 0 : 1;
                    }
                    catch (System.Exception ex)
                    {
                        outcome = 2;
                        Error(Unwrap(ex));
                    }
                    HostServices.EndCommand(doc, name, outcome);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// OPEN: asks the file name on the command line (the console host has no file dialog, whatever FILEDIA
        /// says); the drawing opens as the command ends, then becomes the active document.
        /// </summary>
        private static void Open(Document doc)
        {
            HostServices.BeginCommand(doc, "OPEN");
            PromptResult r = doc.Editor.GetString(new PromptStringOptions("Enter name of drawing to open: ") { AllowSpaces = true });
            string path = r.Status == PromptStatus.OK ? r.StringResult.Trim().Trim('"') : "";
            HostServices.EndCommand(doc, "OPEN", r.Status == PromptStatus.OK ? 0 : 1);
            if (path.Length == 0) return;
            if (!File.Exists(path))
            {
                HostServices.EnsureNewLine();
                HostServices.Write("Cannot find the specified drawing file.\n");
                return;
            }
            HostServices.OpenDocument(path);
        }

        /// <summary>ERASE: "Select objects: " (handles or ALL, through the Editor's selection), then erases them; objects on locked layers stay.</summary>
        private static bool Erase(Document doc)
        {
            PromptSelectionResult sel = doc.Editor.GetSelection(new PromptSelectionOptions());
            if (sel.Status == PromptStatus.Cancel) return false;
            if (sel.Status != PromptStatus.OK) return true;
            int locked = 0;
            Database db = doc.Database;
            using (Transaction tr = db.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in sel.Value.GetObjectIds())
                {
                    try
                    {
                        tr.GetObject(id, OpenMode.ForWrite).Erase();
                    }
                    catch (Autodesk.AutoCAD.Runtime.Exception ex) when (ex.ErrorStatus == Autodesk.AutoCAD.Runtime.ErrorStatus.OnLockedLayer)
                    {
                        locked++;
                    }
                }
                tr.Commit();
            }
            if (locked > 0) HostServices.Write(locked + " were on a locked layer.\n");
            return true;
        }

        private static string Option(string reply) => (reply ?? "").Trim().TrimStart('_').ToUpperInvariant();

        /// <summary>
        /// UNDO: reads its options as the host asks them. The stand-in keeps no undo history, so
        /// undoing steps changes nothing; the Control setting (All/None/One) is kept per document.
        /// </summary>
        private bool Undo(Document doc)
        {
            Editor ed = doc.Editor;
            string control = _undoControl.TryGetValue(doc, out string c) ? c : "All";
            if (control == "None") return UndoControl(doc, ed);
            PromptResult r = ed.GetString("Enter the number of operations to undo or [Auto/Control/BEgin/End/Mark/Back] <1>: ");
            if (r.Status != PromptStatus.OK) return false;
            switch (Option(r.StringResult))
            {
                case "C":
                case "CONTROL":
                    return UndoControl(doc, ed);
                case "A":
                case "AUTO":
                    return ed.GetString("Enter UNDO Auto mode [ON/OFF] <On>: ").Status == PromptStatus.OK;
            }
            return true;
        }

        private bool UndoControl(Document doc, Editor ed)
        {
            PromptResult r = ed.GetString("Enter an UNDO control option [All/None/One/Combine/Layer] <All>: ");
            if (r.Status != PromptStatus.OK) return false;
            switch (Option(r.StringResult))
            {
                case "":
                case "A":
                case "ALL":
                    _undoControl[doc] = "All";
                    return true;
                case "N":
                case "NONE":
                    _undoControl[doc] = "None";
                    return true;
                case "O":
                case "ONE":
                    _undoControl[doc] = "One";
                    return true;
                case "C":
                case "COMBINE":
                    return ed.GetString("Combine zoom and pan operations? [Yes/No] <Yes>: ").Status == PromptStatus.OK;
                case "L":
                case "LAYER":
                    return ed.GetString("Combine layer property operations? [Yes/No] <Yes>: ").Status == PromptStatus.OK;
            }
            return true;
        }
    }
}
