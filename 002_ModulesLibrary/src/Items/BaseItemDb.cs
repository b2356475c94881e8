/*
 * Base for equipment items that have both a block in a drawing and a record in an XML database
 * file. Records are matched by their handle attribute among the Equipment elements under
 * EquipmentList, and deleting, copying and attribute updates all go through that key. Flags sort
 * an item into an equipment kind by its UGO name. Renaming writes to the record first and then to
 * the block's position-name attribute, with undo recording paused.
 */
using Autodesk.AutoCAD.DatabaseServices;
using ModulesLibrary.DWG;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using System;
using System.Collections.Generic;
using System.Windows;
using ModulesLibrary.Items.Equip;

namespace ModulesLibrary.Items
{
    public class BaseItemDb : BaseBlockDwg
    {
        public BaseItemDb(string handle, string dwgId = "", string name = "", string positionText = "", string ugoName = "", string article = "") : base(handle, dwgId, name)
        {
            UgoName = ugoName;
            Article = article;
            PositionText = positionText;
            // Every item starts pointed at the equipment database; subclasses such as Box swap in
            // their own file after this constructor runs.
            DbSourseFilePath = GlobalNames.EquipDbFilePath;

            FilterSegments = null;
            LsNamesIsLastItemOnBranch = new List<string>();
        }

        #region Work attributes
        public string UgoName { get; set; }
        public string Article { get; set; }
        public string PositionText { get; set; }

        public string DbSourseFilePath { get; set; }

        public List<LsSegment> FilterSegments { get; set; }
        public List<string> LsNamesIsLastItemOnBranch { get; set; }
        #endregion

        /// <summary>
        /// Kind flags compare UgoName with exact values or prefixes, and kinds can overlap: an
        /// RC-UGO-MSHS- item counts as both an address label and a slave.
        /// </summary>
        public bool IsMainAddressEquip => UgoName == "RC-UGO-PPK-01" 
            || UgoName== "RC-UGO-PPK-04"|| UgoName == "RC-UGO-PPK-03";
        public bool IsAleksaRm => UgoName.StartsWith("RC-UGO-MRRK-");
        public bool IsRmModule => UgoName.StartsWith("RC-UGO-RM-") || IsAleksaRm;
        public bool IsMrk30AMaster => UgoName == "RC-UGO-MRK-01";
        public bool IsMro => UgoName == "RC-UGO-PRU-01";
        public bool IsMdu => UgoName.StartsWith("RC-UGO-MDU-");
        public bool IsMpt => UgoName == "RC-UGO-MUP-01";
        public bool IsFlap => UgoName.StartsWith("RC-UGO-KLAP-");
        public bool IsPс => UgoName.StartsWith("RC-UGO-PC-");
        public bool IsArm => UgoName == "RC-UGO-PPK-02";
        public bool IsSonarMainEquip => UgoName.StartsWith("RC-UGO-SNR-");
        public bool IsInterfaceMainModuleRs => UgoName == "RC-UGO-MS-02" || UgoName == "RC-UGO-MS-01" || UgoName == "RC-UGO-MS-05";
        public bool IsPowerSourse => UgoName == "RC-UGO-IP12-01" || UgoName == "RC-UGO-IP24-01";
        public bool IsPowerBr => UgoName == "RC-UGO-BRP-01";
        public bool IsAleksaAm => UgoName.StartsWith("RC-UGO-MSHS-");
        /// <summary>
        /// True only for an Mrk that is not the master and whose UGO name starts with one of the
        /// six listed prefixes; the type check runs first, so the cast is reached only for Mrk
        /// items.
        /// </summary>
        public bool IsAleksaAutonom => this is Mrk && !(this as Mrk).IsMaster && (UgoName.StartsWith("RC-UGO-IDTR-") || UgoName.StartsWith("RC-UGO-ITTR-") || UgoName.StartsWith("RC-UGO-IRR-")
                                                                               || UgoName.StartsWith("RC-UGO-OS-") || UgoName.StartsWith("RC-UGO-OZ-") || UgoName.StartsWith("RC-UGO-OK-"));
        public bool IsAleksaSlave => IsAleksaAutonom || IsAleksaRm || IsAleksaAm;
        public bool IsAddressLabel => UgoName.StartsWith("RC-UGO-AM-") || IsAleksaAm;
        public bool IsAkp => UgoName=="RC-UGO-AKP-01";
        public bool IsCupboardAssembled => UgoName.StartsWith("RC-UGO-SHUNV-") || UgoName.StartsWith("RC-UGO-SHUZ-");

        #region Functions

        public virtual void Delete()
        {
            //
            // Удаление из бд
            //
            GenXmlHelper.RemoveXelementFromXmlByKey(DbSourseFilePath, new KeyValuePair<string, string>("handle", Handle), "EquipmentList", "Equipment");
        }

        /// <summary>
        /// Duplicates this item's database record under the new handle with no attribute overrides;
        /// the two flags are not used at this level.
        /// </summary>
        public virtual void Copy(bool isImageCopy, bool isFloorCopy, string newItemHandle)
        {
            GenXmlHelper.CopyItemInDb(Handle, newItemHandle, new List<KeyValuePair<string, string>>(),
                DbSourseFilePath);
        }
        #endregion

        public virtual void SetPositName(string newPositName, bool isChangeImagePosName = true, Database db = null)
        {
            // Teleports keep their name in the id attribute, other items in positName.
            var dbItemHandleName = this is Teleport.Teleport ? "id" : "positName";
            
            if (db == null)
                db = HostApplicationServices.WorkingDatabase;

            // The current undo state is saved so that passing !isUndoRec at the end turns
            // recording back on only if it was on before.
            var isUndoRec = db.UndoRecording;
            db.DisableUndoRecording(true);

            //
            // Work with db
            UpdateInDb(dbItemHandleName, newPositName);

            //
            // Work with modelspace
            string positName = ModelPositName(newPositName);
            // The block gets ModelPositName's form of the name, which unless a subclass overrides
            // it is Name rather than the new text.
            AcDbHelper.SetBlockAttr(Handle, AcDbHelper.AttrNamePositName, positName, DwgHelper.GetDwgPathById(DwgId));
            db.DisableUndoRecording(!isUndoRec);
        }

        /// <summary>
        /// Sets one attribute on the record whose handle matches this item; createIfNotExist is
        /// passed through to the helper.
        /// </summary>
        public void UpdateInDb(string attrName, string attrValue, bool createIfNotExist = false)
        {
            GenXmlHelper.SetAttrByKey(DbSourseFilePath, new KeyValuePair<string, string>(attrName, attrValue),
                new KeyValuePair<string, string>("handle", Handle), "EquipmentList", "Equipment", createIfNotExist);
        }

        /// <summary>
        /// Same as the single-attribute overload but writes every pair of the dictionary in one
        /// call.
        /// </summary>
        public void UpdateInDb(Dictionary<string, string> attrKeyValueDict, bool createIfNotExist = false)
        {
            GenXmlHelper.SetAttrsByKey(DbSourseFilePath, attrKeyValueDict,
                new KeyValuePair<string, string>("handle", Handle), "EquipmentList", "Equipment", createIfNotExist);
        }
    }
}
