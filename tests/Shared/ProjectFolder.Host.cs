using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using AcadHost;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace TestShared
{
    public partial class ProjectFolder
    {
        public Host Host { get; private set; }

        /// <summary>Starts the host on the install layout with the drawings open.</summary>
        protected void StartHost(params string[] drawings) => Host = Host.Start(InstallDir, drawings);

        partial void Stop() => Host.Current?.Stop();

        /// <summary>
        /// Runs the input in the host on an STA thread; each step is applied, from the message loop,
        /// to the next form (dialog or message box) that comes up. A step that throws closes the forms
        /// and fails the call.
        /// </summary>
        public string Run(string input, params Action<Form>[] steps)
        {
            string printed = null;
            Exception fault = null;
            var thread = new Thread(() =>
            {
                var pending = new Queue<Action<Form>>(steps);
                var handled = new HashSet<Form>();
                using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (s, e) =>
                    {
                        var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => !handled.Contains(f) && f.Visible);
                        if (form == null || pending.Count == 0) return;
                        handled.Add(form);
                        var step = pending.Dequeue();
                        form.BeginInvoke((Action)(() =>
                        {
                            try { step(form); }
                            catch (Exception ex) { fault = ex; Application.OpenForms.Cast<Form>().ToList().ForEach(x => x.Close()); }
                        }));
                    };
                    timer.Start();
                    try { printed = Host.Run(input); }
                    catch (Exception ex) { fault = ex; }
                }
                if (fault == null && pending.Count > 0) fault = new Exception(pending.Count + " dialog steps left");
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (fault != null) throw new Exception("Run failed: " + printed, fault);
            return printed;
        }

        /// <summary>Sets the host's variables (name, value, …) as the LISP program does before it calls a plug-in.</summary>
        public void SetVars(params string[] nameValues)
        {
            for (int i = 0; i < nameValues.Length; i += 2)
                Host.Run($"(setvar \"{nameValues[i]}\" \"{nameValues[i + 1]}\")\n");
        }

        /// <summary>
        /// Records the shipped library's equipment of the article, inserted as the block with the full handle
        /// ("handle#layout"), as the LISP program does after an insertion: USERS3 "equipment", USERS4 its fields
        /// (heights, article, position prefix, library, position type, text, not complex, no power), USERS5 its
        /// position name, then (AddToDbProject …). Returns what the call printed.
        /// </summary>
        public string AddEquipment(string fullHandle, string article, string positName, string prefix = "", string positType = "address")
        {
            var handle = fullHandle.Split('#');
            SetVars("USERS3", "equipment", "USERS5", positName, "USERS4",
                $"2.5###2.3###{article}###{prefix}###{ModulesLibrary.Names.GlobalNames.EquipLibFilePath}###{positType}###{positName}###False######");
            return Host.Run($"(AddToDbProject \"a###b###{handle[0]}###{handle[1]}###c\")\n");
        }

        public static T Find<T>(Form f, string name) where T : Control => (T)f.Controls.Find(name, true)[0];

        public static void Click(Form f, string name) => Find<Button>(f, name).PerformClick();
    }

    /// <summary>
    /// A stand-in drawing. Each entity goes into model space in a transaction of its own and gets the full
    /// handle "handle#Time" (then Time += Step); one given a type is marked as the program marks its objects
    /// (XData of the application "selvetra": type and Time). Blocks and layers are made on first use.
    /// </summary>
    public class Drawing
    {
        public readonly Database Db = new Database(true, true);
        public int Time = 1, Step;

        private static ObjectId Symbol(Transaction tr, ObjectId tableId, SymbolTableRecord record)
        {
            var table = (SymbolTable)tr.GetObject(tableId, OpenMode.ForWrite);
            if (table.Has(record.Name))
                return table[record.Name];
            var id = table.Add(record);
            tr.AddNewlyCreatedDBObject(record, true);
            return id;
        }

        public ObjectId Block(string name)
        {
            using (var tr = Db.TransactionManager.StartTransaction())
            {
                var id = Symbol(tr, Db.BlockTableId, new BlockTableRecord { Name = name });
                tr.Commit();
                return id;
            }
        }

        public string Add(Entity entity, string type = null)
        {
            using (var tr = Db.TransactionManager.StartTransaction())
            {
                Symbol(tr, Db.LayerTableId, new LayerTableRecord { Name = entity.Layer });
                ((BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(Db), OpenMode.ForWrite)).AppendEntity(entity);
                tr.AddNewlyCreatedDBObject(entity, true);
                if (type != null)
                {
                    Symbol(tr, Db.RegAppTableId, new RegAppTableRecord { Name = "selvetra" });
                    entity.XData = new ResultBuffer(new TypedValue(1001, "selvetra"), new TypedValue(1000, type), new TypedValue(1071, Time));
                }
                tr.Commit();
            }
            Time += Step;
            return entity.Handle + "#" + (Time - Step);
        }

        public string Insert(string block, double x, double y, string type = null) => Add(new BlockReference(new Point3d(x, y, 0), Block(block)), type);

        public string Line(double x1, double y1, double x2, double y2, string type = null) =>
            Add(new Line(new Point3d(x1, y1, 0), new Point3d(x2, y2, 0)), type);

        public string Rectangle(double x1, double y1, double x2, double y2, string type)
        {
            var pline = new Polyline { Closed = true };
            foreach (var (x, y) in new[] { (x1, y1), (x2, y1), (x2, y2), (x1, y2) })
                pline.AddVertexAt(pline.NumberOfVertices, new Point2d(x, y), 0, 0, 0);
            return Add(pline, type);
        }

        public void Save(string path) => Db.SaveAs(path, DwgVersion.Current);
    }
}
