// Stand-in for the CAD host's automation (COM) document object, written for this project: only
// the members the project calls.
using Autodesk.AutoCAD.ApplicationServices;

namespace AcadStandIn
{
    /// <summary>What Document.GetAcadDocument() returns: the document's automation object.</summary>
    public partial class AcadDocument
    {
        private readonly Document _doc;

        internal AcadDocument(Document doc) { _doc = doc; }

        public string Name => System.IO.Path.GetFileName(_doc.Name);

        public string FullName => _doc.Name;

        /// <summary>Runs the text on the document's command line now (as typed), before returning.</summary>
        public void SendCommand(string command)
        {
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument = _doc;
            if (HostServices.ExecuteNow != null) HostServices.ExecuteNow(command);
            else HostServices.Enqueue(command);
        }
    }

    public static partial class HostServices
    {
        /// <summary>Runs command-line text at once (set by the host); SendCommand uses it.</summary>
        public static System.Action<string> ExecuteNow { get; set; }
    }
}
