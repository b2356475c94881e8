/*
 * Provides two AutoCAD LISP functions that switch undo recording on the working database and open
 * or close an undo mark. It also provides a pair of methods that attach and detach the plugin's
 * handlers on a document, its database and editor, the document manager, the application event
 * manager and the ribbon tooltip manager. The application, document-manager and tooltip events are
 * static and shared by every document, while database, document and editor events are per
 * document. The static properties and flags here are class-wide state shared by all open drawings.
 */
namespace BRATENIX
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using ModulesLibrary.DWG;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.ApplicationServices.Core;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.DatabaseServices.Filters;
    using Autodesk.AutoCAD.EditorInput;
    using Autodesk.AutoCAD.Internal;
    using Autodesk.AutoCAD.Internal.Reactors;
    using Autodesk.AutoCAD.Geometry;
    using Autodesk.AutoCAD.GraphicsInterface;
    using Autodesk.AutoCAD.Runtime;
    using ModulesLibrary.Items;
    using ModulesLibrary.Items.Equip;
    using ModulesLibrary.Items.Teleport;
    using ModulesLibrary.LsItems;
    using ModulesLibrary.StructSchema;
    using ModulesLibrary.utils;
    using ModulesLibrary;


    #region Commands Namespace
    public partial class MyCommands
    {
        /// <summary>
        /// Static and shared by all documents; it starts as an empty list rather than null.
        /// </summary>
        public static List<StructSchemaEquip> StructSchemaEquips { get; set; } = new List<StructSchemaEquip>();

        /// <summary>
        /// Static string-to-string map shared across documents; it starts empty.
        /// </summary>
        public static Dictionary<string, string> DbProjHashDict { get; set; } = new Dictionary<string, string>();

        public static bool ToolTipIsEnabled = true;
        public static bool IsCopyImage = false;

        private static ProgressMeterWrapper pm = null;

        /// <summary>
        /// Fetched once when the class is initialised, so the subscribe and unsubscribe methods
        /// attach to and detach from the same manager object.
        /// </summary>
        static Autodesk.AutoCAD.Internal.Reactors.ApplicationEventManager
        appEventMgr = ApplicationEventManager.Instance();


        /// <summary>
        /// Включает или выключает запись отмены (undo) для текущей базы данных.
        /// Пример: (SetUndoRecording "1") - включить запись, (SetUndoRecording "0") - выключить запись
        /// </summary>
        [LispFunction("SetUndoRecording")]
        public static void SetUndoRecording(ResultBuffer args)
        {
            // Only a call with exactly one argument does anything; with no arguments or with two
            // or more, the function returns without changes or messages.
            if (args.AsArray().Count() == 1)
            {
                try
                {
                    var rb = args.GetEnumerator();
                    while (rb.MoveNext())
                    {
                        var tv = rb.Current;

                        // Only text arguments are read, so the integer 1 is ignored. Only the
                        // exact strings "1" and "0" have an effect; a value such as "01" or "yes"
                        // changes nothing.
                        if (tv.TypeCode == (int)LispDataType.Text)
                        {
                            string result = tv.Value.ToString();
                            Database db = HostApplicationServices.WorkingDatabase;
                            if (result == "1")
                            {
                                // The argument is a disable flag, so it is the opposite of the
                                // LISP value: "1" passes false (recording on), and "0" passes true
                                // (recording off).
                                db.DisableUndoRecording(false);
                            }
                            if (result == "0")
                            {
                                db.DisableUndoRecording(true);
                            }
                        }

                    }
                }
                catch (System.Exception ex)
                {
                    // Errors are logged and echoed to the command line instead of being raised
                    // back to the LISP caller.
                    ModulesLibrary.utils.Logger.Error(ex, $"Ошибка метода SetUndoRecording:", args.ToStringExtended());
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода SetUndoRecording: {ex.Message}\n");
                }
            }
        }

        /// <summary>
        /// Устанавливает состояние блока отмены: "start" - начало, любое другое значение - окончание.
        /// Пример: (SetUndoBlockState "start")
        /// </summary>
        [LispFunction("SetUndoBlockState")]
        public static void SetUndoBlockState(ResultBuffer args)
        {
            if (args.AsArray().Count() == 1)
            {
                try
                {
                    if (args.AsArray()[0].TypeCode == (int)LispDataType.Text)
                    {
                        // The comparison ignores case, so "START" also begins the block; any other
                        // text, including "end" or an empty string, ends it.
                        bool isStart = args.AsArray()[0].Value.ToString().ToLower() == "start";
                        if (isStart)
                        {
                            // The steps mirror each other: on start, the mark is set and then
                            // recording is disabled; on end, recording is re-enabled and then the
                            // mark is closed.
                            Autodesk.AutoCAD.Internal.Utils.SetUndoMark(true);
                        }
                        HostApplicationServices.WorkingDatabase.DisableUndoRecording(isStart);
                        if (!isStart)
                        {
                            // Закрываем точку отката на этапе окончания
                            Autodesk.AutoCAD.Internal.Utils.SetUndoMark(false);
                        }


                        // UndoHelper receives the same isStart flag, this drawing's id and the
                        // source tag "lisp".
                        string strDwgId = ModulesLibrary.DWG.DwgHelper.GetDwgId("");

                        UndoHelper.SetUndoBlockState(isStart, strDwgId, "lisp", "");
                    }
                }
                catch (System.Exception ex)
                {
                    ModulesLibrary.utils.Logger.Error(ex, $"Ошибка метода SetUndoBlockState:", args.ToStringExtended());
                    Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода SetUndoBlockState: {ex.Message}\n");
                }
            }
        }


        public static void SubscribeToEvents(Document doc)
        {
            // Removing the handlers first means that calling this again for the same document does
            // not attach each handler a second time.
            UnsubscribeFromEvents(doc);
            Database db = doc.Database;
            Editor ed = doc.Editor;
            DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;


            // This is an application-wide event. Because each call removes it and then re-adds it,
            // it keeps a single subscription while it is attached only through this method.
            appEventMgr.ApplicationMainWindowSized += MyEvents.appEventMgr_ApplicationMainWindowSized;

            db.ObjectErased += MyEvents.db_OnObjectErased;
            db.ObjectAppended += MyEvents.db_OnObjectAppend;
            db.ObjectReappended += MyEvents.db_ObjectReappended;
            db.ObjectUnappended += MyEvents.db_ObjectUnappended;
            db.BeginSave += MyEvents.db_BeginSave;
            db.SaveComplete += MyEvents.db_SaveCopmlete;

            doc.CommandEnded += MyEvents.doc_CommanEnded;
            doc.CommandFailed += MyEvents.doc_CommandFailed;
            doc.CommandCancelled += MyEvents.doc_CommandCancelled;
            doc.CommandWillStart += MyEvents.doc_CommandWillStart;
            doc.BeginDocumentClose += MyEvents.doc_BeginDocumentClose;
            doc.ImpliedSelectionChanged += MyEvents.doc_ImpliedSelectionChanged;

            ed.SelectionAdded += MyEvents.ed_SelectionAdded;

            // This is attached on the shared document collection rather than on this document, so
            // the same remove-then-add rule applies as for the application event.
            docs.DocumentBecameCurrent += MyEvents.docs_DocumentBecameCurrent;

            ed.PointMonitor += MyEvents.EdPointMonitor;

            Autodesk.Windows.ComponentManager.ToolTipOpened += MyEvents.ComponentManager_ToolTipOpened;
        }


        /// <summary>
        /// Each handler here must match one added in SubscribeToEvents; a handler added there but
        /// not removed here would stay attached to the database, document or editor.
        /// </summary>
        public static void UnsubscribeFromEvents(Document doc)
        {
            Database db = doc.Database;
            Editor ed = doc.Editor;
            DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;


            appEventMgr.ApplicationMainWindowSized -= MyEvents.appEventMgr_ApplicationMainWindowSized;

            db.ObjectErased -= MyEvents.db_OnObjectErased;
            db.ObjectAppended -= MyEvents.db_OnObjectAppend;
            db.ObjectReappended -= MyEvents.db_ObjectReappended;
            db.ObjectUnappended -= MyEvents.db_ObjectUnappended;
            db.BeginSave -= MyEvents.db_BeginSave;
            db.SaveComplete -= MyEvents.db_SaveCopmlete;

            doc.CommandEnded -= MyEvents.doc_CommanEnded;
            doc.CommandFailed -= MyEvents.doc_CommandFailed;
            doc.CommandCancelled -= MyEvents.doc_CommandCancelled;
            doc.CommandWillStart -= MyEvents.doc_CommandWillStart;
            doc.BeginDocumentClose -= MyEvents.doc_BeginDocumentClose;
            doc.ImpliedSelectionChanged -= MyEvents.doc_ImpliedSelectionChanged;

            ed.SelectionAdded -= MyEvents.ed_SelectionAdded;

            // This also runs when SubscribeToEvents calls this method first, so forced pick is
            // turned on during subscription as well.
            ed.TurnForcedPickOn();
            ed.PointMonitor -= MyEvents.EdPointMonitor;

            docs.DocumentBecameCurrent -= MyEvents.docs_DocumentBecameCurrent;
            Autodesk.Windows.ComponentManager.ToolTipOpened -= MyEvents.ComponentManager_ToolTipOpened;
        }
    }
    #endregion
}
