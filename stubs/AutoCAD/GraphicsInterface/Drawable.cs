// Stand-in for the CAD host's .NET API (Autodesk.AutoCAD.GraphicsInterface), written for this
// project: only the members the project calls.
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.GraphicsInterface
{
    /// <summary>Base of everything the host can draw.</summary>
    public abstract partial class Drawable : RXObject
    {
    }
}
