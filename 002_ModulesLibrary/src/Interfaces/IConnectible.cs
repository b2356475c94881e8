/*
 * Contract for items that expose the communication-line segments attached to them, which equipment
 * reads when counting vertical cable runs.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using System.Collections.Generic;
using N = ModulesLibrary.Names.GlobalNames;
using X = ModulesLibrary.utils.GenXmlHelper;

namespace ModulesLibrary.Interfaces
{
   public interface IConnectible
   {
      List<LsSegment> ConnectedLsSegments { get; }
   }
}
