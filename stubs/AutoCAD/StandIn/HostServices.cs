// Stand-in for the CAD host's .NET API, written for this project: the hooks through which the
// stand-in host program (AcadHost) feeds input to the API and receives its output.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Autodesk.AutoCAD.DatabaseServices;

namespace AcadStandIn
{
    /// <summary>
    /// Shared state between the API stand-in and its host: where messages go, where prompts and
    /// the command line read from, the queue filled by SendStringToExecute, and the LISP evaluator.
    /// </summary>
    public static partial class HostServices
    {
        private static readonly object Sync = new object();
        private static readonly LinkedList<string> Pending = new LinkedList<string>();

        /// <summary>Where the Editor writes (the host's standard output by default).</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>Reads the next line of outside input (standard input by default); null at end.</summary>
        public static Func<string> LineSource { get; set; } = Console.In.ReadLine;

        /// <summary>Evaluates a LISP call given as a ResultBuffer (name first); set by the host.</summary>
        public static Func<ResultBuffer, ResultBuffer> InvokeLisp { get; set; }

        /// <summary>Writes text to the host's output.</summary>
        public static void Write(string text)
        {
            TextWriter w = Out;
            if (w == null) return;
            if (string.IsNullOrEmpty(text)) return;
            lock (Sync)
            {
                w.Write(text);
                w.Flush();
                _atLineStart = text[text.Length - 1] == '\n';
            }
        }

        /// <summary>Queues text typed on the command line (SendStringToExecute); it runs after the current input item.</summary>
        public static void Enqueue(string text)
        {
            lock (Sync)
            {
                foreach (string item in Split(text)) Pending.AddLast(item);
            }
        }

        /// <summary>Puts command-line text before everything queued (it runs next).</summary>
        public static void PushFront(string text)
        {
            lock (Sync)
            {
                List<string> items = Split(text);
                for (int i = items.Count - 1; i >= 0; i--) Pending.AddFirst(items[i]);
            }
        }

        /// <summary>Number of queued input items.</summary>
        public static int PendingCount
        {
            get { lock (Sync) return Pending.Count; }
        }

        /// <summary>True when queued input waits.</summary>
        public static bool HasPending
        {
            get { lock (Sync) return Pending.Count > 0; }
        }

        /// <summary>Drops queued input.</summary>
        public static void ClearPending()
        {
            lock (Sync) Pending.Clear();
        }

        /// <summary>
        /// The next input item: queued text first, then a line of outside input. Null at end of input.
        /// </summary>
        public static string ReadItem()
        {
            lock (Sync)
            {
                if (Pending.Count > 0)
                {
                    string s = Pending.First.Value;
                    Pending.RemoveFirst();
                    return s;
                }
            }
            Func<string> src = LineSource;
            string line = src?.Invoke();
            return line?.TrimEnd('\r');
        }

        /// <summary>
        /// Splits command-line text into items as the host reads it: a parenthesised expression is
        /// one item, any other word ends at a space or a line end.
        /// </summary>
        public static List<string> Split(string text)
        {
            var items = new List<string>();
            if (text == null) return items;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '(' || c == '\'')
                {
                    int start = i;
                    int depth = 0;
                    bool inStr = false;
                    for (; i < text.Length; i++)
                    {
                        char ch = text[i];
                        if (inStr)
                        {
                            if (ch == '\\') { i++; continue; }
                            if (ch == '"') inStr = false;
                            continue;
                        }
                        if (ch == '"') inStr = true;
                        else if (ch == '(') depth++;
                        else if (ch == ')') { depth--; if (depth == 0) { i++; break; } }
                    }
                    items.Add(text.Substring(start, Math.Min(i, text.Length) - start));
                    if (i < text.Length && (text[i] == ' ' || text[i] == '\n' || text[i] == '\r')) i++;
                }
                else
                {
                    int start = i;
                    while (i < text.Length && text[i] != ' ' && text[i] != '\n' && text[i] != '\r') i++;
                    items.Add(text.Substring(start, i - start));
                    if (i < text.Length) i++;
                    if (i < text.Length && text[i - 1] == '\r' && text[i] == '\n') i++;
                }
            }
            return items;
        }
    }
}

namespace AcadStandIn
{
    using Autodesk.AutoCAD.ApplicationServices;

    public static partial class HostServices
    {
        private static bool _atLineStart = true;

        /// <summary>Starts a new line unless the output is at the start of one.</summary>
        public static void EnsureNewLine()
        {
            if (!_atLineStart) Write("\n");
        }

        /// <summary>A fresh session: no documents, default system variables, nothing queued, handlers dropped.</summary>
        public static void ResetSession()
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.Reset();
            SystemVariables.Reset();
            ClearPending();
            HostApplicationServices.WorkingDatabase = null;
            _atLineStart = true;
        }

        /// <summary>Opens a drawing file as a document (made active).</summary>
        public static Document OpenDocument(string fileName) => DocumentCollectionExtension.Open(Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager, fileName, false);

        /// <summary>Creates a new document that will be saved under the given name.</summary>
        public static Document NewDocument(string fileName)
            => Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.CreateDocument(null, fileName);

        /// <summary>Closes every document, raising the closing events (changes are discarded).</summary>
        public static void CloseAllDocuments()
        {
            DocumentCollection docs = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager;
            try { Autodesk.AutoCAD.ApplicationServices.Core.Application.RaiseQuitWillStart(); }
            catch (System.Exception ex) { ReportHandlerError(ex); }
            foreach (Document d in new List<Document>(docs.Documents))
            {
                try { docs.CloseDocument(d, false); }
                catch (System.Exception ex)
                {
                    ReportHandlerError(ex);
                    docs.ForgetDocument(d);
                }
            }
        }

        /// <summary>An exception out of a plug-in's event handler: reported, and the host goes on.</summary>
        private static void ReportHandlerError(System.Exception ex) => WriteError(ex.GetType().FullName + ": " + ex.Message);

        /// <summary>Reports an error on a line of its own: "; error: message".</summary>
        public static void WriteError(string message)
        {
            EnsureNewLine();
            Write("; error: " + message + "\n");
        }

        public static void BeginCommand(Document doc, string globalName) => doc.BeginCommand(globalName);

        /// <summary>Ends a command: 0 ended, 1 cancelled, 2 failed.</summary>
        public static void EndCommand(Document doc, string globalName, int outcome) => doc.EndCommand(globalName, outcome);

        public static void RaiseIdle() => Autodesk.AutoCAD.ApplicationServices.Core.Application.RaiseIdle();
    }
}
