/*
 * Models a box item whose record lives in the fittings database rather than the equipment one. Its
 * position name is a stored field used both as the model name and as the block attribute, and
 * copying creates a fresh database entry whose generated name is then written to the new block.
 * Two boxes are equal when their handles match.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.utils;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;

namespace ModulesLibrary.Items
{
    public class Box : BaseItemDb
    {
        public string Manufacturer { get; set; }
        public string PositionName { get; set; }

        public Box(string handle, string dwgId, string name, string manufacturer, string positionText, 
            string positionName, string ugoName, string article) : base(handle, dwgId, name, positionText, ugoName, article)
        {
            Manufacturer = manufacturer;
            PositionName = positionName;
            DbSourseFilePath = GlobalNames.FittingsDbFilePath;
        }

        public override string ModelPositName(string positionName = "")
        {
            return PositionName;
        }

        public override string ToolTipDescription(bool isShowNote = true)
        {
            var descr = "<Bold>Коробка</Bold><LineBreak/>" +
                        "<Underline>Производитель:</Underline> " + Manufacturer;
            return descr;
        }

        /// <summary>
        /// Writes only the drawing attribute, not the database, with undo recording paused and
        /// restored the same way as in the base class.
        /// </summary>
        public virtual void SetPositName(string newPositName)
        {
            //
            // Работа в чертеже
            //
            var db = HostApplicationServices.WorkingDatabase;
            var isUndoRec = db.UndoRecording;
            db.DisableUndoRecording(true);
            AcDbHelper.SetBlockAttr(Handle, AcDbHelper.AttrNamePositName, newPositName, DwgHelper.GetDwgPathById(DwgId));
            db.DisableUndoRecording(!isUndoRec);
        }

        /// <summary>
        /// The new box is reloaded from the fittings database by handle; if it does not load as a
        /// Box, no attribute is written.
        /// </summary>
        public override void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
        {
            var newName = GenXmlHelper.AddNewBoxToDb(newItemHandle, DbSourseFilePath);
            var newBox = GenXmlHelper.GetItemByHandle(newItemHandle, DbSourseFilePath, false, false) as Box;
            if (newBox != null) { newBox.SetPositName(newName); }
        }

        public override bool Equals(object obj)
        {
            var box = obj as Box;
            if (box == null) { return false; }
            return Handle == box.Handle;
        }

        public override int GetHashCode()
        {
            return Handle.GetHashCode();
        }
    }
}
