/*
 * Registers blocks inserted in a drawing as records in the project XML databases, and connects
 * equipment to a line. AutoLISP calls these functions, and AutoCAD system variables carry the data
 * in both directions: USERS3 holds the item type, USERS4 holds "###"-separated item details, and
 * USERS2, USERS5 and USERI5 hold the current identifier or position name. AddToDbProject reads
 * these variables for each text argument and writes records through GenXmlHelper.AddToProjectDb.
 * It then writes the next free identifier or position name back into the same variables, so the
 * next insertion starts from it. AddEquipToLs looks up equipment by handle, picks a free port that
 * supports the line's type and binds the line to that port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using BaseEquipment = ModulesLibrary.Items.Equip.BaseFullEquipment;
using ModulesLibrary.Items.Teleport;

namespace BRATENIX
{
    /// <summary>
    /// Содержит функции для вызова из AutoLISP
    /// </summary>
    public partial class MyCommands
    {
        /// <summary>
        /// Returns 0 as soon as a text argument fails a field-count check, which skips any
        /// remaining arguments. It returns 1 in every other case: when args is null, when no
        /// argument is text, when the item type matches no branch, or after an exception has been
        /// caught and reported.
        /// </summary>
        [LispFunction("AddToDbProject")]
        public int AddToDbProject(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    // Each argument is handled on its own, and only arguments of LISP text type
                    // are processed. Several text arguments make several passes against the same
                    // system variables.
                    ResultBufferEnumerator enumerator = args.GetEnumerator();

                    while (enumerator.MoveNext())
                    {
                        TypedValue typedValue = enumerator.Current;

                        if (typedValue.TypeCode == (int)LispDataType.Text)
                        {
                            // The flag is set before any validation, so it stays enabled even when
                            // this argument is rejected with 0.
                            BackupHelper.IsBackupCreationEnabled = true;
                            // Trim applies to the whole string before the split, so spaces inside
                            // fields are kept. StringSplitOptions.None keeps empty fields, so
                            // "a######b" gives "a", "", "b".
                            string[] argFields = typedValue.Value.ToString().Trim().Split(new string[1] { "###" }, StringSplitOptions.None);

                            // Fewer than 5 fields means the basic information is incomplete. This
                            // check also guarantees that argFields[2] and argFields[3] exist.
                            if (argFields.Length < 5) // основная информация
                            {
                                return 0;
                            }

                            // Exactly 9 fields carry four extra values at indices 5 to 8, which
                            // only the Equipment/Akp branch reads.
                            if (argFields.Length > 9) // доп. информация по ОРС
                            {
                                return 0;
                            }

                            string telepHandle = argFields[2];
                            string currLayoutHandle = argFields[3];
                            // The drawing id keys the undo bookkeeping and is stored as dwgId on
                            // every record written below.
                            string currDwgId = DwgHelper.GetDwgId();
                            // The lowercase type is compared with ItemTypes constants. A type that
                            // matches no branch writes nothing, and the method returns 1.
                            string itemType = Application.GetSystemVariable("USERS3")
                                .ToString().ToLower();

                            // Only drawings that already have an entry get the handle, and a null
                            // entry is replaced with fresh info for this drawing. This runs before
                            // the per-type field checks, so the handle stays recorded even if a
                            // branch later returns 0.
                            if (UndoHelper.CurrentDwgUndoBlockInfos.ContainsKey(currDwgId))
                            {
                                DwgUndoBlockInfo undoBlockInfo = UndoHelper.CurrentDwgUndoBlockInfos[currDwgId] ?? new DwgUndoBlockInfo(currDwgId);
                                undoBlockInfo.HandlesNotCables.Add(telepHandle);
                                UndoHelper.CurrentDwgUndoBlockInfos[currDwgId] = undoBlockInfo;
                            }

                            if ((itemType == ItemTypes.Unit) || (itemType == ItemTypes.Cabinet))
                            {
                                // Units are written to the fittings database and cabinets to the
                                // equipment database.
                                string dbFilePath = itemType == ItemTypes.Unit ? GlobalNames.FittingsDbFilePath : GlobalNames.EquipDbFilePath;

                                // Cabinets and units also need argFields[5] and argFields[6] (the border
                                // block and its layout). If fewer than 7 fields arrive, an
                                // IndexOutOfRange exception is caught and the method still returns
                                // 1.
                                string borderHandle1 = argFields[5];
                                string currLayoutHandle2 = argFields[6];
                                // USERS4 must split into exactly three fields: name, line type and
                                // text. Any other count rejects the argument.
                                string[] users4Fields = Application.GetSystemVariable("USERS4").ToString().Split(new string[1]
                                {
                                    "###"
                                }, StringSplitOptions.None);

                                if (users4Fields.Count() != 3) // ###НАИМЕНОВАНИЕ_ИЗДЕЛИЯ###HQ_КОД_LS_ДОБАВЛЯЕМОГО_АЛС_ЕСЛИ_ЕСТЬ###ТЕКСТ_ДЛЯ_СВЯЗИ
                                {
                                    return 0;
                                }

                                string name = users4Fields[0];
                                string lsType = users4Fields[1];
                                string text = users4Fields[2];
                                // USERS2 holds the current teleport id as text. The block record
                                // and the border record both get this same id.
                                string currTelepId = Application.GetSystemVariable("USERS2").ToString();
                                // Handles are stored as "blockHandle#layoutHandle", so block "2A1"
                                // on layout "1F" becomes "2A1#1F".
                                string teleport1Handle = telepHandle + "#" + currLayoutHandle;

                                // The first record describes the inserted block itself and is
                                // marked as not a border.
                                GenXmlHelper.AddToProjectDb(lsType, dbFilePath, name, new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string, string>("id", currTelepId),
                                    new KeyValuePair<string, string>("handle", teleport1Handle),
                                    new KeyValuePair<string, string>("positText", text),
                                    new KeyValuePair<string, string>("isSaved", "false"),
                                    new KeyValuePair<string, string>("isBorder", "false"),
                                    new KeyValuePair<string, string>("dwgId", currDwgId)
                                }
                                );

                                // The border handle is combined with its own layout handle, which
                                // comes from field 6 and not field 3.
                                string teleport2Handle = borderHandle1 + "#" + currLayoutHandle2;

                                // The second record has the same id and text but is flagged as the
                                // border, so one insertion produces two records.
                                GenXmlHelper.AddToProjectDb(lsType, dbFilePath, name, new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string, string>("id", currTelepId),
                                    new KeyValuePair<string, string>("handle", teleport2Handle),
                                    new KeyValuePair<string, string>("positText", text),
                                    new KeyValuePair<string, string>("isSaved", "false"),
                                    new KeyValuePair<string, string>("isBorder", "true"),
                                    new KeyValuePair<string, string>("dwgId", currDwgId)
                                }
                                );

                                Logger.Info(String.Format("Вставка блока типа {0}:", itemType), "telepId = " + currTelepId, "handle block = " + telepHandle + "#" + currLayoutHandle, "handle border = " + borderHandle1);

                                // Both records must already be written, because the item is read
                                // back from the database by the block handle. The next free
                                // teleport id it yields goes into USERS2 for the next unit or
                                // cabinet.
                                string newTelepId = (GenXmlHelper.GetItemByHandle(teleport1Handle, dbFilePath) as Teleport).GetNextFreeTelepId();
                                Application.SetSystemVariable("USERS2", newTelepId);
                            }
                            else if ((itemType == ItemTypes.Equipment) || (itemType == ItemTypes.Akp))
                            {
                                // USERS4 must have 10 or 11 fields. Index 9 is never read in this
                                // branch, and index 10, when present, is the ceiling height.
                                string[] users4Fields = Application.GetSystemVariable("USERS4")
                                   .ToString().Split(new string[1] { "###" }, StringSplitOptions.None);

                                if (users4Fields.Count() < 10 || users4Fields.Count() > 11)
                                {
                                    return 0;
                                }

                                string cablingHeight = users4Fields[0];
                                string mountingHeight = users4Fields[1];
                                string factoryName = users4Fields[2];
                                string positPrefix = users4Fields[3];
                                string equipType = users4Fields[4];
                                string positType = users4Fields[5];
                                string positText = users4Fields[6];
                                // bool.Parse accepts only "true" or "false" in any case. Any other
                                // text throws, and the catch below logs the error and returns 1.
                                bool isComplexEquip = bool.Parse(users4Fields[7]);
                                string power = users4Fields[8];
                                int ceilingHeight = 0;
                                // A ceiling height is kept only when it parses to an integer from
                                // 1 to 5. For example, "3" stays 3, while "7" or "abc" become 0,
                                // and 0 stores the attribute as null.
                                if (users4Fields.Count() == 11)
                                {
                                    if (!int.TryParse(users4Fields[10], out ceilingHeight) || ceilingHeight < 1 || ceilingHeight > 5)
                                    {
                                        ceilingHeight = 0;
                                    }
                                }
                                // USERS5 holds the current position name, and the value "none" is
                                // stored as an empty name.
                                string positName = Application.GetSystemVariable("USERS5").ToString();
                                string equipHandle = telepHandle + "#" + currLayoutHandle;

                                // Complex equipment gets null cabling and mounting heights, and
                                // the catalogue attributes are passed as null.
                                List<KeyValuePair<string, string>> attrs = new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string, string>("handle", equipHandle),
                                    new KeyValuePair<string, string>("positName", positName == "none" ? "" : positName),
                                    new KeyValuePair<string, string>("positText", positText),
                                    new KeyValuePair<string, string>("cablingHeight", isComplexEquip ? null : cablingHeight),
                                    new KeyValuePair<string, string>("mountingHeight", isComplexEquip ? null : mountingHeight),
                                    new KeyValuePair<string, string>("isSaved", "false"),
                                    new KeyValuePair<string, string>("dwgId", currDwgId),
                                    new KeyValuePair<string, string>("brand", null),
                                    new KeyValuePair<string, string>("name", null),
                                    new KeyValuePair<string, string>("manufacturer", null),
                                    new KeyValuePair<string, string>("maxLsLength", null),
                                    new KeyValuePair<string, string>("maxAddressCnt", null),
                                    new KeyValuePair<string, string>("isSpecDel", null),
                                    new KeyValuePair<string, string>("description", null),
                                    new KeyValuePair<string, string>("schemeName", null),
                                    new KeyValuePair<string, string>("docsFileName", null),
                                    new KeyValuePair<string, string>("ceilingHeight", ceilingHeight != 0 ? ceilingHeight.ToString() : null)
                                };

                                // The power attribute is added only when USERS4 field 8 is
                                // non-empty.
                                if (power != string.Empty)
                                {
                                    attrs.Add(new KeyValuePair<string, string>("power", power));
                                }

                                // Only a 9-field argument string supplies these four values. With
                                // 5 to 8 fields they are omitted.
                                if (argFields.Length == 9)
                                {
                                    attrs.Add(new KeyValuePair<string, string>("tilt", argFields[5]));
                                    attrs.Add(new KeyValuePair<string, string>("resolution", argFields[6]));
                                    attrs.Add(new KeyValuePair<string, string>("focusLength", argFields[7]));
                                    attrs.Add(new KeyValuePair<string, string>("recognition", argFields[8]));
                                }

                                GenXmlHelper.AddToProjectDb(equipType, GlobalNames.EquipDbFilePath, factoryName, attrs);

                                Logger.Info(String.Format("Вставка блока типа {0}:", itemType), "mountingHeight = " + mountingHeight, "cablingHeight = " + cablingHeight, "handle = " + equipHandle, "positionName = " + positName);

                                // The next free position name is derived from the current name,
                                // prefix and position type, with 100000 passed as the limit. It
                                // becomes the default for the next insertion.
                                string newPositName = Helper.GetFreePositionName(positName, positPrefix, 100000, positType);

                                // The label in USERS2 is the new name followed by the power, if
                                // any. Name "P2" with power "15" gives "P2\15Вт", using a single
                                // backslash.
                                string newPositText = newPositName;
                                if (power != string.Empty)
                                {
                                    newPositText = newPositText + "\\" + power + "Вт";
                                }

                                // USERS5 - позиционное обозначение извещателя
                                Application.SetSystemVariable("USERS5", newPositName);
                                // USERS2 - позиционное обозначение устройства из набора
                                Application.SetSystemVariable("USERS2", newPositText);
                            }
                            else if ((itemType == ItemTypes.Krk) || (itemType == ItemTypes.Msr) || (itemType == ItemTypes.Mrk))
                            {
                                // These types share one layout of USERS4 fields 0 to 7, which
                                // matches the Equipment/Akp layout.
                                string[] users4Fields = Application.GetSystemVariable("USERS4")
                                    .ToString().Split(new string[1] { "###" }, StringSplitOptions.None);

                                // The field count must be 8 to 10: an Msr reads 8, a Krk also its
                                // master flag (index 8) and an Mrk also its ceiling height (index 9).
                                if (users4Fields.Length < (itemType == ItemTypes.Msr ? 8 : itemType == ItemTypes.Mrk ? 10 : 9) || users4Fields.Length > 10)
                                {
                                    return 0;
                                }

                                string cablingHeight = users4Fields[0];
                                string mountingHeight = users4Fields[1];
                                string factoryName = users4Fields[2];
                                string positPrefix = users4Fields[3];
                                string equipType = users4Fields[4];
                                string positType = users4Fields[5];
                                string positText = users4Fields[6];
                                bool isComplexEquip = bool.Parse(users4Fields[7]);
                                // USERI5 holds the teleport id as an integer. A non-numeric value
                                // throws and is handled by the catch below.
                                int telepId = int.Parse(Application.GetSystemVariable("USERI5").ToString().Trim());
                                // An Msr is never a master. For that type, users4Fields[8] is not parsed
                                // because of the short-circuit.
                                bool isMain = itemType != ItemTypes.Msr && bool.Parse(users4Fields[8]);
                                int ceilingHeight = 0;
                                if (itemType == ItemTypes.Mrk)
                                {
                                    if (!int.TryParse(users4Fields[9], out ceilingHeight) || ceilingHeight < 1 || ceilingHeight > 5)
                                    {
                                        ceilingHeight = 0;
                                    }
                                }

                                // This branch reads its position name from USERS2, not from USERS5
                                // as the Equipment branch does.
                                string positName = Application.GetSystemVariable("USERS2").ToString();

                                if (isMain)
                                {
                                    // For a master, the name is reduced before the record is
                                    // written, so the database and the next-name logic below both
                                    // use the reduced form.
                                    positName = positName.PrefixPosName().RemoveFromEnd(".");
                                }

                                string equipHandle = telepHandle + "#" + currLayoutHandle;

                                // The record is written with the telepId read from USERI5. Any new
                                // id chosen below applies only to the next insertion.
                                GenXmlHelper.AddToProjectDb(equipType, GlobalNames.EquipDbFilePath, factoryName, new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string, string>("handle", equipHandle),
                                    new KeyValuePair<string, string>("positName", positName == "none" ? "" : positName),
                                    new KeyValuePair<string, string>("cablingHeight", isComplexEquip ? null : cablingHeight),
                                    new KeyValuePair<string, string>("mountingHeight", isComplexEquip ? null : mountingHeight),
                                    new KeyValuePair<string, string>("positText", positText),
                                    new KeyValuePair<string, string>("id", telepId.ToString()),
                                    new KeyValuePair<string, string>("isSaved", "false"),
                                    new KeyValuePair<string, string>("dwgId", currDwgId),
                                    new KeyValuePair<string, string>("brand", null),
                                    new KeyValuePair<string, string>("name", null),
                                    new KeyValuePair<string, string>("manufacturer", null),
                                    new KeyValuePair<string, string>("maxLsLength", null),
                                    new KeyValuePair<string, string>("maxAddressCnt", null),
                                    new KeyValuePair<string, string>("isSpecDel", null),
                                    new KeyValuePair<string, string>("schemeName", null),
                                    new KeyValuePair<string, string>("docsFileName", null),
                                    new KeyValuePair<string, string>("description", null),
                                    new KeyValuePair<string, string>("ceilingHeight", ceilingHeight != 0 ? ceilingHeight.ToString() : null)
                                }
                                );

                                Logger.Info(string.Format("Вставка блока типа {0}:", itemType), "mountingHeight = " + mountingHeight, "cablingHeight = " + cablingHeight, "handle = " + telepHandle + "#" + currLayoutHandle, "positionName = " + positName, "telepId = " + telepId, "isMaster = " + isMain);

                                // Установка параметров PositionName и NewTelepId

                                string newPositName = string.Empty;
                                // если ведомое - устанавливается свободное позиц. имя из доступных в категории для ведомых
                                // если без признака ведомый или ведущий - ищется свободное позиц. имя из доступных категорий
                                if (isMain && ((itemType == ItemTypes.Mrk) || (itemType == ItemTypes.Krk)))
                                {
                                    // Collects every equipment item of the same type that can be a
                                    // master. Only those flagged IsMaster are then used.
                                    IEnumerable<IMasterable> mainableEquips = GenXmlHelper.GetEquipments(new List<SearchCondit>
                                    {
                                        new SearchCondit("type", new List<string>{itemType}, true, false, false)
                                    }).OfType<IMasterable>();

                                    List<ITeleport> mainTeleports = mainableEquips.Where(x => x.IsMaster).OfType<ITeleport>().ToList();

                                    // With no existing masters, telepId keeps the value read from
                                    // USERI5.
                                    if (mainTeleports.Any())
                                    {
                                        // Picks the smallest id from 1 to 9999 that no master of
                                        // this type uses. For ids 1, 2 and 4 the result is 3. If
                                        // every id in that range is taken, telepId keeps its
                                        // value.
                                        List<int?> mainIds = mainTeleports.Select(x => x.TelepId.TryGetInt()).Distinct().ToList();
                                        for (int i = 1; i < 10000; i++)
                                        {
                                            if (!mainIds.Contains(i))
                                            {
                                                telepId = i;
                                                break;
                                            }
                                        }
                                    }

                                    // A Krk name gets the id as a suffix, so "K1" with id 3 gives
                                    // "K1.3". An Mrk name is left unchanged.
                                    newPositName = positName + (itemType == ItemTypes.Krk ? "." + telepId : string.Empty);
                                }
                                else
                                {
                                    newPositName = Helper.GetFreePositionName(positName, positPrefix, 100000, positType);
                                }

                                // Both values are written back so the next inserted block of these
                                // types starts from them.
                                Application.SetSystemVariable("USERS2", newPositName);
                                Application.SetSystemVariable("USERI5", telepId);
                            }
                            else if ((itemType == ItemTypes.Riser) || (itemType == ItemTypes.Break))
                            {
                                string[] users4Fields = Application.GetSystemVariable("USERS4")
                                .ToString().Split(new string[1] { "###" }, StringSplitOptions.None);
                                // USERS4 must hold exactly four fields: factory name, type,
                                // distance and position text.
                                if (users4Fields.Count() != 4)
                                {
                                    return 0;
                                }

                                string factoryName = users4Fields[0];
                                string type = users4Fields[1];
                                string distance = users4Fields[2];
                                string positionName = users4Fields[3];
                                // The id is taken from USERS2 and is not advanced in this branch,
                                // so consecutive insertions reuse it until something else changes
                                // USERS2.
                                string telepId = Application.GetSystemVariable("USERS2").ToString();

                                // For a break, SetAttrByKey is called with the distance as value
                                // and the id as key under EquipmentList/Equipment. Because this
                                // happens before the new record is added, the call only reaches
                                // records already in the fittings database.
                                if (itemType == ItemTypes.Break)
                                {
                                    GenXmlHelper.SetAttrByKey(GlobalNames.FittingsDbFilePath, new KeyValuePair<string, string>("distance", distance),
                                        new KeyValuePair<string, string>("id", telepId), "EquipmentList", "Equipment", false, false);
                                }

                                string equipHandle = telepHandle + "#" + currLayoutHandle;

                                // Risers and breaks both go to the fittings database, with the
                                // type taken from USERS4 field 1 rather than from USERS3.
                                GenXmlHelper.AddToProjectDb(type, GlobalNames.FittingsDbFilePath, factoryName,
                                    new List<KeyValuePair<string, string>>
                                    {
                                        new KeyValuePair<string, string>("id", telepId),
                                        new KeyValuePair<string, string>("distance", distance),
                                        new KeyValuePair<string, string>("positText", positionName),
                                        new KeyValuePair<string, string>("handle", equipHandle),
                                        new KeyValuePair<string, string>("isSaved", "false"),
                                        new KeyValuePair<string, string>("dwgId", currDwgId)
                                    });

                                Logger.Info(string.Format("Вставка блока типа {0}:", itemType), "telepId = " + telepId, "distance = " + distance, "handle = " + telepHandle + "#" + currLayoutHandle);
                            }
                            else if (itemType == ItemTypes.TermEquipment)
                            {
                                string[] users4Fields = Application.GetSystemVariable("USERS4")
                                    .ToString().Split(new string[1] { "###" }, StringSplitOptions.None);

                                // Terminal equipment needs exactly two fields. The second field is
                                // passed as the item type to AddToProjectDb, while the record's
                                // own description attribute is null.
                                if (users4Fields.Count() != 2)
                                {
                                    return 0;
                                }

                                string factoryName = users4Fields[0];
                                string dbFilePath = GlobalNames.EquipDbFilePath;
                                string resHandle = telepHandle + "#" + currLayoutHandle;
                                string description = users4Fields[1];

                                GenXmlHelper.AddToProjectDb(description, dbFilePath, factoryName,
                                new List<KeyValuePair<string, string>>
                                {
                                    new KeyValuePair<string, string>("handle", resHandle),
                                    new KeyValuePair<string, string>("isSaved", "false"),
                                    new KeyValuePair<string, string>("dwgId", currDwgId),
                                    new KeyValuePair<string, string>("brand", null),
                                    new KeyValuePair<string, string>("name", null),
                                    new KeyValuePair<string, string>("description", null),
                                    new KeyValuePair<string, string>("schemeName", null),
                                    new KeyValuePair<string, string>("docsFileName", null),
                                    new KeyValuePair<string, string>("manufacturer", null)
                                }
                                );

                                Logger.Info(string.Format("Вставка блока типа {0}:", itemType), "handle = " + telepHandle + "#" + currLayoutHandle);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the loop ends processing, logs the raw arguments, prints the
                    // message to the command line and falls through to return 1.
                    Logger.Error(ex, "Ошибка метода AddToDbProject:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода AddToDbProject: " + ex.Message + "\n");
                }
            }
            return 1;
        }

        /// <summary>
        /// Expects exactly two text arguments: the full line string and the handle of the equipment
        /// to connect. Any other shape is ignored without a message.
        /// </summary>
        [LispFunction("AddEquipToLs")]
        public void AddEquipToLs(ResultBuffer args)
        {
            if (args != null)
            {
                try
                {
                    if (args.AsArray().Count() == 2)
                    {
                        TypedValue tv1 = args.AsArray()[0];
                        TypedValue tv2 = args.AsArray()[1];

                        if (tv1.TypeCode == (int)LispDataType.Text && tv2.TypeCode == (int)LispDataType.Text)
                        {
                            string ls1Full = args.AsArray()[0].Value.ToString();
                            // The handle is looked up in the equipment database only. If the item
                            // is missing or has no ports, the result is null and nothing happens.
                            IPortConnectible connect = GenXmlHelper.GetItemByHandle(args.AsArray()[1].Value.ToString(), GlobalNames.EquipDbFilePath) as IPortConnectible;

                            if (connect != null)
                            {
                                Ls ls1 = GenXmlHelper.Read(ls1Full, false, true);
                                // Takes the first port, in GetPorts order, that is free and lists
                                // the line's type among its supported types.
                                Port port = connect.GetPorts().FirstOrDefault(x => x.SupportedLsTypes.Contains(ls1.Type) && x.IsFree);

                                // When no port qualifies, a warning box is shown and nothing is
                                // changed, so the address step below is also skipped.
                                if (port == null)
                                {
                                    MessageBox.Show("Устройство не может быть подключено, т.к. у него нет подходящих свободных портов", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }

                                Als als = ls1 as Als;

                                BaseEquipment equipment = connect as BaseEquipment;

                                // A free address designation is assigned only for an addressable
                                // line that already has a main handle, and only when the device is
                                // full equipment. It is queued and written by DrawAlsCabPostAction
                                // once the cable is drawn.
                                if (als != null && als.MainHandle != string.Empty && equipment != null)
                                {
                                    als.SetFreeAddrPosName(new List<BaseEquipment> { equipment }, isPostWriteInDb: true);
                                }

                                // Binds the line to the chosen port, keyed by port name and using
                                // the full line string that was passed in. This runs after the
                                // optional address assignment.
                                connect.SetLsOnPort(new Dictionary<string, string> { { port.Name, ls1Full } }, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged with the raw arguments and echoed to the command line. The
                    // function returns nothing to LISP in any case.
                    Logger.Error(ex, "Ошибка метода AddEquipToLs:", args.ToStringExtended());
                    Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода AddEquipToLs: " + ex.Message + "\n");
                }
            }
        }
    }
}
