/*
 * Represents one drawn segment of a communication line: a line entity in a drawing with its line
 * name, type, cable and building location. Geometry is read lazily by handle, and length combines
 * a vertical part with the drawn length times the drawing scale. Segments round-trip through a
 * "##"-separated string and are saved as CableSegment XML elements. A fixed outside-building
 * location is the default and is never written to XML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.utils;
using ModulesLibrary.Items.Teleport;
using System.Windows.Forms;
using ModulesLibrary.Names;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;


namespace ModulesLibrary.LsItems
{
    public class LsSegment : BaseItemDwg
    {
        /// <summary>
        /// Cached geometry behind Line; null means not yet read.
        /// </summary>
        public LineSegment3d _line;
        /// <summary>
        /// Passed to the line lookup as its erased-entity option.
        /// </summary>
        public bool IsEnableLineIfErased { get; set; } = true;
        /// <summary>
        /// Segments built without a location get the outside-building default location.
        /// </summary>
        public LsSegment(string lsName="", string userLsName = "", string lsType = "", string handle = "", string idDescr = "0", 
            string location = "", string copyGroupId = "", string dwgId="", int dbLength = 0) : base(handle, dwgId, string.Empty)
        {
            IsFake = false;
            IsChangeUserLsName = false;
            LsName = lsName;
            UserLsName = userLsName;
            LsType = lsType;
            DwgId = dwgId;
            PortName = "";
            IdDescr = idDescr;
            Handle = handle;
            CopyGroupId = copyGroupId;
            DbLength = dbLength;
            Location = location != string.Empty 
                ? new BuildingLocation(location) 
                : new BuildingLocation("Вне здания","",-100);
        }
        
        /// <summary>
        /// The location becomes a new BuildingLocation built from the source's one, or a fresh
        /// default when it is null or default; IsWatched, VertLength and the cached line are not
        /// carried over.
        /// </summary>
        public LsSegment(LsSegment baseSegment) : base(baseSegment.Handle, baseSegment.DwgId, string.Empty)
        {
            IsFake = false;
            IsChangeUserLsName = baseSegment.IsChangeUserLsName;
            LsName = baseSegment.LsName;
            UserLsName = baseSegment.UserLsName;
            LsType = baseSegment.LsType;
            DwgId = baseSegment.DwgId;
            PortName = baseSegment.PortName;
            IdDescr = baseSegment.IdDescr;
            Handle = baseSegment.Handle;
            CopyGroupId = baseSegment.CopyGroupId;
            DbLength = baseSegment.DbLength;
            Location = baseSegment.Location != null && !baseSegment.Location.Equals(new BuildingLocation("Вне здания", "", -100))
                ? new BuildingLocation(baseSegment.Location)
                : new BuildingLocation("Вне здания", "", -100);
        }

        /// <summary>
        /// Parses the format written by ToString: type##name##user name with an optional fourth
        /// cable id; parts past four are ignored, and with fewer than three the names stay null.
        /// Handle, DwgId and Name are empty strings from the base constructor, and Location is left
        /// null.
        /// </summary>
        public LsSegment(string cableInfo)
        {
            IsFake = false;
            IsChangeUserLsName = false;
            PortName = "";
            IsWatched = false;
            DbLength = 0;
            var cableInfoList = cableInfo.Split(new[] {"##"}, StringSplitOptions.None);
            if (cableInfoList.Count() == 3)
            {
                LsType = cableInfoList[0];
                LsName = cableInfoList[1];
                UserLsName = cableInfoList[2];
            }
            else if (cableInfoList.Count() >= 4)
            {
                LsType = cableInfoList[0];
                LsName = cableInfoList[1];
                UserLsName = cableInfoList[2];
                IdDescr = cableInfoList[3];
            }
        }

        public bool IsFake { get; set; }
        public string CopyGroupId { get; set; }

        public string UserLsName { get; set; }
        public string LsName { get; set; }

        public string LsType { get; set; }
        public string IdDescr { get; set; }

        public Cable Cable
        {
            // Looked up in the cable library on every read, not cached.
            get { return GenXmlHelper.GetCableById(GlobalNames.CablesLibFilePath, IdDescr);}
        }

        public string PortName { get; set; }
        public bool IsChangeUserLsName { get; set; }

        public BuildingLocation Location { get; set; }
        public double VertLength { get; set; }

        public bool IsWatched { get; set; }
        public int DbLength { get; set; }
        
        /// <summary>
        /// Read from the drawing on first use and cached; setting it replaces the cache.
        /// </summary>
        public LineSegment3d Line { get { return _line ?? (_line = AcDbHelper.GetLineByHandle(Handle,DwgHelper.GetDwgPathById(DwgId),IsEnableLineIfErased)); } set { _line = value; } }

        /// <summary>
        /// Makes the segment's drawing active, opening it after a Yes from the user when it is not
        /// open (No aborts), then zooms to a square around the line midpoint and selects the entity
        /// if its handle resolves.
        /// </summary>
        public void Focuse()
        {
            var dwgInfo = DwgHelper.GetProjectDwgsInfo(new List<string> { DwgId }).First();
            if (Application.DocumentManager.MdiActiveDocument.Name != dwgInfo.Path)
            {

                if (Application.DocumentManager.OfType<Document>().All(doc => doc.Name != dwgInfo.Path))
                {
                    if (MessageBox.Show("Сегмент линии связи находится на закрытом чертеже. Открыть чертеж?",
                            "Подтверждение открытия чертежа", MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                        DialogResult.Yes)
                    {
                        Application.DocumentManager.Open(dwgInfo.Path);
                    }
                    else
                    {
                        return;
                    }
                }
                foreach (Document doc in Application.DocumentManager)
                {
                    if (doc.Name == dwgInfo.Path)
                    {
                        Application.DocumentManager.MdiActiveDocument = doc;
                    }
                }
            }
            if (Line != null)
            {
                // Half-width of the zoom square is a quarter of the drawing's half size; e.g. a
                // half size of 400 gives a square 200 units wide around the midpoint.
                var k = dwgInfo.GetZoomWindowHalfSize/4.0;
                var midX = (Line.EndPoint.X + Line.StartPoint.X)/2;
                var midY = (Line.EndPoint.Y + Line.StartPoint.Y)/2;
                var center = new Point3d(midX, midY, 0);
                var winLb = new Point3d(center.X - k, center.Y + k, 0);
                var winRt = new Point3d(center.X + k, center.Y - k, 0);
                var zoomLt = winLb;
                var zoomRb = winRt;
                var zoomCenter = new Point3d();
                ZoomClass.Zoom(zoomLt, zoomRb, zoomCenter, 1.0);
                ObjectId eId;
                if (MyExtensions.IsHandleValid(Handle, out eId))
                {
                    Application.DocumentManager.MdiActiveDocument.Editor.SetImpliedSelection(new[] {eId});
                }
            }
        }

        public XElement ToXelement()
        {
            // Length is always written as 0, and the location attribute only when it differs from
            // the default.
            var xele = new XElement("CableSegment",
                new XAttribute("handle", Handle),
                new XAttribute("id", IdDescr),
                new XAttribute("length", 0),
                new XAttribute("dwgId", DwgId));
            if (Location != null)
            {
                if (Location != null && !Location.Equals(new BuildingLocation("Вне здания", "", -100)))
                {
                    xele.SetAttributeValue("location", Location.ToString());
                }
            }
            return xele;
        }

        /// <summary>
        /// VertLength is scaled by 1000 and the drawn length by the drawing scale, and fake
        /// segments count only the vertical part; e.g. VertLength 2.5, line length 400, scale 10
        /// gives 2500 + 4000 = 6500.
        /// </summary>
        public double Length()
        {
            var dwgInfo = DwgHelper.GetProjectDwgsInfo(new List<string> { DwgId }).First();
            var scale = dwgInfo.ScaleDwg;
            return VertLength*1000 + (IsFake ? 0 : Line.Length*scale);
        }

        /// <summary>
        /// Adds PriorityAdditive times 1000, e.g. 6500 with additive 2 gives 8500.
        /// </summary>
        public double PriorityLength()
        {
            return Length() + PriorityAdditive*1000;
        }

        public int PriorityAdditive { get; set; }

        /// <summary>
        /// Falls back to a fixed text when the id finds no cable or finds the unassigned entry with
        /// id "0".
        /// </summary>
        public string FullBrandToolTip()
        {
            var cabl = GenXmlHelper.GetCableById(GlobalNames.CablesLibFilePath, IdDescr);
            if (cabl == null || cabl.Id == "0")
            {
                return "марка не назначена";
            }
            return cabl.FullBrandToolTip();
        }

        public string ToolTipDescription()
        {
            return " <LineBreak/><Underline>" + UserLsName + ": </Underline> " + FullBrandToolTip();
        }


        /// <summary>
        /// Takes the location of the first teleport whose first groupmate polygon contains the
        /// line's start point; null teleports and those without groupmates are skipped, and the
        /// location stays as is when none match.
        /// </summary>
        public void UpdateLocationInfo(string dwgPath, List<Items.Teleport.Teleport> typicalTeleps)
        {
            if (typicalTeleps.Any())
            {
                foreach (Items.Teleport.Teleport tp in typicalTeleps)
                {
                    if(tp == null) continue;
                    if (tp.Groupmate.Any())
                    {
                        var groupHandle = tp.Groupmate.First().Handle;
                        if (AcDbHelper.IsPointInPolygone(dwgPath, groupHandle, Line.StartPoint))
                        {
                            Location = new BuildingLocation(tp.Location);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Segments are equal when line name, line type and handle all match; the hash combines the
        /// same three fields.
        /// </summary>
        public override bool Equals(object obj)
        {
            var seg = obj as LsSegment;
            if (seg == null) { return false; }
            else { return seg.LsName == LsName && seg.LsType == LsType && seg.Handle==Handle; }
        }

        public override int GetHashCode()
        {
            return LsName.GetHashCode() ^ LsType.GetHashCode() ^ Handle.GetHashCode();
        }

        /// <summary>
        /// Sets one attribute of this segment in the line database, found by line name and handle.
        /// </summary>
        public void UpdateInDb(string attrName, string attrValue, bool createIfNotExist = false)
        {
            GenXmlHelper.SetSegmentAttr(GlobalNames.LsDbFilePath, LsName, Handle, new KeyValuePair<string, string>(attrName, attrValue), createIfNotExist);
        }

        public override string ToString()
        {
            // Writes the four fields separated by ##, the format the string constructor reads
            // back.
            return LsType + "##" + LsName + "##" + UserLsName + "##" + IdDescr;
        }
    }
}
