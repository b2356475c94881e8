/*
 * Connectible teleport items that carry a teleport id, a drawing id, groupmates and a settable
 * segment filter, and compute connection points from optional extra points.
 */
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using System.Collections.Generic;

namespace ModulesLibrary.Interfaces
{
   public interface ITeleport : IConnectible
   {
      string TelepId { get; set; }
      List<BaseItemDb> Groupmate { get; }
      List<Point3d> ConnectionPoints(List<Point3d> additionalPoints = null);
      string DwgId { get; set; }
      List<LsSegment> FilterSegments { get; set; }
   }
}
