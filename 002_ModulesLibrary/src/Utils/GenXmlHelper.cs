/*
 * Reads and edits the project's XML stores: equipment records (EquipmentList/Equipment elements
 * with nested ports/port), communication lines (CommunicLines/CommunicLine elements with nested
 * CableSegment), plus cable and catalogue lookups. Most writers first send the store path through
 * CreateBakFileIfNotExist. For paths listed by GlobalNames.DbForBakList, edits therefore land in a
 * backup copy, and edited records are flagged isSaved=false. Readers prefer that backup through
 * GetPathToBakupIfExist. SaveDbChanges later merges one drawing's unsaved backup records into the
 * main file, and SynkBakDbIfCloseDwgWithoutSave rolls the backup back to the main file for that
 * drawing. LoadDbInMemory caches documents in DbDictionary; while a path's file name is cached and
 * IsUseDbInMemory is set, GetDbXD and GetDbXR serve the cache, writers skip their own Save, and
 * SaveDbMemToDisk writes the cache out.
 */
namespace ModulesLibrary.utils
{
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;
    using ModulesLibrary.DWG;
    using ModulesLibrary.Items;
    using ModulesLibrary.Items.Equip;
    using ModulesLibrary.Items.Teleport;
    using ModulesLibrary.LsItems;
    using ModulesLibrary.Names;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// All members are static and share the cache fields below, so every caller in the process sees
    /// one in-memory mode and one set of cached documents.
    /// </summary>
    public static class GenXmlHelper
    {
        /// <summary>
        /// Switches GetDbXD and GetDbXR over to cached documents. LoadDbInMemory raises it, and
        /// SaveDbMemToDisk clears it unless asked to keep memory. Setting it alone does nothing for
        /// reads, because both lookups also need the file name to be a key of DbDictionary.
        /// </summary>
        public static bool IsUseDbInMemory { get; set; } = false;
        /// <summary>
        /// Cached documents keyed by file name without extension and without folder, so two paths
        /// with the same file name in different folders map to the same entry. SaveDbMemToDisk
        /// treats a non-empty dictionary as the sign that there is cached data to write.
        /// </summary>
        public static Dictionary<string, XDocument> DbDictionary { get; set; } = new Dictionary<string, XDocument>();
        /// <summary>
        /// These hold the same XDocument objects that DbDictionary stores, and SaveDbMemToDisk
        /// saves through them. Edits made on a document obtained from the dictionary therefore
        /// reach disk, because both references point at one object.
        /// </summary>
        private static XDocument DbEquip { get; set; }
        private static XDocument DbLs { get; set; }
        private static XDocument DbFittings { get; set; }

        #region base fuctions
        /// <summary>
        /// Returns the cached XDocument object itself when memory mode is on and the file name is
        /// cached, so a caller that edits it changes the shared cache directly. Otherwise the file
        /// is parsed fresh on every call, and edits stay local until the caller saves. The out flag
        /// tells the caller which case happened; writers use it to decide whether to save.
        /// </summary>
        public static XDocument GetDbXD(string pathToDbFile, out bool isUseDbInMemory, bool showinfo = false)
        {
            // The key is only the file name without extension, so the folder of pathToDbFile plays
            // no part in finding a cached document.
            isUseDbInMemory = IsUseDbInMemory && DbDictionary.ContainsKey(Path.GetFileNameWithoutExtension(pathToDbFile));
            if (isUseDbInMemory)
            {
                return DbDictionary[Path.GetFileNameWithoutExtension(pathToDbFile)];
            }
            else
            {
                // XDocument.Load throws when the file is missing. GetEquipments and
                // GetBoxPositionInfos check File.Exists first, while the writers rely on
                // CreateBakFileIfNotExist having produced the file.
                return XDocument.Load(pathToDbFile);
            }
        }
        /// <summary>
        /// для оптимизации конструктора чтения файлов
        /// если база устройств в памяти, то читаем из нее
        /// </summary>
        public static XmlReader GetDbXR(string pathToDbFile, out bool isUseDbInMemory)
        {
            // Uses the same lookup as GetDbXD. In memory mode the cached document is written to a
            // string and parsed again by a new reader, so the read sees the current cache but pays
            // for that serialization on each call. The caller owns the returned reader and
            // disposes it.
            isUseDbInMemory = IsUseDbInMemory && DbDictionary.ContainsKey(Path.GetFileNameWithoutExtension(pathToDbFile));
            return isUseDbInMemory ? XmlReader.Create(new StringReader(DbDictionary[Path.GetFileNameWithoutExtension(pathToDbFile)].ToString())) : XmlReader.Create(pathToDbFile);
        }
        #endregion

        /// <summary>
        /// Loads the equipment, line and fittings stores, each through CreateBakFileIfNotExist. The
        /// cached copy is therefore the backup when the path is in the backup list, and a missing
        /// backup is created first. The flag is raised before the three loads, and the dictionary
        /// is refilled only after all of them succeed.
        /// </summary>
        public static void LoadDbInMemory()
        {
            IsUseDbInMemory = true;
            DbEquip = XDocument.Load(CreateBakFileIfNotExist(GlobalNames.EquipDbFilePath));
            DbLs = XDocument.Load(CreateBakFileIfNotExist(GlobalNames.LsDbFilePath));
            DbFittings = XDocument.Load(CreateBakFileIfNotExist(GlobalNames.FittingsDbFilePath));
            // The dictionary is cleared before adding, because Add throws on a key that is already
            // present. Add also throws if two of the global paths share a file name.
            DbDictionary.Clear();
            DbDictionary.Add(Path.GetFileNameWithoutExtension(GlobalNames.EquipDbFilePath), DbEquip);
            DbDictionary.Add(Path.GetFileNameWithoutExtension(GlobalNames.LsDbFilePath), DbLs);
            DbDictionary.Add(Path.GetFileNameWithoutExtension(GlobalNames.FittingsDbFilePath), DbFittings);
        }

        /// <summary>
        /// Writes the three cached documents back to the paths CreateBakFileIfNotExist gives, which
        /// are the backups for listed stores. Memory-mode edits therefore reach the backup files,
        /// and merging them into the main files is left to SaveDbChanges.
        /// </summary>
        public static void SaveDbMemToDisk(bool isSaveDbWithoutClearMem = false, bool isShowMess = true)
        {
            // An empty dictionary means nothing was loaded or the cache was already released, so
            // nothing is saved. This check also keeps the method from touching DbEquip and its
            // siblings before LoadDbInMemory has filled them.
            if (DbDictionary.Any())
            {
                DbEquip.Save(CreateBakFileIfNotExist(GlobalNames.EquipDbFilePath));
                DbLs.Save(CreateBakFileIfNotExist(GlobalNames.LsDbFilePath));
                DbFittings.Save(CreateBakFileIfNotExist(GlobalNames.FittingsDbFilePath));
                // With isSaveDbWithoutClearMem true, the cache stays live after the write, so a
                // caller can checkpoint to disk and keep working in memory. Otherwise reads go
                // back to disk, while the three fields keep their old documents until the next
                // load.
                if (!isSaveDbWithoutClearMem)
                {
                    IsUseDbInMemory = false;
                    DbDictionary.Clear();
                }
            }
        }

        /// <summary>
        /// Maps a store path to the file that writers should use. For a path listed by
        /// GlobalNames.DbForBakList, it makes sure the main file exists (an empty root is created
        /// if needed). It then makes sure the backup exists, copying the main file with every
        /// record marked isSaved=true, and returns the backup path. Any other path is returned
        /// unchanged, and no file is created.
        /// </summary>
        public static string CreateBakFileIfNotExist(string pathSourseFile)
        {
            string pathToDbInBak = pathSourseFile; // не важно файл есть бэкап или нет

            if (GlobalNames.DbForBakList().Contains(pathSourseFile))
            {
                string pathToBakFile = Utils.GetBakFilePath(pathSourseFile);
                // Only the line store uses the CommunicLines root. Every other listed store,
                // fittings included, is treated as an EquipmentList store.
                bool isLsDb = pathSourseFile == GlobalNames.LsDbFilePath;
                string mainTagName = isLsDb ? "CommunicLines" : "EquipmentList";

                if (!File.Exists(pathSourseFile)) // если нет исходного файла будем создавать новый
                    GenXmlHelper.CreateDb(pathSourseFile, mainTagName);

                // если нет бэкапа базы создадим его из исходного файла
                if (!File.Exists(pathToBakFile))
                {
                    string childTagName = isLsDb ? "CommunicLine" : "Equipment";
                    XDocument xDoc = XDocument.Load(pathSourseFile);
                    // Marking each record isSaved=true lets later code tell untouched records from
                    // ones edited since the last save, because the writers set the flag to false.
                    // Only CommunicLine or Equipment children of the root tag get the flag; ports
                    // and CableSegment elements get none.
                    GenXmlHelper.AddAttributeToXelemList(xDoc.Descendants(mainTagName).Elements(childTagName).ToList(),
                                                           new KeyValuePair<string, string>("isSaved", "true"));
                    xDoc.Save(pathToBakFile);
                }

                // The backup path is returned whether it was just created or already existed.
                // After the first call, a repeat call costs only the list lookup and two
                // File.Exists checks.
                pathToDbInBak = pathToBakFile;
            }

            return pathToDbInBak;
        }

        /// <summary>
        /// Read-side counterpart of CreateBakFileIfNotExist. It prefers the backup only when that
        /// file already exists and never creates anything, so readers see unsaved edits when there
        /// are any and the main file otherwise. A path outside the backup list comes back
        /// unchanged.
        /// </summary>
        public static string GetPathToBakupIfExist(string pathSourseFile)
        {
            string pathToDbOut = pathSourseFile; // не важно файл есть бэкап или нет

            if (GlobalNames.DbForBakList().Contains(pathSourseFile))
            {
                // если есть бэкап базы будем возвращать его
                string pathToBakFile = Utils.GetBakFilePath(pathSourseFile);
                if (File.Exists(pathToBakFile))
                    pathToDbOut = pathToBakFile;
            }

            return pathToDbOut;
        }

        /// <summary>
        /// Creates the folder if needed and a document holding only an empty root named
        /// mainTagName. An existing file is left untouched, so calling this on a populated store
        /// changes nothing.
        /// </summary>
        public static void CreateDb(string pathToDb, string mainTagName)
        {
            string dbDir = Directory.GetParent(pathToDb).ToString();
            if (!Directory.Exists(dbDir))
                Directory.CreateDirectory(dbDir);

            if (!File.Exists(pathToDb))
            {
                XDocument xDoc = new XDocument(new XElement(mainTagName));
                xDoc.Save(pathToDb);
            }
        }

        /// <summary>
        /// Publishes one drawing's edits from the backup into the main file when the drawing is
        /// saved, and does nothing unless both files exist. First, records of this drawing that are
        /// in the main file but gone from the backup are deleted from the main file. Then the
        /// backup's unsaved records for the drawing are flagged saved and the backup is written.
        /// Finally those records replace their main-file versions or are inserted as new ones.
        /// </summary>
        public static void SaveDbChanges(string mainDbPath, string dwgId, bool isDbLs)
        {
            string bakDbPath = Utils.GetBakFilePath(mainDbPath);
            if (!File.Exists(mainDbPath) || !File.Exists(bakDbPath))
                return;

            XDocument mainDoc = XDocument.Load(mainDbPath);
            XDocument bakDoc = XDocument.Load(bakDbPath);

            string mainTagKeyAttr = isDbLs ? "lsName" : "handle";
            string mainTag = isDbLs ? "CommunicLines" : "EquipmentList";
            string childTag = isDbLs ? "CommunicLine" : "Equipment";

            // удалить в основном xml элементы которые были удалены из текущего чертежа
            // для этого вычислить не массив handle -> для eqipment, lsname->для ls которыетолько что удалены в чертеже

            List<string> mainDbKeyAttrList = GenXmlHelper.GetValueListByKey(mainDoc, mainTagKeyAttr, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("dwgId", dwgId) }, mainTag, childTag, isDbLs);
            List<string> bakDbKeyAttrList = GenXmlHelper.GetValueListByKey(bakDoc, mainTagKeyAttr, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("dwgId", dwgId) }, mainTag, childTag, isDbLs);

            // Keys present for this drawing in the main file but missing from the backup are the
            // deletions made since the last save. Example: the main file holds handles A, B, C for
            // this drawing and the backup holds A, C, so B is removed from the main file. For
            // lines, watchChildren lets a line count as belonging to the drawing when any of its
            // segments carries the dwgId.
            List<string> keyAttrListForRemove = mainDbKeyAttrList.Except(bakDbKeyAttrList).ToList();
            if (keyAttrListForRemove.Count > 0) // удалены линии или обозначения из основной базы
            {
                if (isDbLs)
                {
                    // Only this drawing's segments are removed; a line left without segments is removed too.
                    foreach (XElement lsEl in GenXmlHelper.GetXElementListByAttrKeys(mainDoc, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("dwgId", dwgId) }, mainTag, childTag, true).Where(x => keyAttrListForRemove.Contains((string)x.Attribute(mainTagKeyAttr))))
                    {
                        lsEl.Elements("CableSegment").Where(x => (string)x.Attribute("dwgId") == dwgId).Remove();
                        if (!lsEl.Elements("CableSegment").Any())
                            lsEl.Remove();
                    }
                }
                else
                    GenXmlHelper.ChangeXelementsByKey(mainDoc, mainTagKeyAttr, keyAttrListForRemove, mainTag, childTag, false);
            }

            // Picks the backup's unsaved records for this drawing; both pairs must match. For
            // lines, each pair may be satisfied by the line itself or by one of its CableSegment
            // children, so a line that only has segments on this drawing still qualifies through
            // them.
            List<XElement> tagToSave = GenXmlHelper.GetXElementListByAttrKeys(bakDoc, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("dwgId", dwgId),
                                                                                                                                    new KeyValuePair<string, string>("isSaved", "false")}, mainTag, childTag, isDbLs);
            if (tagToSave.Any())
            {
                // помечаем итемы как сохраненные после удаления атрибута dwgId
                // а то при вытаскивании будет проблема Dwg не твой
                GenXmlHelper.AddAttributeToXelemList(tagToSave, new KeyValuePair<string, string>("isSaved", "true"));
                // The backup is saved here, with isSaved=true, before the flag is stripped below.
                // The stripping therefore only changes these in-memory elements on their way into
                // the main document, and the backup on disk keeps the flag.
                bakDoc.Save(bakDbPath);

                // -->> сначала заменим в главном файле элементы которые уже есть, остальные добавим
                GenXmlHelper.AddAttributeToXelemList(tagToSave, new KeyValuePair<string, string>("isSaved", null));
                // Each picked record must carry the key attribute (handle for equipment, lsName
                // for lines), or Value throws.
                List<string> tagKeyAttrValuesToSave = tagToSave.Select(item => item.Attribute(mainTagKeyAttr).Value).ToList();

                // Replace first, then add. ChangeXelementsByKey swaps each matching main record
                // for its backup version and removes that version from tagToSave, so
                // AddXElementListToXDoc then inserts only records the main file did not have.
                // Matching is by the key on the record itself (watchChildren is false). The backup
                // elements still have a parent, so LINQ to XML clones them when they are placed
                // into mainDoc.
                GenXmlHelper.ChangeXelementsByKey(mainDoc, mainTagKeyAttr, tagKeyAttrValuesToSave, mainTag, childTag, false, true, tagToSave);
                GenXmlHelper.AddXElementListToXDoc(mainDoc, tagToSave, mainTag);
            }

            // The main file is written whenever both files exist, even when no record changed.
            mainDoc.Save(mainDbPath);
        }

        /// <summary>
        /// Used when the drawing closes without saving: the backup returns to the main file's state
        /// for this drawing. Its current entries for the drawing are dropped and the main-file
        /// entries are re-added, marked isSaved=true; a line still in the backup takes back only
        /// this drawing's segments.
        /// </summary>
        public static void SynkBakDbIfCloseDwgWithoutSave(string pathToDb)
        {
            // The drawing id comes from DwgHelper.GetDwgId with an empty argument, the same call
            // the copy and box methods use when they stamp new records.
            string dwgId = DwgHelper.GetDwgId("");
            string pathToBakDb = Utils.GetBakFilePath(pathToDb);

            if (!File.Exists(pathToBakDb))
                return;

            XDocument xDoc = XDocument.Load(pathToBakDb);
            // The caller passes the main path, and a match with GlobalNames.LsDbFilePath selects
            // the line layout. Any other path, fittings included, is handled as equipment.
            bool isDbLs = pathToDb == GlobalNames.LsDbFilePath;
            string mainTag = isDbLs ? "CommunicLines" : "EquipmentList";
            string childTag = isDbLs ? "CommunicLine" : "Equipment";

            // For lines, watchChildren with isRemoveParent false removes only the segments on this
            // drawing; a line left without segments is then removed.
            List<XElement> touchedLs = isDbLs ? GenXmlHelper.GetXElementListByAttrKeys(xDoc, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("dwgId", dwgId) }, mainTag, childTag, true) : new List<XElement>();
            // For equipment, watchChildren is false, so every whole record whose own dwgId matches
            // is dropped from the backup.
            GenXmlHelper.ChangeXelementsByKey(xDoc, "dwgId", new List<string> { dwgId }, mainTag, childTag, isDbLs, false);
            // touchedLs was collected before the segments were removed, so it still holds the
            // lines that lost segments; those now left empty are removed. For equipment the list
            // is empty and this step does nothing.
            touchedLs.Where(x => !x.Elements("CableSegment").Any()).ToList().ForEach(x => x.Remove());
            // The main file is loaded straight from disk, bypassing the cache, because it holds
            // the drawing's last saved state. With isJustExist false, segments must carry exactly
            // this dwgId.
            List<XElement> modifiedFromLastSave = GenXmlHelper.GetXElementListByAttrKeys(XDocument.Load(pathToDb),
                new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("dwgId", dwgId) }, mainTag, childTag, isDbLs, false);

            if (isDbLs)
            {
                // Iterates over a copy because matched lines are removed from modifiedFromLastSave
                // inside the loop. A line still present in the backup has segments from other
                // drawings, so it only gets this drawing's saved segments back. A line absent from
                // the backup is re-added whole below.
                foreach (XElement mainLs in modifiedFromLastSave.ToList())
                {
                    XElement bakLs = GenXmlHelper.GetXElementByAttrKey(xDoc, new KeyValuePair<string, string>("lsName", (string)mainLs.Attribute("lsName")), mainTag, childTag);
                    if (bakLs != null)
                    {
                        // These segments belong to the freshly loaded main document and already
                        // have a parent, so Add clones them into the backup line.
                        bakLs.Add(mainLs.Elements("CableSegment").Where(x => (string)x.Attribute("dwgId") == dwgId));
                        modifiedFromLastSave.Remove(mainLs);
                    }
                }
            }

            // Re-added records are marked saved, because they now equal the main file's state.
            GenXmlHelper.AddAttributeToXelemList(modifiedFromLastSave, new KeyValuePair<string, string>("isSaved", "true"));
            // AddXElementListToXDoc reverses the list and then adds each element at the top. The
            // records therefore keep their main-file order at the start of the backup root.
            GenXmlHelper.AddXElementListToXDoc(xDoc, modifiedFromLastSave, mainTag);
            xDoc.Save(pathToBakDb);
        }

        /// <summary>
        /// Получает информацию об оборудовании
        /// </summary>
        public static List<BaseItemDb> GetEquipments(List<SearchCondit> searchCondit = null, bool isReadSpeshInfo = false, Delegate del = null)
        {
            List<BaseItemDb> outEquipmentPosNameInfos = new List<BaseItemDb>();

            // Reads the backup when it exists, so unsaved edits are visible. A missing file yields
            // an empty list instead of the exception XDocument.Load would raise.
            string pathToDbFile = GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath);

            if (!File.Exists(pathToDbFile))
                return outEquipmentPosNameInfos;

            XDocument xDoc = GenXmlHelper.GetDbXD(pathToDbFile, out bool isUseDbInMemory);

            // The progress delegate is called once with the total record count, then with 0 before
            // each record, so a caller can size and step a progress display. DynamicInvoke checks
            // the delegate's signature only at run time.
            if (del != null)
                del.DynamicInvoke(xDoc.Descendants("EquipmentList").Elements("Equipment").Count());

            foreach (XElement equipTag in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                del?.DynamicInvoke(0);

                // Every condition must accept the record. A null list accepts everything, and so
                // does an empty list, because All over an empty sequence is true.
                if (searchCondit == null || searchCondit.All(x => x.IsOk(equipTag)))
                {
                    // handle, dwgId, article, type and ugoName are read with Attribute(...).Value.
                    // A record that passes the conditions but lacks any of them throws here,
                    // whatever its type.
                    string handle = equipTag.Attribute("handle").Value;
                    string dwgId = equipTag.Attribute("dwgId").Value;
                    string article = equipTag.Attribute("article").Value;
                    string type = equipTag.Attribute("type").Value.ToLower();
                    string ugoName = equipTag.Attribute("ugoName").Value;

                    string name = "";
                    string brand = "";
                    string manufact = "";
                    // Catalogue data is read only on request, because each GetAttrValueByKeyAttr
                    // call scans the library file from its start. That is three full scans per
                    // record.
                    if (isReadSpeshInfo)
                    {
                        name = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "name", "EquipmentList", "Equipment");
                        brand = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "brand", "EquipmentList", "Equipment");
                        manufact = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "manufacturer", "EquipmentList", "Equipment");
                    }

                    string location = string.Empty;
                    if (equipTag.Attributes("location").Any())
                        location = equipTag.Attribute("location").Value;

                    // The five addressable types share the positional attributes read below.
                    // TermEquipment gets a short form, and records of any other type are passed
                    // over by this reader.
                    if (type == ItemTypes.Equipment || type == ItemTypes.Krk || type == ItemTypes.Msr || type == ItemTypes.Mrk || type == ItemTypes.Akp)
                    {
                        string posText = equipTag.Attribute("positType").Value;
                        // addressCnt defaults to 1 for an address-type position and 0 otherwise,
                        // and an explicit addressCnt attribute overrides that default. TryParse
                        // writes 0 into the variable when parsing fails, so an unparsable
                        // attribute gives 0, not the default.
                        int addressCnt = posText.ToLower() == PositionTypes.ADDRESS ? 1 : 0;
                        if (equipTag.Attributes("addressCnt").Any())
                            int.TryParse(equipTag.Attribute("addressCnt").Value, out addressCnt);

                        double cablingHeight = 0;
                        if (equipTag.Attributes("cablingHeight").Any())
                            double.TryParse(equipTag.Attribute("cablingHeight").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cablingHeight);

                        double mountingHeight = 0;
                        if (equipTag.Attributes("mountingHeight").Any())
                            double.TryParse(equipTag.Attribute("mountingHeight").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out mountingHeight);

                        string positText = equipTag.Attribute("positText").Value;
                        string positName = equipTag.Attribute("positName").Value;

                        string copyGroupId = string.Empty;
                        if (equipTag.Attributes("copyGroupId").Any())
                            copyGroupId = equipTag.Attribute("copyGroupId").Value;

                        // A ports element with count "0" marks equipment without ports. No ports
                        // element, or a ports element without count, counts as having ports.
                        bool isWithOutPorts;
                        XElement portEl = equipTag.Element("ports");
                        if (portEl != null)
                        {
                            XAttribute countAttr = portEl.Attribute("count");
                            if (countAttr != null)
                                isWithOutPorts = countAttr.Value == "0";
                            else
                                isWithOutPorts = false;
                        }
                        else
                            isWithOutPorts = false;

                        string imgId = string.Empty;
                        if (equipTag.Attributes("ImageId").Any())
                            imgId = equipTag.Attribute("ImageId").Value;
                       
                        string ceilingHeight = string.Empty; // высота до потолка
                        if (equipTag.Attributes("ceilingHeight").Any())
                            ceilingHeight = equipTag.Attribute("ceilingHeight").Value;

                        // The equipment subtype comes from its attributes. power together with
                        // powerValues makes a speaker column, a non-empty recognition makes a
                        // camera, and anything else is plain equipment.
                        if (type == ItemTypes.Equipment) // - по подтипу млн
                        {
                            if (equipTag.Attributes("power").Any() && equipTag.Attributes("powerValues").Any()) // спикер
                            {
                                double outPower = 0;
                                double.TryParse(equipTag.Attribute("power").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out outPower);
                                string powerValues = equipTag.Attribute("powerValues").Value;
                                int SPL = 0;
                                if (equipTag.Attributes("spl").Any())
                                    int.TryParse(equipTag.Attribute("spl").Value, out SPL);

                                outEquipmentPosNameInfos.Add(new SpeachColumn(powerValues, outPower, positText, positName, handle,
                                    posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId, article,
                                    copyGroupId, location, ugoName, SPL));
                            }
                            else
                            {
                                string masterLsTypes = string.Empty;
                                if (equipTag.Attributes("masterLsTypes").Any())
                                    masterLsTypes = equipTag.Attribute("masterLsTypes").Value;

                                string recognition = string.Empty;
                                if (equipTag.Attributes("recognition").Any())
                                    recognition = equipTag.Attribute("recognition").Value;

                                if (recognition != string.Empty)
                                { // инфо по камере
                                    double tilt;
                                    // The camera branch reads tilt, focusLength and matrixSize
                                    // through Attribute(...).Value, so a camera record must carry
                                    // all three. tilt is parsed with the current culture, while
                                    // the other two use the invariant culture.
                                    double.TryParse(equipTag.Attribute("tilt").Value, out tilt);
                                    string resolution = string.Empty;
                                    if (equipTag.Attributes("resolution").Any())
                                        resolution = equipTag.Attribute("resolution").Value;
                                    string resolutions = string.Empty;
                                    if (equipTag.Attributes("resolutions").Any())
                                        resolutions = equipTag.Attribute("resolutions").Value;

                                    string focusLengthRange = string.Empty;
                                    if (equipTag.Attributes("focusLengthRange").Any())
                                        focusLengthRange = equipTag.Attribute("focusLengthRange").Value;

                                    double focusLength;
                                    double.TryParse(equipTag.Attribute("focusLength").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out focusLength);

                                    double matrixSize;
                                    double.TryParse(equipTag.Attribute("matrixSize").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out matrixSize);

                                    outEquipmentPosNameInfos.Add(new Camera(positText, positName, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId, article,
                                        copyGroupId, location, ugoName, masterLsTypes, ceilingHeight,
                                        tilt, focusLength, resolution, resolutions, recognition, matrixSize, focusLengthRange));
                                }
                                else
                                { // просто оборудование
                                    outEquipmentPosNameInfos.Add(new Equipment(positText, positName, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId,
                                        article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeight, isWithOutPorts));
                                }
                            }
                        }
                        else if (type == ItemTypes.Krk || type == ItemTypes.Mrk)
                        {
                            // Krk and Mrk records must carry id. isMaster stays false when it is
                            // absent or does not parse.
                            string idM30A = equipTag.Attribute("id").Value;

                            bool isMaster = false;
                            if (equipTag.Attributes("isMaster").Any())
                                bool.TryParse(equipTag.Attribute("isMaster").Value, out isMaster);

                            if (type == ItemTypes.Krk)
                                outEquipmentPosNameInfos.Add(new Krk(idM30A, positText, positName, handle,
                                    posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, isMaster,
                                article, copyGroupId, location, ugoName));
                            else
                                outEquipmentPosNameInfos.Add(new Mrk(idM30A, positText, positName, handle,
                                    posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt,
                                    imgId, isMaster, article, copyGroupId, location, ugoName, ceilingHeight, isWithOutPorts));
                        }
                        else if (type == ItemTypes.Msr)
                        {
                            string idMsr = equipTag.Attribute("id").Value;
                            outEquipmentPosNameInfos.Add(new Msr(idMsr, positText, positName, handle,
                                    posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt,
                                article, copyGroupId, location, ugoName));
                        }
                        else // акп
                            outEquipmentPosNameInfos.Add(new Akp(positText, positName, handle,
                                    posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId,
                                article, copyGroupId, location, ugoName, ceilingHeight));
                    }
                    else if (type == ItemTypes.TermEquipment)
                        outEquipmentPosNameInfos.Add(new TermEquipment(handle, dwgId, name, brand, ugoName, article, location));

                    // Early exit for a single unique-key search: once as many items have been
                    // collected as the condition has values, the rest of the file is not scanned.
                    // Example: a search for three handles stops right after the third match.
                    // Matches of types this reader skips add nothing, so the count may never be
                    // reached.
                    if (searchCondit != null && searchCondit.Count == 1 && searchCondit.First().IsUniqKey)
                        if (outEquipmentPosNameInfos.Count == searchCondit.First().Values.Count)
                            break;
                }
            }

            // The insert methods in this class add equipment at the top of the root, so reversing
            // brings earlier-added records to the front.
            outEquipmentPosNameInfos.Reverse();
            return outEquipmentPosNameInfos;
        }

        /// <summary>
        /// Walks every root child, whatever its tag, that has a ports element with a non-zero count
        /// and a handle. Each one is rebuilt through GetItemByHandle, which reopens and scans the
        /// store per item, so the cost grows with records times matches. The final call with 1
        /// tells the progress delegate that the walk is finished.
        /// </summary>
        public static List<BaseItemDb> GetNotAutoEquip(Delegate del = null)
        {
            string pathToDbFile = GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath);
            XDocument xDoc = GenXmlHelper.GetDbXD(pathToDbFile, out bool isUseDbInMemory);

            List<BaseItemDb> outEquipmentPosNameInfos = new List<BaseItemDb>();
            if (xDoc.Root != null)
            {
                del?.DynamicInvoke(xDoc.Root.Elements().Count());
                foreach (XElement tempEquip in xDoc.Root.Elements())
                {
                    del?.DynamicInvoke(0);
                    XAttribute countAttr = tempEquip.Element("ports")?.Attribute("count");
                    if (countAttr != null && countAttr.Value != "0")
                    {
                        XAttribute handleAttr = tempEquip.Attribute("handle");
                        if (handleAttr != null)
                            outEquipmentPosNameInfos.Add(GenXmlHelper.GetItemByHandle(handleAttr.Value, pathToDbFile, true));
                    }
                }
            }

            del?.DynamicInvoke(1);
            return outEquipmentPosNameInfos;
        }

        /// <summary>
        /// Returns the ports of every record with this handle; ports lacking lsName,
        /// supportedLsType or name are skipped. The loop does not stop at the first matching
        /// record.
        /// </summary>
        public static List<Port> GetEquipPorts(string equipHandle)
        {
            string pathToDbFile = GetPathToBakupIfExist(GlobalNames.EquipDbFilePath);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory);

            List<Port> portList = new List<Port>();
            foreach (XElement tempEquip in xDoc.Descendants("EquipmentList").Elements("Equipment")) // ищем все оборудование
            {
                if (tempEquip.Attributes("handle").Any() && tempEquip.Attribute("handle").Value == equipHandle)
                {
                    foreach (XElement port in tempEquip.Elements("ports").Elements("port")) // ищем все порты на нашем оборудовании
                    {
                        if (port.Attributes("lsName").Any() && port.Attributes("supportedLsType").Any() && port.Attributes("name").Any())
                        {
                            string portName = port.Attribute("name").Value;
                            string lsName = port.Attribute("lsName").Value;
                            // Split keeps empty parts, so "a;;b" gives three entries, the middle
                            // one empty.
                            List<string> lsType = port.Attribute("supportedLsType").Value.Trim().Split(new[] { ';' }, StringSplitOptions.None).ToList();
                            // IsCanBeRingLs defaults to true when absent, but an unparsable value
                            // becomes false, because TryParse writes false on failure.
                            bool isCanBeRingLs = true;
                            if (port.Attributes("IsCanBeRingLs").Any())
                                bool.TryParse(port.Attribute("IsCanBeRingLs").Value, out isCanBeRingLs);

                            portList.Add(new Port(portName, lsName, lsType, isCanBeRingLs));
                        }
                    }
                }
            }

            return portList;
        }

        /// <summary>
        /// Finds equipment that has at least one port wired to lsName and builds one item per such
        /// record. The break after each add leaves the record's port loop, so equipment with two
        /// ports on the same line is returned once. Catalogue lookup runs only for the five
        /// addressable types; TermEquipment items keep an empty name and brand here.
        /// </summary>
        public static List<BaseItemDb> GetEquipmentByLsName(string lsName, string positType = "", bool isReadSpeshInfo = false)
        {
            string pathToDbFile = GetPathToBakupIfExist(GlobalNames.EquipDbFilePath);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory);
            List<BaseItemDb> outEquipInfoList = new List<BaseItemDb>();

            foreach (XElement tempEquip in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                foreach (XElement port in tempEquip.Elements("ports").Elements("port"))
                {
                    if (port.Attributes("lsName").Any() && port.Attribute("lsName").Value == lsName)
                    {
                        // break leaves the port loop, so a record whose positType differs is
                        // skipped as a whole at its first matching port.
                        if (positType != "" && (!tempEquip.Attributes("positType").Any() || tempEquip.Attribute("positType").Value != positType))
                            break;

                        string handle = tempEquip.Attribute("handle").Value;
                        string dwgId = tempEquip.Attribute("dwgId").Value;
                        string article = tempEquip.Attribute("article").Value;
                        string type = tempEquip.Attribute("type").Value.ToLower();
                        string ugoName = tempEquip.Attribute("ugoName").Value;

                        string name = "";
                        string brand = "";
                        string manufact = "";

                        string location = string.Empty;
                        if (tempEquip.Attributes("location").Any())
                            location = tempEquip.Attribute("location").Value;


                        if (type == ItemTypes.Equipment || type == ItemTypes.Krk || type == ItemTypes.Msr || type == ItemTypes.Mrk || type == ItemTypes.Akp)
                        {
                            if (isReadSpeshInfo)
                            {
                                name = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "name", "EquipmentList", "Equipment");
                                brand = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "brand", "EquipmentList", "Equipment");
                                manufact = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "manufacturer", "EquipmentList", "Equipment");
                            }

                            string posText = tempEquip.Attribute("positType").Value;
                            int addressCnt = posText.ToLower() == PositionTypes.ADDRESS ? 1 : 0;
                            if (tempEquip.Attributes("addressCnt").Any())
                                int.TryParse(tempEquip.Attribute("addressCnt").Value, out addressCnt);

                            double cablingHeight = 0;
                            if (tempEquip.Attributes("cablingHeight").Any())
                                double.TryParse(tempEquip.Attribute("cablingHeight").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out cablingHeight);

                            double mountingHeight = 0;
                            if (tempEquip.Attributes("mountingHeight").Any())
                                double.TryParse(tempEquip.Attribute("mountingHeight").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out mountingHeight);

                            string positName = tempEquip.Attribute("positText").Value;
                            string positText = tempEquip.Attribute("positName").Value;


                            string copyGroupId = string.Empty;
                            if (tempEquip.Attributes("copyGroupId").Any())
                                copyGroupId = tempEquip.Attribute("copyGroupId").Value;

                            // Same ports rule as GetEquipments, written with null-conditional
                            // access. A missing ports element or count attribute compares null
                            // with "0" and gives false.
                            bool isWithOutPorts = tempEquip.Element("ports")?.Attribute("count")?.Value == "0";

                            string imgId = string.Empty;
                            if (tempEquip.Attributes("ImageId").Any())
                                imgId = tempEquip.Attribute("ImageId").Value;

                            string ceilingHeight = string.Empty;
                            if (tempEquip.Attributes("ceilingHeight").Any())
                                ceilingHeight = tempEquip.Attribute("ceilingHeight").Value;

                            if (type == ItemTypes.Equipment) // - по подтипу млн
                            {
                                if (tempEquip.Attributes("power").Any() && tempEquip.Attributes("powerValues").Any()) // спикер
                                {
                                    double outPower = 0;
                                    double.TryParse(tempEquip.Attribute("power").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out outPower);
                                    string powerValues = tempEquip.Attribute("powerValues").Value;
                                    int SPL = 0;
                                    if (tempEquip.Attributes("spl").Any())
                                        int.TryParse(tempEquip.Attribute("spl").Value, out SPL);

                                    outEquipInfoList.Add(new SpeachColumn(powerValues, outPower, positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId, article,
                                        copyGroupId, location, ugoName, SPL));
                                    // Every branch below ends with break, so a record is added
                                    // once no matter how many of its ports carry the line.
                                    break;
                                }

                                string masterLsTypes = string.Empty;
                                if (tempEquip.Attributes("masterLsTypes").Any())
                                    masterLsTypes = tempEquip.Attribute("masterLsTypes").Value;

                                string recognition = string.Empty;
                                if (tempEquip.Attributes("recognition").Any())
                                    recognition = tempEquip.Attribute("recognition").Value;

                                if (recognition != string.Empty) // инфо по камере
                                {
                                    double tilt;
                                    double.TryParse(tempEquip.Attribute("tilt").Value, out tilt);

                                    string resolution = string.Empty;
                                    if (tempEquip.Attributes("resolution").Any())
                                        resolution = tempEquip.Attribute("resolution").Value;

                                    string resolutions = string.Empty;
                                    if (tempEquip.Attributes("resolutions").Any())
                                        resolutions = tempEquip.Attribute("resolutions").Value;

                                    string focusLengthRange = string.Empty;
                                    if (tempEquip.Attributes("focusLengthRange").Any())
                                        focusLengthRange = tempEquip.Attribute("focusLengthRange").Value;

                                    double focusLength;
                                    double.TryParse(tempEquip.Attribute("focusLength").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out focusLength);

                                    double matrixSize;
                                    double.TryParse(tempEquip.Attribute("matrixSize").Value, NumberStyles.Any, CultureInfo.InvariantCulture, out matrixSize);

                                    outEquipInfoList.Add(new Camera(positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId,
                                        article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeight,
                                        tilt, focusLength, resolution, resolutions, recognition, matrixSize, focusLengthRange));
                                    break;
                                }
                                else // просто оборудование
                                {
                                    outEquipInfoList.Add(new Equipment(positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId,
                                        article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeight, isWithOutPorts));
                                    break;
                                }
                            }
                            else if (type == ItemTypes.Krk || type == ItemTypes.Mrk)
                            {
                                string idM30A = tempEquip.Attribute("id").Value;

                                bool isMaster = false;
                                if (tempEquip.Attributes("isMaster").Any())
                                    bool.TryParse(tempEquip.Attribute("isMaster").Value, out isMaster);

                                if (type == ItemTypes.Krk)
                                {
                                    outEquipInfoList.Add(new Krk(idM30A, positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, isMaster, 
                                        article, copyGroupId, location, ugoName));
                                    break;
                                }
                                else
                                {
                                    outEquipInfoList.Add(new Mrk(idM30A, positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt,
                                        imgId, isMaster, article, copyGroupId, location, ugoName, ceilingHeight, isWithOutPorts));
                                    break;
                                }
                            }
                            else if (type == ItemTypes.Msr)
                            {
                                string idMsr = tempEquip.Attribute("id").Value;
                                outEquipInfoList.Add(new Msr(idMsr, positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt,
                                    article, copyGroupId, location, ugoName));
                                break;
                            }
                            else // акп
                            {
                                outEquipInfoList.Add(new Akp(positName, positText, handle,
                                        posText, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addressCnt, imgId,
                                    article, copyGroupId, location, ugoName, ceilingHeight));
                                break;
                            }
                        }
                        else if (type == ItemTypes.TermEquipment)
                        {
                            outEquipInfoList.Add(new TermEquipment(handle, dwgId, name, brand, ugoName, article, location));
                            break;
                        }
                    }
                }
            }

            // для мастер MRK ищем они подсоединенные
            foreach (BaseItemDb item in new List<BaseItemDb>(outEquipInfoList.Where(x => x.IsMrk30AMaster).ToList()))
                outEquipInfoList.AddRange(((Mrk)item).Groupmate);

            // Groupmates of master MRK items come after all directly matched items. The loop above
            // iterates over a snapshot of the masters, because AddRange grows the list the masters
            // came from.
            return outEquipInfoList;
        }

        /// <summary>
        /// Returns valueName from each parentTag/tag element that satisfies every key pair. With
        /// watchChildren, a pair may instead be satisfied by any CableSegment child. Testing stops
        /// at the first failed pair, so numberMatch reaches the pair count only when all pairs
        /// passed. Elements without valueName are left out, and an empty pair list matches every
        /// element.
        /// </summary>
        public static List<string> GetValueListByKey(XDocument xdoc, string valueName, List<KeyValuePair<string, string>> keyValueList, string parentTag, string tag, bool watchChildren = false)
        {
            List<string> outList = new List<string>();

            foreach (XElement tagElement in xdoc.Descendants(parentTag).Elements(tag))
            {
                int numberMatch = 0;

                foreach (KeyValuePair<string, string> keyValue in keyValueList)
                {
                    if (tagElement.Attributes(keyValue.Key).Any() && tagElement.Attribute(keyValue.Key).Value == keyValue.Value)
                        numberMatch++;
                    else if (watchChildren && tagElement.Elements("CableSegment").Any(cableTag => cableTag.Attributes(keyValue.Key).Any() && cableTag.Attribute(keyValue.Key).Value == keyValue.Value))
                        numberMatch++;
                    else
                        break;
                }

                if (numberMatch == keyValueList.Count && tagElement.Attributes(valueName).Any())
                    outList.Add(tagElement.Attribute(valueName).Value);
            }

            return outList;
        }

        /// <summary>
        /// Streams the store with an XmlReader and builds Riser, Break, Unit and Cabinet items from
        /// records that carry handle and id. When dwgIds is given it filters by dwgId, treating a
        /// missing dwgId as empty. Riser and Break are kept only when distance parses as an
        /// invariant-culture number, Unit and Cabinet only when isBorder parses as a bool. name and
        /// brand stay empty, because no library lookup runs here.
        /// </summary>
        public static List<Teleport> GetTeleports(string pathToDbFile, IEnumerable<string> dwgIds = null)
        {
            List<Teleport> equipInfoList = new List<Teleport>();

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Equipment")
                    {
                        string handle = reader.GetAttribute("handle");
                        if (handle != null)
                        {
                            string dwgId = reader.GetAttribute("dwgId") ?? string.Empty;
                            if (dwgIds == null || dwgIds.Contains(dwgId))
                            {
                                // type must be present on every Equipment element that has a
                                // handle and passes the dwgId filter, or ToLower throws.
                                string type = reader.GetAttribute("type").ToLower();
                                if (type == ItemTypes.Riser || type == ItemTypes.Break || type == ItemTypes.Unit || type == ItemTypes.Cabinet)
                                {
                                    string id = reader.GetAttribute("id");

                                    if (id != null)
                                    {
                                        string name = string.Empty;
                                        string brand = string.Empty;

                                        string ugoName = reader.GetAttribute("ugoName") ?? string.Empty;
                                        string article = reader.GetAttribute("article") ?? string.Empty;

                                        double distance = 0;
                                        string positText = reader.GetAttribute("positText") ?? string.Empty;
                                        string copyGroupId = reader.GetAttribute("copyGroupId") ?? string.Empty;

                                        if (type == ItemTypes.Riser)
                                        {
                                            string distStr = reader.GetAttribute("distance");
                                            if (distStr != null && double.TryParse(distStr, NumberStyles.Any, CultureInfo.InvariantCulture, out distance))
                                                equipInfoList.Add(new Riser(handle, dwgId, name, distance, id, brand, article, ugoName, positText));
                                        }
                                        else if (type == ItemTypes.Break)
                                        {
                                            string distStr = reader.GetAttribute("distance");
                                            if (distStr != null && double.TryParse(distStr, NumberStyles.Any, CultureInfo.InvariantCulture, out distance))
                                                equipInfoList.Add(new Break(handle, dwgId, name, distance, id, brand, article, ugoName, positText));
                                        }
                                        else if (type == ItemTypes.Unit)
                                        {
                                            string borderStr = reader.GetAttribute("isBorder");
                                            bool isBorder;
                                            if (borderStr != null && bool.TryParse(borderStr, out isBorder))
                                                equipInfoList.Add(new Unit(handle, dwgId, name, id, brand, isBorder, positText, copyGroupId, ugoName, article));
                                        }
                                        else if (type == ItemTypes.Cabinet)
                                        {
                                            string borderStr = reader.GetAttribute("isBorder");
                                            bool isBorder;
                                            if (borderStr != null && bool.TryParse(borderStr, out isBorder))
                                                equipInfoList.Add(new Cupboard(handle, dwgId, name, id, brand, isBorder, positText, copyGroupId, ugoName, article));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return equipInfoList;
        }

        /// <summary>
        /// Streams the store and returns the first record whose handle matches, as soon as it is
        /// built. With isPartHandle, the second '#'-separated part of each handle is compared as
        /// well as the full handle. Catalogue fields are filled only when isReadSpeshInfo is set.
        /// </summary>
        public static BaseItemDb GetItemByHandle(string itemHandle, string pathToDbFile, bool isReadSpeshInfo = false, bool isPartHandle = false)
        {
            BaseItemDb outItem = null;

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);

            bool isUseDbInMemory = false;
            using (XmlReader reader = GetDbXR(pathToDbFile, out isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "Equipment")
                    {
                        string handle = reader.GetAttribute("handle");
                        if (handle != null && ((isPartHandle && handle.Split(new[] { '#' })[1] == itemHandle) || handle == itemHandle))
                        {
                            // dwgId, article, ugoName and location may be null on the element;
                            // only type is read in a way that requires it to be present.
                            string dwgId = reader.GetAttribute("dwgId");
                            string type = reader.GetAttribute("type").ToLower();
                            string article = reader.GetAttribute("article");

                            string name = "";
                            string brand = "";
                            string manufact = "";
                            string ugoName = reader.GetAttribute("ugoName");
                            string posText = reader.GetAttribute("positText");
                            posText = posText ?? string.Empty;
                            string location = reader.GetAttribute("location");
                            location = location ?? string.Empty;

                            if (type == ItemTypes.Equipment || type == ItemTypes.Krk || type == ItemTypes.Msr || type == ItemTypes.Mrk || type == ItemTypes.Akp)
                            {
                                if (isReadSpeshInfo)
                                {
                                    name = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "name", "EquipmentList", "Equipment");
                                    brand = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "brand", "EquipmentList", "Equipment");
                                    manufact = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "manufacturer", "EquipmentList", "Equipment");
                                }

                                string posName = reader.GetAttribute("positName");
                                string posType = reader.GetAttribute("positType").ToLower();
                                // posType is lower-cased before the address test. positType must
                                // be present for these five types, or ToLower throws.
                                int addCnt = posType == PositionTypes.ADDRESS ? 1 : 0;
                                string ceilingHeight = reader.GetAttribute("ceilingHeight") ?? string.Empty;

                                string addr = reader.GetAttribute("addressCnt");
                                if (addr != null)
                                    int.TryParse(addr, out addCnt); // если есть записи выставляем

                                double cablingHeight = 0.0;
                                string cablHeight = reader.GetAttribute("cablingHeight");
                                if (cablHeight != null)
                                    double.TryParse(cablHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out cablingHeight);

                                double mountingHeight = 0;
                                string mountngHeight = reader.GetAttribute("mountingHeight");
                                if (mountngHeight != null)
                                    double.TryParse(mountngHeight, NumberStyles.Any, CultureInfo.InvariantCulture, out mountingHeight);

                                string copyGroupId = reader.GetAttribute("copyGroupId");
                                copyGroupId = copyGroupId ?? string.Empty;

                                string imgId = reader.GetAttribute("ImageId");
                                imgId = imgId ?? string.Empty;

                                if (type == ItemTypes.Equipment)
                                {
                                    string powerStr = reader.GetAttribute("power");
                                    string powerValues = reader.GetAttribute("powerValues");
                                    if (powerStr != null && powerValues != null) // спикер
                                    {
                                        double outPower = 0;
                                        double.TryParse(powerStr, NumberStyles.Any, CultureInfo.InvariantCulture, out outPower);
                                        int SPL = 0;
                                        // A missing spl hands TryParse a null string, which fails
                                        // and leaves SPL at 0; focusLength and matrixSize below
                                        // behave the same way.
                                        int.TryParse(reader.GetAttribute("spl"), out SPL);

                                        outItem = new SpeachColumn(powerValues, outPower, posText, posName, handle, posType, dwgId, name, brand, manufact,
                                                                   cablingHeight, mountingHeight, addCnt, imgId, article, copyGroupId, location, ugoName, SPL);
                                        return outItem;
                                    }
                                    else
                                    {
                                        string masterLsTypes = reader.GetAttribute("masterLsTypes");
                                        masterLsTypes = masterLsTypes ?? string.Empty;

                                        string recognition = reader.GetAttribute("recognition");
                                        recognition = recognition ?? string.Empty;

                                        if (recognition != string.Empty)
                                        {
                                            double tilt = 0;
                                            string tiltStr = reader.GetAttribute("tilt");
                                            if (tiltStr != null)
                                                Double.TryParse(tiltStr, out tilt);

                                            string resolution = reader.GetAttribute("resolution");
                                            resolution = resolution ?? string.Empty;

                                            string resolutions = reader.GetAttribute("resolutions");
                                            resolutions = resolutions ?? string.Empty;

                                            string focusLengthRange = reader.GetAttribute("focusLengthRange");
                                            focusLengthRange = focusLengthRange ?? string.Empty;

                                            double focusLength = 0;
                                            double.TryParse(reader.GetAttribute("focusLength"), NumberStyles.Any, CultureInfo.InvariantCulture, out focusLength);

                                            double matrixSize = 0;
                                            double.TryParse(reader.GetAttribute("matrixSize"), NumberStyles.Any, CultureInfo.InvariantCulture, out matrixSize);

                                            outItem = new Camera(posText, posName, handle, posType, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addCnt,
                                                                 imgId, article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeight, tilt, focusLength, resolution, resolutions, recognition, matrixSize, focusLengthRange);
                                            return outItem;
                                        }
                                        else
                                        {
                                            // ReadToFollowing moves the reader forward in document
                                            // order to the next ports element, and its count
                                            // decides isWithOutPorts. The method returns right
                                            // after this, so the moved reader is not used again.
                                            reader.ReadToFollowing("ports");
                                            bool isWithOutPorts = reader.GetAttribute("count") == "0";

                                            outItem = new Equipment(posText, posName, handle, posType, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addCnt,
                                                                    imgId, article, copyGroupId, location, ugoName, masterLsTypes, ceilingHeight, isWithOutPorts);
                                            return outItem;
                                        }
                                    }
                                }
                                else if (type == ItemTypes.Krk || type == ItemTypes.Mrk)
                                {
                                    string idM30A = reader.GetAttribute("id");

                                    bool isMaster = false;
                                    string isMasterStr = reader.GetAttribute("isMaster");
                                    // A Krk or Mrk element without a parseable isMaster is skipped
                                    // with continue, and the search goes on. Null can come back
                                    // for such a handle.
                                    if (isMasterStr == null || !bool.TryParse(isMasterStr, out isMaster))
                                        continue;

                                    reader.ReadToFollowing("ports");
                                    bool isWithOutPorts = reader.GetAttribute("count") == "0";

                                    if (type == ItemTypes.Krk)
                                        outItem = new Krk(idM30A, posText, posName, handle, posType, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addCnt,
                                                          isMaster, article, copyGroupId, location, ugoName);
                                    else
                                        outItem = new Mrk(idM30A, posText, posName, handle, posType, dwgId, name, brand, manufact, cablingHeight, mountingHeight, addCnt,
                                                          imgId, isMaster, article, copyGroupId, location, ugoName, ceilingHeight, isWithOutPorts);
                                    return outItem;
                                }
                                else if (type == ItemTypes.Msr)
                                {
                                    outItem = new Msr(reader.GetAttribute("id"), posText, posName, handle, posType, dwgId, name, brand, manufact, cablingHeight,
                                            mountingHeight, addCnt, article, copyGroupId, location, ugoName);
                                    return outItem;
                                }
                                else // акп
                                {
                                    // The Akp branch sets outItem without returning, so scanning
                                    // goes on. A later element with a matching handle would
                                    // replace it; otherwise this Akp item is what the method
                                    // returns after the loop.
                                    outItem = new Akp(posText, posName, handle, posType, dwgId, name, brand, manufact, cablingHeight, mountingHeight,
                                        addCnt, imgId, article, copyGroupId, location, ugoName, ceilingHeight);
                                }
                            }
                            else if (type == ItemTypes.TermEquipment)
                            {
                                if (isReadSpeshInfo)
                                {
                                    name = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "name", "EquipmentList", "Equipment");
                                    brand = GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "brand", "EquipmentList", "Equipment");
                                }
                                outItem = new TermEquipment(handle, dwgId, name, brand, ugoName, article, location);
                                return outItem;
                            }
                            else if (type == ItemTypes.Box)
                            {
                                // Box items keep name and manufact as empty strings, since no
                                // library lookup runs for them.
                                string positName = reader.GetAttribute("positName");
                                outItem = new Box(handle, dwgId, name, manufact, posText, positName, ugoName, article);
                                return outItem;
                            }
                            else
                            {
                                string id = reader.GetAttribute("id");

                                if (id != null)
                                {
                                    if (isReadSpeshInfo)
                                    {
                                        // Among the id-bearing types, only Cabinet takes its name
                                        // and brand from the equipment library. Riser, Break and
                                        // Unit use the fittings library.
                                        string pathToEquipLibFile = type == ItemTypes.Cabinet ? GlobalNames.EquipLibFilePath : GlobalNames.FittingsLibFilePath;
                                        name = GetAttrValueByKeyAttr(pathToEquipLibFile, new KeyValuePair<string, string>("article", article), "name", "EquipmentList", "Equipment");
                                        brand = GetAttrValueByKeyAttr(pathToEquipLibFile, new KeyValuePair<string, string>("article", article), "brand", "EquipmentList", "Equipment");
                                    }


                                    string copyGroupId = reader.GetAttribute("copyGroupId");
                                    copyGroupId = copyGroupId ?? string.Empty;

                                    double distance = 0;
                                    if (type == ItemTypes.Riser)
                                    {
                                        string distanceStr = reader.GetAttribute("distance");

                                        if (distanceStr != null && double.TryParse(distanceStr, NumberStyles.Any, CultureInfo.InvariantCulture, out distance))
                                        {
                                            outItem = new Riser(handle, dwgId, name, distance, id, brand, article, ugoName, posText);
                                            return outItem;
                                        }
                                    }
                                    else if (type == ItemTypes.Break)
                                    {
                                        string distanceStr = reader.GetAttribute("distance");

                                        if (distanceStr != null && double.TryParse(distanceStr, NumberStyles.Any, CultureInfo.InvariantCulture, out distance))
                                        {
                                            outItem = new Break(handle, dwgId, name, distance, id, brand, article, ugoName, posText);
                                            return outItem;
                                        }
                                    }
                                    else if (type == ItemTypes.Unit)
                                    {
                                        string borderStr = reader.GetAttribute("isBorder");

                                        bool isBorder;
                                        if (borderStr != null && bool.TryParse(borderStr, out isBorder))
                                        {
                                            outItem = new Unit(handle, dwgId, name, id, brand, isBorder, posText, copyGroupId, ugoName, article);
                                            return outItem;
                                        }
                                    }
                                    else if (type == ItemTypes.Cabinet)
                                    {
                                        string borderStr = reader.GetAttribute("isBorder");

                                        bool isBorder;
                                        if (borderStr != null && bool.TryParse(borderStr, out isBorder))
                                        {
                                            outItem = new Cupboard(handle, dwgId, name, id, brand, isBorder, posText, copyGroupId, ugoName, article);
                                            return outItem;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Null comes back when no element matched, or when the matched branch lacked what it
            // needs, for example a Riser without a parseable distance. In that case the whole file
            // was read.
            return outItem;
        }

        /// <summary>
        /// Splits each handle on '#' and returns the full handle of the first record that has
        /// exactly two parts with the second equal to timeFirstInsert. Example: handle "ABC#XYZ"
        /// matches timeFirstInsert "XYZ". Handles with any other number of parts are ignored, and
        /// no match gives an empty string.
        /// </summary>
        public static string GetHandleByTimeFirstInsert(string timeFirstInsert, string pathToDbFile)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            string outHandle = string.Empty;
            foreach (XElement eqipTag in xDoc.Descendants("EquipmentList").Elements("Equipment")) // ищем все оборудование
            {
                if (eqipTag.Attributes("handle").Any())
                {
                    string[] handleParts = eqipTag.Attribute("handle").Value.Split(new[] { '#' });
                    if (handleParts.Count() == 2 && timeFirstInsert == handleParts[1])
                        return eqipTag.Attribute("handle").Value;
                }
            }

            return outHandle;
        }

        /// <summary>
        /// For the first record with this handle, returns its number taken from positName, but only
        /// when masterLsTypes lists "address" among its ';' parts. Example: positText "P" and
        /// positName "P 3" give "3". No masterLsTypes, no "address" part, or a missing positText or
        /// positName all return an empty string.
        /// </summary>
        public static string GetPpkNum(string equipHandle, string pathToDbFile)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            string ppkNum = string.Empty;
            string adrPart = "address";
            foreach (XElement eqipTag in xDoc.Descendants("EquipmentList").Elements("Equipment")) // ищем все оборудование
            {
                if (eqipTag.Attributes("handle").Any() && eqipTag.Attributes("handle").First().Value == equipHandle)
                {
                    if (eqipTag.Attributes("masterLsTypes").Any())
                    { // специфичный случай
                        string mastertype = eqipTag.Attribute("masterLsTypes").Value;
                        if (!mastertype.Split(new[] { ';' }).Contains(adrPart))
                            return string.Empty; // так то не адресное устройство у него чтото другое на мастере типо резерва

                        if (eqipTag.Attributes("positText").Any() && eqipTag.Attributes("positName").Any())
                        {
                            string pre = eqipTag.Attribute("positText").Value;
                            // Replace removes every occurrence of positText, not only a leading
                            // one, and the result is then trimmed.
                            return eqipTag.Attribute("positName").Value.Replace(pre, "").Trim();
                        }
                    }

                    return string.Empty;
                }
            }

            return ppkNum;
        }

        /// <summary>
        /// Returns true when the first record with this handle has a port whose trimmed, ';'-split
        /// supportedLsType contains lsType exactly. The outer break stops at that first record
        /// whether or not a port matched.
        /// </summary>
        public static bool IsPortByTypeLs(string epuipHandle, string lsType, string pathToDbFile)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            bool isPortByTypeLs = false;
            foreach (XElement eqipTag in xDoc.Descendants("EquipmentList").Elements("Equipment")) // ищем все оборудование
            {
                if (eqipTag.Attributes("handle").Any() && eqipTag.Attributes("handle").First().Value == epuipHandle)
                {
                    foreach (XElement port in eqipTag.Elements("ports").Elements("port")) // ищем все порты на нашем оборудовании
                    {
                        if (port.Attributes("supportedLsType").Any() && port.Attribute("supportedLsType").Value.Trim().Split(new[] { ';' }).Contains(lsType))
                        {
                            isPortByTypeLs = true;
                            break;
                        }
                    }

                    break;
                }
            }

            return isPortByTypeLs;
        }

        /// <summary>
        /// Returns a detached copy of the one Equipment element whose key attribute equals the
        /// value, so callers can edit and insert it elsewhere without changing the source. Single
        /// throws when no element or more than one element matches. The predicate reads the key on
        /// every Equipment element, so each must carry that attribute.
        /// </summary>
        public static XElement GetXElementByKey(string pathToDbFile, KeyValuePair<string, string> keyAttr)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            XDocument xdoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            var xElems = new XElement(xdoc.Descendants("EquipmentList").Elements("Equipment")
                                                                        .Single(x => x.Attribute(keyAttr.Key).Value == keyAttr.Value));

            return xElems;
        }

        /// <summary>
        /// Streams the file and collects selectedAttrName from elements inside tagParentName whose
        /// key attribute matches the value, or merely exists when isKeyJustExist is set.
        /// isStartSearch turns on at the parent's start tag and off at its end tag, so elements
        /// outside the parent are not tested. Every element inside it, nested ports and the parent
        /// itself included, is a candidate.
        /// </summary>
        public static List<string> GetAttrListTagByKey(string pathToDbFile, string tagParentName, string tagName, KeyValuePair<string, string> attrKeyValue, string selectedAttrName, bool isKeyJustExist = false)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);

            List<string> attrListOut = new List<string>();
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                bool isStartSearch = false;
                while (reader.Read())
                {
                    // && binds tighter than ||, so the test reads: (name matches and this is not
                    // an end tag) or a search is already running.
                    if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType != XmlNodeType.EndElement || isStartSearch)
                    {
                        isStartSearch = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string attrKeyVal = reader.GetAttribute(attrKeyValue.Key);
                            if (attrKeyVal != null && (isKeyJustExist || attrKeyVal.IsCaseIgnoreEqual(attrKeyValue.Value)))
                            {
                                string outAtr = reader.GetAttribute(selectedAttrName);
                                if (outAtr != null)
                                    attrListOut.Add(outAtr);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.None)
                            break;

                        // The parent's end tag stops collection until another parent start tag
                        // appears. A self-closing parent produces no end tag, so collection stays
                        // on past it.
                        if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType == XmlNodeType.EndElement)
                            isStartSearch = false;
                    }
                }
            }

            return attrListOut;
        }

        /// <summary>
        /// Same streaming scan as GetAttrListTagByKey, but an element must match every key pair,
        /// each compared through IsCaseIgnoreEqual. An empty pair list matches every element inside
        /// the parent.
        /// </summary>
        public static List<string> GetAttrListTagByKeyPairs(string pathToDbFile, string tagParentName, string tagName, List<KeyValuePair<string, string>> attrKeyValues, string selectedAttrName)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);

            List<string> attrListOut = new List<string>();
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                bool isStartSearch = false;
                while (reader.Read())
                {
                    if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType != XmlNodeType.EndElement || isStartSearch)
                    {
                        isStartSearch = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            int countPair = attrKeyValues.Count;
                            int numberMatch = 0;

                            foreach (var pair in attrKeyValues)
                            {
                                string attrKeyVal = reader.GetAttribute(pair.Key);
                                if (attrKeyVal != null && attrKeyVal.IsCaseIgnoreEqual(pair.Value))
                                    numberMatch++;

                            }

                            if (countPair == numberMatch)
                            {
                                string outAtr = reader.GetAttribute(selectedAttrName);
                                if (outAtr != null)
                                    attrListOut.Add(outAtr);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.None)
                            break;

                        if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType == XmlNodeType.EndElement)
                            isStartSearch = false;
                    }
                }
            }

            return attrListOut;
        }


        /// <summary>
        /// Same scan, selecting elements whose attrKey value is one of attrKeyValues.
        /// </summary>
        public static List<string> GetAttrListTagByKeyList(string pathToDbFile, string tagParentName, string tagName, string attrKey, List<string> attrKeyValues, string selectedAttrName)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);

            List<string> attrListOut = new List<string>();
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                bool isStartSearch = false;
                while (reader.Read())
                {
                    if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType != XmlNodeType.EndElement || isStartSearch)
                    {
                        isStartSearch = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string attrKeyVal = reader.GetAttribute(attrKey);
                            // List.Contains compares exactly, unlike the IsCaseIgnoreEqual tests
                            // in the sibling scans.
                            if (attrKeyVal != null && attrKeyValues.Contains(attrKeyVal))
                            {
                                string outAtr = reader.GetAttribute(selectedAttrName);
                                if (outAtr != null)
                                    attrListOut.Add(outAtr);
                            }
                        }
                        else if (reader.NodeType == XmlNodeType.None)
                            break;

                        if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType == XmlNodeType.EndElement)
                            isStartSearch = false;
                    }
                }
            }

            return attrListOut;
        }

        /// <summary>
        /// Same scan without a filter: every element inside the parent that has selectedAttrName
        /// contributes, nested ones included. Values come back in document order, and duplicates
        /// are kept.
        /// </summary>
        public static List<string> GetAttrListTag(string pathToDbFile, string tagParentName, string tagName, string selectedAttrName)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);

            List<string> attrListOut = new List<string>();

            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                bool isStartSearch = false;
                while (reader.Read())
                {
                    if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType != XmlNodeType.EndElement || isStartSearch)
                    {
                        isStartSearch = true;
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            string outAtr = reader.GetAttribute(selectedAttrName);
                            if (outAtr != null)
                                attrListOut.Add(outAtr);
                        }
                        else if (reader.NodeType == XmlNodeType.None)
                            break;

                        if (reader.Name.IsCaseIgnoreEqual(tagParentName) && reader.NodeType == XmlNodeType.EndElement)
                            isStartSearch = false;
                    }
                }
            }

            return attrListOut;
        }

        /// <summary>
        /// Builds a map from the attrKeyName value to the attrValueName value. For the line store,
        /// pairs come from CableSegment elements; otherwise they come from Equipment elements.
        /// Elements missing either attribute are skipped, and the first value for a repeated key
        /// wins. This reader goes through CreateBakFileIfNotExist, so it may create the main file
        /// and the backup.
        /// </summary>
        public static Dictionary<string, string> GetDictionaryByKeys(string pathToDbFile, string attrKeyName, string attrValueName, bool isDbLs = false)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xdoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);
            Dictionary<string, string> keyValueList = new Dictionary<string, string>();

            if (isDbLs)
            {
                foreach (XElement tagLs in xdoc.Descendants("CommunicLines").Elements("CommunicLine"))
                {
                    foreach (XElement lsCableTag in tagLs.Elements("CableSegment"))
                    {
                        if (lsCableTag.Attributes(attrKeyName).Any() && lsCableTag.Attributes(attrValueName).Any())
                        {
                            string valName = lsCableTag.Attribute(attrValueName).Value;
                            string keyName = lsCableTag.Attribute(attrKeyName).Value;

                            if (!keyValueList.ContainsKey(keyName))
                                keyValueList.Add(keyName, valName);
                        }
                    }
                }
            }
            else
            {
                foreach (XElement tagEquip in xdoc.Descendants("EquipmentList").Elements("Equipment"))
                {
                    if (tagEquip.Attributes(attrKeyName).Any() && tagEquip.Attributes(attrValueName).Any())
                    {
                        string keyName = tagEquip.Attribute(attrKeyName).Value;
                        string valName = tagEquip.Attribute(attrValueName).Value;

                        if (!keyValueList.ContainsKey(keyName))
                            keyValueList.Add(keyName, valName);
                    }
                }
            }

            return keyValueList;
        }
        #region modif functions
        /// <summary>
        /// Puts the elements at the start of the root named parentTag in their list order. Example:
        /// [a,b,c] is reversed to [c,b,a], and AddFirst of c, then b, then a leaves a, b, c at the
        /// top. The caller's list is reversed in place, and elements that already have a parent are
        /// cloned on insertion.
        /// </summary>
        public static void AddXElementListToXDoc(XDocument xDoc, List<XElement> xelementList, string parentTag)
        {
            xelementList.Reverse();
            foreach (XElement xelement in xelementList)
                xDoc.Elements(parentTag).First().AddFirst(xelement);
        }

        /// <summary>
        /// Устанавливаем атрибут выбранного элемента xml по ключу value
        /// Если нужного атрибута нет может быть создан если передан флаг createIfNotExist
        /// </summary>
        /// <param name="pathToDbFile">Путь к файлу Xml</param>
        /// <param name="setValueAttr">Атрибут для записи</param>
        /// <param name="keyValueAttr">Ключ для поиска</param>
        /// <param name="parentTag">Поисковый DescendantTag. Можно и не переопределять - будет применен внутренний</param>
        /// <param name="tag">Структура тегов. Можно и не переопределять - будет применен внутренний</param>
        /// <param name="createIfNotExist">Создать аттрибут который небыло до записи</param>
        public static void SetAttrByKey(string pathToDbFile, KeyValuePair<string, string> setValueAttr,
                                    KeyValuePair<string, string> keyValueAttr,
                                    string parentTag = "EquipmentList",
                                    string tag = "Equipment",
                                    bool createIfNotExist = false,
                                    bool isSetForAll = false)
        {
            // Writers resolve to the backup file and mark touched records isSaved=false, which is
            // how SaveDbChanges finds them later. Records that have no isSaved attribute are left
            // without one.
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement tagToSet in xDoc.Descendants(parentTag).Elements(tag))
            {
                if (tagToSet.Attributes(keyValueAttr.Key).Any() && tagToSet.Attribute(keyValueAttr.Key).Value == keyValueAttr.Value)
                {
                    // Without createIfNotExist only an existing attribute is overwritten. A
                    // matching record that lacks the attribute is passed over, and the search goes
                    // on to the next match.
                    if (createIfNotExist || tagToSet.Attributes(setValueAttr.Key).Any())
                    {
                        tagToSet.SetAttributeValue(setValueAttr.Key, setValueAttr.Value);
                        if (tagToSet.Attributes("isSaved").Any())
                            tagToSet.Attribute("isSaved").Value = "false";

                        // Unless isSetForAll is set, the loop stops after the first record
                        // actually changed.
                        if (!isSetForAll)
                            break;
                    }
                }
            }

            // для оптимизации 
            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// меняем значени порта типо занимаем вместо свободного или обратно в свободное
        /// </summary>
        public static void ChangePortAttrValue(string pathToEquipDbFile, string keyAttr, List<string> keyValues, string attrName, KeyValuePair<string, string> oldNewValue, out List<string> lsNames)
        {
            // For equipment whose keyAttr value is in keyValues, every port carrying attrName has
            // that value split on ';'. Where the parts contain oldNewValue.Key, the change is
            // applied and the parts are joined back. lsNames collects, without repeats, the lsName
            // of each changed port. The file is saved only when something changed, and never in
            // memory mode.
            lsNames = new List<string>();

            bool isFound = false;
            string pathToDbFile = CreateBakFileIfNotExist(pathToEquipDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);
            foreach (XElement tagToSet in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                // 1. найти оборудование по ключу

                if (tagToSet.Attributes(keyAttr).Any() && keyValues.Contains(tagToSet.Attribute(keyAttr).Value))
                {
                    // 2. перебрать ВСЕ порты проверить есть они содержат искомый аттрибут
                    foreach (XElement tagPort in tagToSet.Elements("ports").Elements("port"))
                    {
                        if (tagPort.Attributes(attrName).Any())
                        {
                            string[] oldValues = tagPort.Attribute(attrName).Value.Trim().Split(new[] { ';' });
                            // 3. если есть проверить на содержание ОтКогоВ значении значении аттрибута - если есть - заменить
                            if (oldValues.Contains(oldNewValue.Key))
                            {
                                // A port that matches must carry lsName, or Value throws.
                                string lsName = tagPort.Attribute("lsName").Value;
                                if (!lsNames.Contains(lsName))
                                    lsNames.Add(lsName);

                                isFound = true;
                                // The attribute is rebuilt from oldValues, so only changes made to
                                // that array reach the file.
                                oldValues.Replace(oldNewValue.Key, oldNewValue.Value);
                                tagPort.SetAttributeValue(attrName, string.Join(";", oldValues));
                                if (tagToSet.Attributes("isSaved").Any())
                                    tagToSet.Attribute("isSaved").Value = "false";
                            }
                        }
                    }
                }
            }

            if (isFound && !isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Sets the pairs of setValueDict on the first record whose key matches, then saves outside
        /// memory mode and stops. Pairs for attributes the record lacks are skipped unless
        /// createIfNotExist is set, and with no match nothing is saved. The matched record is
        /// flagged isSaved=false even when no pair was applied.
        /// </summary>
        public static void SetAttrsByKey(string pathToDbFile, Dictionary<string, string> setValueDict,
                                                              KeyValuePair<string, string> keyValueAttr,
                                                              string parentTag = "EquipmentList",
                                                              string tag = "Equipment",
                                                              bool createIfNotExist = false)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement tagToSet in xDoc.Descendants(parentTag).Elements(tag))
            {
                if (tagToSet.Attributes(keyValueAttr.Key).Any() && tagToSet.Attribute(keyValueAttr.Key).Value == keyValueAttr.Value)
                {
                    foreach (KeyValuePair<string, string> setValueAttr in setValueDict)
                    {
                        if (createIfNotExist || tagToSet.Attributes(setValueAttr.Key).Any())
                            tagToSet.SetAttributeValue(setValueAttr.Key, setValueAttr.Value);
                    }

                    if (tagToSet.Attributes("isSaved").Any())
                        tagToSet.Attribute("isSaved").Value = "false";

                    if (!isUseDbInMemory)
                        xDoc.Save(pathToDbFile);

                    break;
                }
            }
        }

        /// <summary>
        /// Bulk form: each record whose keyAttr value is a key of keySetValuPairs gets setAttr set
        /// to the mapped value. Example: {"H1":"x","H2":"y"} with keyAttr handle sets setAttr to x
        /// on H1 and to y on H2. An empty map returns before any file is touched, so no backup is
        /// created.
        /// </summary>
        public static void SetGroupAttrByKey(string pathToDbFile, 
                                             string keyAttr, 
                                             string setAttr, 
                                             Dictionary<string, string> keySetValuPairs,
                                             string parentTag = "EquipmentList", 
                                             string tag = "Equipment", 
                                             bool createIfNotExist = false)
        {
            if (!keySetValuPairs.Any())
                return;

            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement tagToSet in xDoc.Descendants(parentTag).Elements(tag))
            {
                if (tagToSet.Attributes(keyAttr).Any() && keySetValuPairs.ContainsKey(tagToSet.Attribute(keyAttr).Value))
                {
                    if (createIfNotExist || tagToSet.Attributes(setAttr).Any())
                    {
                        tagToSet.SetAttributeValue(setAttr, keySetValuPairs[tagToSet.Attribute(keyAttr).Value]);
                        if (tagToSet.Attributes("isSaved").Any())
                            tagToSet.Attribute("isSaved").Value = "false";
                    }
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// 1. Если переданы equipPosNameInfos то ищем оборудование по их хэндлам. 2. В найденом оборудовании ищем порты с lsName.
        /// 3. Если lsName совпадает с переданным oldLsName, то заменяем на newLsName 
        /// 1. Если equipPosNameInfos не переданы то проходим по всему фаилу ищем аттрибуты oldLsName в lsName и меняем на значения newLsName
        /// </summary>
        public static void ChangeLsOnEquipPorts(string pathToDbFile, string newLsName, string oldLsName, List<BaseItemDb> equipPosNameInfos = null)
        {
            // Wraps the old name in a one-item list. A null equipPosNameInfos means every
            // equipment record in the store is searched.
            ChangeLsOnEquipPorts(pathToDbFile, newLsName, new List<string> { oldLsName }, equipPosNameInfos);
        }

        /// <summary>
        /// Renames the line on ports: every port whose lsName is one of oldLsNames gets newLsName.
        /// An empty non-null equipment list returns before any file is touched, while null scans
        /// all records.
        /// </summary>
        public static void ChangeLsOnEquipPorts(string pathToDbFile, string newLsName, List<string> oldLsNames, List<BaseItemDb> equipPosNameInfos)
        {
            if (equipPosNameInfos != null && equipPosNameInfos.Count == 0)
                return;

            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            int numchanged = 0;
            foreach (XElement tagToSet in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                if (equipPosNameInfos == null || (tagToSet.Attributes("handle").Any() && equipPosNameInfos.IsContainEquip(tagToSet.Attribute("handle").Value)))
                {
                    foreach (XElement port in tagToSet.Elements("ports").Elements("port"))
                    {
                        if (port.Attributes("lsName").Any() && oldLsNames.Contains(port.Attribute("lsName").Value))
                        {
                            port.Attribute("lsName").Value = newLsName;
                            if (tagToSet.Attributes("isSaved").Any())
                                tagToSet.Attribute("isSaved").Value = "false";
                        }
                    }

                    // numchanged counts visited matching records, not changed ports. Example: with
                    // two listed items, the loop stops right after the second matching record.
                    numchanged++;
                }

                if (equipPosNameInfos != null && numchanged == equipPosNameInfos.Count)
                    break;
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Same walk, but each port's lsName is looked up in replaceDict and replaced by the mapped
        /// name, so several lines can be renamed in one pass. Each port is looked up once, so with
        /// A→B and B→C a port on A ends on B, not C.
        /// </summary>
        public static void ChangeLsOnEquipPorts(string pathToDbFile, Dictionary<string, string> replaceDict, List<BaseItemDb> equipPosNameInfos)
        {
            if (equipPosNameInfos != null && equipPosNameInfos.Count == 0)
                return;

            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            int numchanged = 0;
            foreach (XElement tagToSet in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                if (equipPosNameInfos == null || (tagToSet.Attributes("handle").Any() && equipPosNameInfos.IsContainEquip(tagToSet.Attribute("handle").Value)))
                {
                    foreach (XElement port in tagToSet.Elements("ports").Elements("port"))
                    {
                        if (port.Attributes("lsName").Any())
                        {
                            string portLsName = port.Attribute("lsName").Value;
                            if (replaceDict.ContainsKey(portLsName))
                            {
                                port.Attribute("lsName").Value = replaceDict[portLsName];
                                if (tagToSet.Attributes("isSaved").Any())
                                    tagToSet.Attribute("isSaved").Value = "false";
                            }
                        }
                    }

                    numchanged++;
                }

                if (equipPosNameInfos != null && numchanged == equipPosNameInfos.Count)
                    break;
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Inserts the element as the first child of the root named parentTag, in the backup or the
        /// cached document. An element that already has a parent is cloned on insertion, and
        /// nothing checks for an existing record with the same key.
        /// </summary>
        public static void AddXelementToXml(string pathToDbFile, XElement xElement, string parentTag)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            xDoc.Elements(parentTag).First().AddFirst(xElement);

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Each element goes to the top in turn, so the batch ends up reversed: [a,b] is stored as
        /// b, a. AddXElementListToXDoc reverses first to keep list order.
        /// </summary>
        public static void AddXelementsToXml(string pathToDbFile, List<XElement> xElements, string parentTag)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement el in xElements) {
                xDoc.Elements(parentTag).First().AddFirst(el);
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Empties lsName on every port of the listed equipment, except ports whose line is in
        /// exceptLsNames. Each port of a listed record must carry lsName, since its value is either
        /// read for that test or overwritten. countClear lets the scan stop once as many matching
        /// records as handles have been visited.
        /// </summary>
        public static void ClearLsOnPorts(List<string> epuipHandles, string pathToDbFile, List<string> exceptLsNames = null)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            int countClear = 0;
            foreach (XElement tagToSet in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                if (tagToSet.Attributes("handle").Any() && epuipHandles.Contains(tagToSet.Attribute("handle").Value))
                {
                    foreach (XElement port in tagToSet.Elements("ports").Elements("port"))
                    {
                        if (exceptLsNames == null || !exceptLsNames.Contains(port.Attribute("lsName").Value))
                        {
                            port.Attribute("lsName").Value = "";
                            if (tagToSet.Attributes("isSaved").Any())
                                tagToSet.Attribute("isSaved").Value = "false";
                        }
                    }

                    countClear++;
                }

                // With an empty handle list, countClear already equals the count after the first
                // record, so the loop ends at once.
                if (countClear == epuipHandles.Count)
                    break;
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }
        #endregion

        #region copy
        /// <summary>
        /// Копирует элемент в новый объект и сразу в новый файл
        /// </summary>
        public static void CopyItemInDb(string oldHandle, string newHandle, List<KeyValuePair<string, string>> newAttr, string pathToDbFileSourse, string pathToDbFileDestin = "")
        {
            // An empty destination means the copy stays in the same store.
            if (pathToDbFileDestin == "")
                pathToDbFileDestin = pathToDbFileSourse;
            // Both paths are mapped to their backups, so the copy is read from and written to the
            // working files.
            pathToDbFileSourse = CreateBakFileIfNotExist(pathToDbFileSourse);
            pathToDbFileDestin = CreateBakFileIfNotExist(pathToDbFileDestin);

            // GetXElementByKey returns a detached copy, so the attributes set below change only
            // the new record. It throws unless exactly one record has oldHandle.
            XElement itemToCopyXLem = GetXElementByKey(pathToDbFileSourse, new KeyValuePair<string, string>("handle", oldHandle));

            // The new handle, the current drawing's dwgId and isSaved=false are appended last, so
            // they override same-named entries in newAttr. The caller's list is extended in place.
            newAttr.AddRange(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("handle", newHandle),
                                                                        new KeyValuePair<string, string>("dwgId", DwgHelper.GetDwgId("")),
                                                                        new KeyValuePair<string, string>("isSaved", "false")});

            AddAtributesToXelement(itemToCopyXLem, newAttr);
            AddXelementToXml(pathToDbFileDestin, itemToCopyXLem, "EquipmentList");
        }

        /// <summary>
        /// Копирует несколько элементов в новый объект и сразу в новый файл
        /// </summary>
        public static void CopyItemsInDb(List<CopyEqipInfo> copyEquipInfos, string pathToDbFileSourse, string pathToDbFileDestin = "")
        {
            if (pathToDbFileDestin == "")
                pathToDbFileDestin = pathToDbFileSourse;
            pathToDbFileSourse = CreateBakFileIfNotExist(pathToDbFileSourse);
            pathToDbFileDestin = CreateBakFileIfNotExist(pathToDbFileDestin);

            // The drawing id is fetched once for the whole batch.
            string dwgId = DwgHelper.GetDwgId("");
            List<XElement> itemToCopyXLems = new List<XElement>();
            foreach (CopyEqipInfo copDat in copyEquipInfos)
            {
                // Outside memory mode, each lookup reloads the source file, so a batch of n items
                // costs n full reads.
                XElement itemToAddXEl = GetXElementByKey(pathToDbFileSourse, new KeyValuePair<string, string>("handle", copDat.OldHandle));

                copDat.NewAttr.AddRange(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("handle", copDat.NewHandle),
                                                                                   new KeyValuePair<string, string>("dwgId", dwgId),
                                                                                   new KeyValuePair<string, string>("isSaved", "false")});
                AddAtributesToXelement(itemToAddXEl, copDat.NewAttr);

                itemToCopyXLems.Add(itemToAddXEl);
            }

            // AddXelementsToXml inserts each element at the top, so the copies land in reverse
            // order of copyEquipInfos.
            AddXelementsToXml(pathToDbFileDestin, itemToCopyXLems, "EquipmentList");
        }
        #endregion

        /// <summary>
        /// Collects first and changes after the walk, since removing or replacing elements while
        /// enumerating Elements would disturb the walk. Without changeTagList the collected
        /// elements are removed. With it, each is swapped for the first replacement sharing its key
        /// value, and unmatched ones stay. Without watchChildren a record matches by its own key;
        /// with it, a record matches through its CableSegment children, and isRemoveParent chooses
        /// between dropping the record and dropping just those segments.
        /// </summary>
        public static void ChangeXelementsByKey(XDocument xdoc, string key, List<string> keyValues, string parentTag, string tag, bool watchChildren = false, 
                                                bool isRemoveParent = true, List<XElement> changeTagList = null)
        {
            List<XElement> deleteTagList = new List<XElement>();
            foreach (XElement tagElement in xdoc.Descendants(parentTag).Elements(tag))
            {
                if (!watchChildren && tagElement.Attributes(key).Any() && keyValues.Contains(tagElement.Attribute(key).Value))
                    deleteTagList.Add(tagElement);
                else if (watchChildren)
                {
                    List<XElement> needDeleteSegments = tagElement.Elements("CableSegment").Where(cableTag => cableTag.Attributes(key).Any() && keyValues.Contains(cableTag.Attribute(key).Value)).ToList();
                    if (needDeleteSegments.Any())
                    {
                        if (isRemoveParent)
                            deleteTagList.Add(tagElement);
                        else
                            deleteTagList.AddRange(needDeleteSegments);
                    }
                }
            }

            foreach (XElement removeXelement in deleteTagList)
            {
                if (changeTagList == null)
                    removeXelement.Remove();
                else
                {
                    XElement changeElem = changeTagList.FirstOrDefault(x =>
                    {
                        XAttribute attrRemove = removeXelement.Attribute(key);
                        XAttribute attrChange = x.Attribute(key);

                        return attrChange != null && attrRemove != null && attrRemove.Value == attrChange.Value;
                    });

                    if (changeElem != null)
                    {
                        // The used replacement is removed from the list, so each replacement fills
                        // a single slot. A second element with the same key finds no partner and
                        // stays as it is.
                        removeXelement.ReplaceWith(changeElem);
                        changeTagList.Remove(changeElem);
                    }
                }
            }
        }

        #region read ls
        /// <summary>
        /// Чтение одной линии связи из базы
        /// </summary>
        /// <param name="lsName"> Имя ЛС</param>
        /// <param name="isReadSegments"> Нужно ли производить чтение сегментов после чтения линии</param>
        /// <param name="isInitSegments"> Нужно ли конвертировать сегменты из xmlnodes в обьекты</param>
        /// <returns> Возвращает полученную линию</returns>
        public static Ls Read(string lsName, bool isReadSegments = true, bool isInitSegments = true)
        {
            // Streams the line store, backup preferred, and builds the first CommunicLine with
            // this lsName; null when none exists.
            var xmlReader = GenXmlHelper.GetDbXR(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.LsDbFilePath), out bool isUseDbInMemory);
            using (xmlReader)
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "CommunicLine")
                    {
                        string lsNamCurLs = xmlReader.GetAttribute("lsName");

                        if (lsName == lsNamCurLs)
                        {
                            string userLsName = xmlReader.GetAttribute("userLsName");
                            string type = xmlReader.GetAttribute("type");
                            string copyGroupId = xmlReader.GetAttribute("copyGroupId");
                            copyGroupId = copyGroupId ?? string.Empty;
                            string handleMainEqip = xmlReader.GetAttribute("handleMainEqip");
                            handleMainEqip = handleMainEqip ?? string.Empty;
                            string addressReserve = xmlReader.GetAttribute("addressReserve");
                            addressReserve = addressReserve ?? string.Empty;
                            string isPriorUserAtr = xmlReader.GetAttribute("isPriorUserLsName");
                            // bool.Parse throws on an isPriorUserLsName value that is present but
                            // not a boolean; a missing attribute means false.
                            bool isPriorUserLsName = isPriorUserAtr == null ? false : bool.Parse(isPriorUserAtr);
                            List<LsSegment> segments = new List<LsSegment>();

                            if (isReadSegments)
                            {
                                // ReadToDescendant and ReadToNextSibling keep the reader inside
                                // this line, so segments of later lines are not picked up. A line
                                // without segments gives an empty list.
                                if (xmlReader.ReadToDescendant("CableSegment"))
                                {
                                    do
                                    {
                                        string handle = xmlReader.GetAttribute("handle");
                                        string dwgId = xmlReader.GetAttribute("dwgId");
                                        string location = xmlReader.GetAttribute("location");
                                        location = location ?? string.Empty;
                                        int length = 0;
                                        // A missing or unparsable length gives 0.
                                        int.TryParse(xmlReader.GetAttribute("length"), out length);
                                        string id = xmlReader.GetAttribute("id");

                                        segments.Add(new LsSegment(lsName, userLsName, type, handle, id, location, copyGroupId, dwgId, length));
                                    }
                                    while (xmlReader.ReadToNextSibling("CableSegment"));
                                }
                            }

                            // Address-type lines become Als, all others Ls. isInitSegments is
                            // handed to the constructor here, while GetLsList initialises segments
                            // itself in one batch.
                            return type == PositionTypes.ADDRESS ? (Ls)new Als(userLsName, lsName, type, handleMainEqip, copyGroupId, segments, isInitSegments, isPriorUserLsName, addressReserve)
                                                                 : new Ls(userLsName, lsName, type, handleMainEqip, copyGroupId, segments, isInitSegments, isPriorUserLsName, addressReserve);
                        }
                    }
                }
            }

            return null;
        }

        public static List<Ls> GetLsList(List<string> lsNamesList = null, bool isReadSegments = true, bool isInitSegments = true, Delegate del = null, List<string> dwgIds = null)
        {
            // Duplicates are dropped from the requested names, so the count-based early exit below
            // can be reached.
            lsNamesList = lsNamesList != null ? lsNamesList.Distinct().ToList() : null;
            List<Ls> lsList = new List<Ls>();

            string pathToDbFile = GetPathToBakupIfExist(GlobalNames.LsDbFilePath);
            XmlReader xmlReader = GetDbXR(pathToDbFile, out bool isUseDbInMemory);
            using (xmlReader)
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "CommunicLine")
                    {
                        string curLsName = xmlReader.GetAttribute("lsName");

                        if (lsNamesList == null || lsNamesList.Contains(curLsName))
                        {
                            string userLsName = xmlReader.GetAttribute("userLsName");
                            string type = xmlReader.GetAttribute("type");
                            string copyGroupId = xmlReader.GetAttribute("copyGroupId");
                            copyGroupId = copyGroupId ?? string.Empty;
                            string addressReserve = xmlReader.GetAttribute("addressReserve");
                            addressReserve = addressReserve ?? string.Empty;
                            string handleMainEqip = xmlReader.GetAttribute("handleMainEqip");
                            handleMainEqip = handleMainEqip ?? string.Empty;
                            string isPriorUserAtr = xmlReader.GetAttribute("isPriorUserLsName");
                            bool isPriorUserLsName = isPriorUserAtr == null ? false : bool.Parse(isPriorUserAtr);
                            List<LsSegment> lsSegments = new List<LsSegment>();


                            // isCurDwgEqual turns true when any segment of the line lies on one of
                            // dwgIds. With isReadSegments false no segment is read, so a dwgIds
                            // filter then keeps no lines.
                            bool isCurDwgEqual = false;
                            if (isReadSegments)
                            {
                                if (xmlReader.ReadToDescendant("CableSegment"))
                                {
                                    do
                                    {
                                        // Progress gets 0 for each segment read and the line count
                                        // at the end.
                                        del?.DynamicInvoke(0);

                                        string handle = xmlReader.GetAttribute("handle");

                                        string dwgId = xmlReader.GetAttribute("dwgId");
                                        if (dwgIds != null && dwgIds.Contains(dwgId))
                                            isCurDwgEqual = true;

                                        string location = xmlReader.GetAttribute("location");
                                        location = location ?? string.Empty;

                                        int length = 0;
                                        int.TryParse(xmlReader.GetAttribute("length"), out length);

                                        string id = xmlReader.GetAttribute("id");

                                        lsSegments.Add(new LsSegment(curLsName, userLsName, type, handle, id, location, copyGroupId, dwgId, length));
                                    }
                                    while (xmlReader.ReadToNextSibling("CableSegment"));
                                }
                            }

                            // Lines are built with isInitSegments false, because initialisation
                            // runs afterwards for all segments together.
                            if (dwgIds == null | isCurDwgEqual)
                                lsList.Add(type != PositionTypes.ADDRESS ? new Ls(userLsName, curLsName, type, handleMainEqip, copyGroupId, lsSegments, false, isPriorUserLsName, addressReserve)
                                                                             : new Als(userLsName, curLsName, type, handleMainEqip, copyGroupId, lsSegments, false, isPriorUserLsName, addressReserve));

                            // If a requested line is missing from the store or filtered out by
                            // dwgIds, the counts never match and the whole file is read.
                            if (lsNamesList != null && lsNamesList.Count == lsList.Count)
                                break;
                        }
                    }
                }
            }

            if (isInitSegments)
            {
                // All segments are initialised in one call. Afterwards a returned line may hold
                // fewer segments than the store lists, or none.
                AcDbHelper.InitLines(lsList.SelectMany(x => x.Segments));
                lsList.ForEach(x => x.Segments.RemoveAll(y => y._line == null)); // если линия не найдена (удалена), сегмент убираем
            }

            del?.DynamicInvoke(lsList.Count());
            return lsList;
        }

        /// <summary>
        /// Returns the distinct dwgId values of the named line's segments, in first-seen order. The
        /// scan stops at the first CommunicLine with that name, and an absent line or one without
        /// segments gives an empty list.
        /// </summary>
        public static List<string> GetDwgIdList(string pathToDbFile, string lsName)
        {
            List<string> outDwgIdList = new List<string>();

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CommunicLine" && reader.GetAttribute("lsName") == lsName)
                    {
                        if (!reader.ReadToDescendant("CableSegment"))
                            break;

                        do
                        {
                            string dwgId = reader.GetAttribute("dwgId");
                            if (dwgId != null && !outDwgIdList.Contains(dwgId))
                                outDwgIdList.Add(dwgId);

                        }
                        while (reader.ReadToNextSibling("CableSegment"));

                        break;
                    }
                }
            }

            return outDwgIdList;
        }

        public static List<string> GetAllHandlesOnDwg(string pathToDbFile, string dwgIdPrm)
        {
            List<string> handlesList = new List<string>();

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CommunicLine" && reader.ReadToDescendant("CableSegment"))
                    {
                        do
                        {
                        }
                        while (reader.ReadToNextSibling("CableSegment"));
                    }
                }
            }

            return handlesList;
        }

        /// <summary>
        /// Finds the first segment with this handle and returns attrKey, taking the line's value
        /// when the line has the attribute and the segment's own value otherwise. If both lack it,
        /// the search goes on to later segments, and no match gives an empty string.
        /// </summary>
        public static string GetAttrValueByCableHandle(string pathToDbFile, string handle, string attrKey)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);

            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CommunicLine")
                    {
                        string lsName = reader.GetAttribute(attrKey);
                        if (reader.ReadToDescendant("CableSegment"))
                        {
                            do
                            {
                                string curHandle = reader.GetAttribute("handle");
                                if (handle == curHandle)
                                {
                                    if (lsName != null)
                                        return lsName;
                                    else
                                    {
                                        lsName = reader.GetAttribute(attrKey);
                                        if (lsName != null)
                                            return lsName;
                                    }
                                }
                            }
                            while (reader.ReadToNextSibling("CableSegment"));
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns the first matching element itself, still attached to xmlDocSourse, so edits to
        /// it change that document; null when none matches. Elements without the key attribute are
        /// skipped.
        /// </summary>
        public static XElement GetXElementByAttrKey(XDocument xmlDocSourse, KeyValuePair<string, string> keyAttr, string parentTag, string tag)
        {
            return xmlDocSourse.Descendants(parentTag).Elements(tag).FirstOrDefault(x =>
            {
                XAttribute attr = x.Attribute(keyAttr.Key);
                return attr != null && attr.Value == keyAttr.Value;
            });
        }

        /// <summary>
        /// Uses the same all-pairs matching as GetValueListByKey but returns the elements
        /// themselves, still attached to the source. With isJustExist, a segment-level pair passes
        /// when any segment merely has the attribute, whatever its value. A line-level attribute
        /// still needs the exact value.
        /// </summary>
        public static List<XElement> GetXElementListByAttrKeys(XDocument xmlDocSourse, List<KeyValuePair<string, string>> keyAttrList, string parentTag, string tag, bool watchChildren = false, bool isJustExist = false)
        {
            List<XElement> outXel = new List<XElement>();
            foreach (XElement tagElement in xmlDocSourse.Descendants(parentTag).Elements(tag))
            {
                int numberMatch = 0;
                foreach (KeyValuePair<string, string> keyAttr in keyAttrList)
                {
                    if (tagElement.Attributes(keyAttr.Key).Any() && tagElement.Attribute(keyAttr.Key).Value == keyAttr.Value)
                        numberMatch++;
                    else if (watchChildren && tagElement.Elements("CableSegment").Any(cableTag => cableTag.Attributes(keyAttr.Key).Any() && (isJustExist || cableTag.Attribute(keyAttr.Key).Value == keyAttr.Value)))
                        numberMatch++;
                    else
                        break;
                }

                if (numberMatch == keyAttrList.Count)
                    outXel.Add(tagElement);
            }

            return outXel;
        }

        /// <summary>
        /// Returns (handle, dwgId) pairs for the segments of the first line with this lsName,
        /// skipping handles listed in exceptHandleList. An absent line and a line without segments
        /// both give an empty list.
        /// </summary>
        public static List<KeyValuePair<string, string>> GetHandlersSegmentLs(string pathToDbFile, string lsName, List<string> exceptHandleList = null)
        {
            List<KeyValuePair<string, string>> outSegmentsHandlers = new List<KeyValuePair<string, string>>();

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CommunicLine")
                    {
                        string lsNameAttr = reader.GetAttribute("lsName");
                        if (lsNameAttr != null && lsNameAttr == lsName)
                        {
                            if (reader.ReadToDescendant("CableSegment"))
                            {
                                do
                                {
                                    string handle = reader.GetAttribute("handle");
                                    if (exceptHandleList == null || !exceptHandleList.Contains(handle))
                                    {
                                        string dwgId = reader.GetAttribute("dwgId");
                                        outSegmentsHandlers.Add(new KeyValuePair<string, string>(handle, dwgId));
                                    }
                                }
                                while (reader.ReadToNextSibling("CableSegment"));
                            }

                            return outSegmentsHandlers;
                        }
                    }
                }
            }

            return new List<KeyValuePair<string, string>>();
        }

        /// <summary>
        /// Returns a minimal segment for the first CableSegment with this handle in any line. Names
        /// and type come from the parent line, and id and dwgId from the segment, while location
        /// and copy group are empty and length is 0.
        /// </summary>
        public static LsSegment GetLsSegmByCableHandle(string pathToDbFile, string handle)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CommunicLine")
                    {
                        string lsName = reader.GetAttribute("lsName");
                        string userLsName = reader.GetAttribute("userLsName");
                        string type = reader.GetAttribute("type");

                        if (reader.ReadToDescendant("CableSegment"))
                        {
                            do
                            {
                                if (reader.GetAttribute("handle") == handle)
                                {
                                    string dwgId = reader.GetAttribute("dwgId");
                                    string id = reader.GetAttribute("id");
                                    return new LsSegment(lsName, userLsName, type, handle, id, "", "", dwgId, 0);
                                }
                            }
                            while (reader.ReadToNextSibling("CableSegment"));
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scans every line's segments once and keeps those whose handle is in handles. Lengths are
        /// 0, and a handle that appears in two lines yields two segments.
        /// </summary>
        public static List<LsSegment> GetLsSegmsByCableHandles(string pathToDbFile, List<string> handles)
        {
            List<LsSegment> outSegmentsHandlers = new List<LsSegment>();

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Element && reader.Name == "CommunicLine")
                    {
                        string lsName = reader.GetAttribute("lsName");
                        string userLsName = reader.GetAttribute("userLsName");
                        string type = reader.GetAttribute("type");
                        string copyGroupId = reader.GetAttribute("copyGroupId");
                        copyGroupId = copyGroupId ?? string.Empty;

                        if (reader.ReadToDescendant("CableSegment"))
                        {
                            do
                            {
                                string handle = reader.GetAttribute("handle");
                                string dwgId = reader.GetAttribute("dwgId");
                                string location = reader.GetAttribute("location");
                                location = location ?? string.Empty;

                                if (handles.Contains(handle))
                                {
                                    string id = reader.GetAttribute("id");
                                    outSegmentsHandlers.Add(new LsSegment(lsName, userLsName, type, handle, id, location, copyGroupId, dwgId, 0));
                                }
                            }
                            while (reader.ReadToNextSibling("CableSegment"));
                        }
                    }
                }
            }

            // Orders results by position in handles, so [h2,h1] returns h2's segment first.
            // OrderBy is stable, so segments sharing a handle keep document order.
            return outSegmentsHandlers.OrderBy(x => handles.IndexOf(x.Handle)).ToList();
        }
        #endregion

        #region add ls
        /// <summary>
        /// Добавить новую информацию по параметрам ЛС
        /// </summary>
        /// <param name="lsName"> Имя ЛС у которой необходимо изменить параметры</param>
        /// <param name="lsParams"> Параметы линии связи [ключ имя, значение]</param>
        /// <param name="segmentHandler"> Идентификатор кабеля для изменения</param>
        /// <param name="segmentParams"> Параметы кабеля [ключ имя, значение]</param>
        public static void AddSegment(string lsName, List<KeyValuePair<string, string>> lsParams,
                                      string segmentHandler, List<KeyValuePair<string, string>> segmentParams)
        {
            // Works on the backup or cached document. lsParams and segmentParams are caller lists
            // and are changed in place.
            string pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(GlobalNames.LsDbFilePath);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);


            // lsName goes first and isSaved=false last, so a caller's isSaved entry is overridden.
            // The segment handle goes first, so a handle entry passed in segmentParams overrides
            // it.
            lsParams.Insert(0, new KeyValuePair<string, string>("lsName", lsName));
            lsParams.Add(new KeyValuePair<string, string>("isSaved", "false"));
            segmentParams.Insert(0, new KeyValuePair<string, string>("handle", segmentHandler));

            XElement xElem = GetXElementByAttrKey(xDoc, new KeyValuePair<string, string>("lsName", lsName), "CommunicLines", "CommunicLine");
            // A new line gets an empty handleMainEqip and, when a segment handle is given, its
            // first segment; the line is inserted at the top of the root.
            if (xElem == null) // не был найден такой ЛС - нужно создавать
            {
                lsParams.Add(new KeyValuePair<string, string>("handleMainEqip", string.Empty));
                xElem = new XElement("CommunicLine");

                if (segmentHandler != string.Empty)
                {
                    XElement segmXelem = new XElement("CableSegment");
                    AddAtributesToXelement(segmXelem, segmentParams);
                    xElem.Add(segmXelem);
                }

                AddAtributesToXelement(xElem, lsParams);
                xDoc.Elements("CommunicLines").First().AddFirst(xElem);
            }
            else // ЛС была найдена - нужно проверить есть ли она или если нет обновить параметры
            {
                // With an existing line and no segment handle there is nothing to add. The method
                // returns without applying lsParams and without saving.
                if (segmentHandler == string.Empty)
                    return;

                bool isfoundEquipt = false;
                XElement xSegElem = null;
                // Every child of the line is tested, so each child must carry handle.
                foreach (XElement element in xElem.Elements())
                {
                    if (element.Attribute("handle").Value == segmentHandler)
                    {
                        isfoundEquipt = true;
                        xSegElem = element;
                        break;
                    }
                }

                // An existing segment has its attributes updated in place; a new segment is
                // appended at the end of the line.
                if (isfoundEquipt)
                    AddAtributesToXelement(xSegElem, segmentParams); //если есть обновляем информацию
                else
                {
                    XElement segmXelem = new XElement("CableSegment");
                    AddAtributesToXelement(segmXelem, segmentParams);
                    xElem.Add(segmXelem);

                    // For a new segment, the handle is recorded in
                    // UndoHelper.CurrentDwgUndoBlockInfos when the current drawing already has an
                    // entry there, and a null entry is replaced by a new DwgUndoBlockInfo.
                    // Drawings without an entry are not tracked.
                    string dwgid = DwgHelper.GetDwgId("");
                    if (UndoHelper.CurrentDwgUndoBlockInfos.ContainsKey(dwgid))
                    {
                        var curDwgInfo = UndoHelper.CurrentDwgUndoBlockInfos[dwgid] == null 
                                    ? new DwgUndoBlockInfo(dwgid, null) : UndoHelper.CurrentDwgUndoBlockInfos[dwgid];
                        curDwgInfo.HandlesCables.Add(segmentHandler);

                        UndoHelper.CurrentDwgUndoBlockInfos[dwgid] = curDwgInfo;
                    }
                }

                // The line's parameters, isSaved=false included, are applied whether the segment
                // was new or updated.
                AddAtributesToXelement(xElem, lsParams);
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Добавить линии в базу в начало файла
        /// </summary>
        /// <param name="lsList"> Список добавляемых линий</param>
        public static void AppendToDb(List<Ls> lsList)
        {
            // Merges lines into the store. An existing line with a listed name gets the segments
            // of the first Ls with that name appended, isSaved set to false and copyGroupId
            // removed. Names not found are added as new elements at the top. Empty input returns
            // after the backup is ensured but before the document is read.
            string pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(GlobalNames.LsDbFilePath);

            List<string> lsNamesList = lsList.Select(x => x.Name).Distinct().ToList();
            if (lsNamesList.Any())
            {
                XDocument xdoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

                foreach (XElement tagLs in xdoc.Descendants("CommunicLines").Elements("CommunicLine"))
                {
                    // Every CommunicLine must carry lsName, or Value throws.
                    var curLsName = tagLs.Attribute("lsName").Value;
                    if (lsNamesList.Contains(curLsName))
                    {
                        foreach (LsSegment seg in lsList.First(x => x.Name == curLsName).Segments)
                            tagLs.Add(seg.ToXelement());

                        // SetAttributeValue turns the bool into "false", and the null below
                        // removes copyGroupId.
                        tagLs.SetAttributeValue("isSaved", false);
                        tagLs.SetAttributeValue("copyGroupId", null);
                        // Removing the name marks it as handled, so the names left after the loop
                        // are the lines to create. If the store holds the same name twice, only
                        // the first element gets the segments.
                        lsNamesList.Remove(curLsName);
                    }
                }

                foreach (string lsName in lsNamesList)
                {
                    var xElement = lsList.First(x => x.Name == lsName).ToXelement();
                    xElement.SetAttributeValue("isSaved", false);
                    xdoc.Elements("CommunicLines").First().AddFirst(xElement);
                }

                if (!isUseDbInMemory)
                    xdoc.Save(pathToDbFile);
            }
        }
        #endregion

        /// <summary>
        /// For the first record with this handle, each port whose name is a key of portLsInfo and
        /// which already has lsName gets the mapped line name. The loop stops after that record
        /// even when no port matched.
        /// </summary>
        public static void SetLsOnPort(Dictionary<string, string> portLsInfo, string pathToDbFile, string handle, bool isRepeate = true)
        {
            pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement tagEquip in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                if (tagEquip.Attributes("handle").Any() && tagEquip.Attributes("handle").First().Value == handle)
                {
                    foreach (XElement tagPort in tagEquip.Elements("ports").Elements("port"))
                        if (tagPort.Attributes("lsName").Any() && tagPort.Attributes("name").Any() && portLsInfo.ContainsKey(tagPort.Attribute("name").Value))
                        {
                            tagPort.Attribute("lsName").Value = portLsInfo[tagPort.Attribute("name").Value];
                            if (tagEquip.Attributes("isSaved").Any())
                                tagEquip.Attribute("isSaved").Value = "false";
                        }

                    break;
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Добавляет аттрибут userLsName ко всем линиям в файле
        /// </summary>
        public static void AddUserLsNameToAll(string pathToDbFile)
        {
            // Lines missing userLsName get one from Ls.GetFreeName, based on their type and
            // lsName, and are flagged unsaved. Each such line must carry lsName and type.
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (!elem.Attributes("userLsName").Any())
                {
                    string lsName = elem.Attribute("lsName").Value;
                    string usrLsName = Ls.GetFreeName(elem.Attribute("type").Value, null, lsName, true);
                    AddAtributesToXelement(elem, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("userLsName", usrLsName),
                                                                                          new KeyValuePair<string, string>("isSaved", "false") });
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Drops handleMainEqip from every line whose lower-cased type is not "address" and flags
        /// each such line unsaved; address lines keep their main equipment.
        /// </summary>
        public static void RemoveLsMainInfo(string pathToDbFile)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attribute("type").Value.ToLower() != "address")
                    AddAtributesToXelement(elem, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("handleMainEqip", null),
                                                                                            new KeyValuePair<string, string>("isSaved", "false") });
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Временно нужна для устранения ошибок в данных (человеческий фактор). 
        /// Очищает аттрибут CabLen у всех кабилей чтобы он пересчитался автоматически
        /// </summary>
        public static void ClearCabLen(string pathToDbFile)
        {
            // Every line's segments are reset; lines are not flagged isSaved=false here.
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                // Each segment must already have a length attribute, since its value is
                // overwritten rather than set. 0 is also what Read and GetLsList fall back to for
                // a missing or bad length.
                foreach (XElement cabl in elem.Elements("CableSegment"))
                    cabl.Attribute("length").Value = "0";

            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Исправляет нечисловые id сегментов кабелей, подставляя id предыдущего сегмента линии
        /// </summary>
        /// <returns>Количество исправленных сегментов</returns>
        public static int RepairCabId(string pathToDbFile)
        {
            int numBugCab = 0;
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                // numSeg carries the last valid id within one line and restarts at 0 for each
                // line. Example: ids 3, "x", 5 become 3, 3, 5, and a bad first id becomes 0.
                int numSeg = 0;
                foreach (XElement cabl in elem.Elements("CableSegment"))
                {
                    string idCurCablstr = cabl.Attribute("id").Value;

                    int idCurCab = 0;
                    if (int.TryParse(idCurCablstr, out idCurCab))
                        numSeg = idCurCab;
                    else
                    {
                        numBugCab++;
                        // Only lines with a repaired id are flagged unsaved, and the file is
                        // written only when at least one id was repaired.
                        elem.SetAttributeValue("isSaved", false);
                        cabl.SetAttributeValue("id", numSeg);
                    }

                }
            }

            if (numBugCab > 0 && !isUseDbInMemory)
                xDoc.Save(pathToDbFile);

            return numBugCab;
        }

        /// <summary>
        /// If the equipment with this handle drives lsType (listed in its ";"-separated masterLsTypes), records
        /// it as the line's main equipment. A missing line is created and appended at the end.
        /// </summary>
        public static void SetHandleMainEquip(string pathToEquipDbFile, string pathToLsDbFile, string equipHandle, string lsType, string lsName)
        {
            // The equipment store is only read, so it resolves through GetPathToBakupIfExist. The
            // line store is written, so it goes through CreateBakFileIfNotExist.
            pathToEquipDbFile = GetPathToBakupIfExist(pathToEquipDbFile);
            pathToLsDbFile = CreateBakFileIfNotExist(pathToLsDbFile);
            XDocument xDoc = GetDbXD(pathToEquipDbFile, out bool isUseDbInMemory, false);
            foreach (XElement tagEquip in xDoc.Descendants("EquipmentList").Elements("Equipment")) // Ищем по всем оборудованиям - считаем что оборудования на одном подтипе системы (одной линии) быть не могут
            {
                if (tagEquip.Attributes("handle").Any() && tagEquip.Attributes("handle").First().Value == equipHandle &&
                    tagEquip.Attributes("masterLsTypes").Any() && tagEquip.Attributes("masterLsTypes").First().Value.Split(new[] { ';' }).Contains(lsType)) // мы нашли оборудования которое ведет систему
                {
                    // isUseDbInMemory is overwritten with the line store's flag, the one that
                    // decides the save below.
                    XDocument xDocLs = GetDbXD(pathToLsDbFile, out isUseDbInMemory, false);

                    bool isLsFounded = false;
                    foreach (XElement elem in xDocLs.Descendants("CommunicLines").Elements("CommunicLine"))
                    {
                        if (elem.Attributes("lsName").Any() && elem.Attribute("lsName").Value == lsName)
                        {
                            isLsFounded = true;

                            // An existing line without a handleMainEqip attribute is left
                            // unchanged, because the attribute is only overwritten, never added.
                            if (!elem.Attributes("handleMainEqip").Any())
                                break;

                            elem.Attribute("handleMainEqip").Value = equipHandle;
                            if (elem.Attributes("isSaved").Any())
                                elem.Attribute("isSaved").Value = "false";

                            break;
                        }
                    }

                    if (!isLsFounded)
                    {
                        XElement xElem = new XElement("CommunicLine");
                        AddAtributesToXelement(xElem, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("lsName", lsName),
                                                                                                    new KeyValuePair<string, string>("type", lsType),
                                                                                                    new KeyValuePair<string, string>("handleMainEqip", equipHandle),
                                                                                                    new KeyValuePair<string, string>("isSaved", "false")});

                        xDocLs.Elements("CommunicLines").First().Add(xElem);
                    }

                    // When the equipment record is missing or does not list lsType, the line store
                    // is never opened.
                    if (!isUseDbInMemory)
                        xDocLs.Save(pathToLsDbFile);

                    break;
                }
            }
        }

        /// <summary>
        /// Удаляет ЛС из файла
        /// </summary>
        /// <param name="lsName"> Имя ЛС для удаления</param>
        public static void DeleteLsFromDb(string pathToDbFile, string lsName)
        {
            // Saves inside the loop, right after a removal; with no match the file is not written.
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attributes("lsName").Any() && elem.Attribute("lsName").Value == lsName)
                {
                    elem.Remove();

                    if (!isUseDbInMemory)
                        xDoc.Save(pathToDbFile);
                }
            }
        }

        /// <summary>
        /// Удаляет из файла ЛС без сегментов
        /// </summary>
        public static void DeleteEmptyLs(string pathToDbFile)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            // The lines are copied into a list first, so removing them does not affect the loop. A
            // line with no CableSegment children is removed even if it has other children.
            var tagLsList = xDoc.Descendants("CommunicLines").Elements("CommunicLine").ToList();
            int lsCount = tagLsList.Count();
            for (int i = 0; i < lsCount; i++)
            {
                if (!tagLsList.ElementAt(i).Elements("CableSegment").Any())
                    tagLsList.ElementAt(i).Remove();
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Replaces one segment of the named line with a copy for each new handle. Each copy keeps
        /// every attribute of the original except handle and is appended at the end of the line,
        /// and then the original is removed. An empty cablePartHandles removes the segment without
        /// replacement, and nothing is saved when the line or segment is not found.
        /// </summary>
        public static void SplitCable(string pathToDbFile, string lsName, string cableForSplitHandle, List<string> cablePartHandles)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attributes("lsName").Any() && elem.Attribute("lsName").Value == lsName)
                {
                    foreach (var cablSeg in elem.Elements("CableSegment"))
                    {
                        if (cablSeg.Attributes("handle").Any() && cablSeg.Attribute("handle").Value == cableForSplitHandle)
                        {
                            foreach (string handle in cablePartHandles)
                            {
                                // Parsing the element's text produces an independent deep copy,
                                // child elements included.
                                XElement newElem = XElement.Parse(cablSeg.ToString());
                                if (newElem.Attributes("handle").Any())
                                    newElem.Attribute("handle").Value = handle;
                                elem.Add(newElem);
                            }

                            if (elem.Attributes("isSaved").Any())
                                elem.Attribute("isSaved").Value = "false";
                            cablSeg.Remove();

                            if (!isUseDbInMemory)
                                xDoc.Save(pathToDbFile);

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the listed segments of oldLsName into a new line named newLsName, appended at the
        /// end of the root. The new line copies the old line's type and copyGroupId, gets a fresh
        /// userLsName from Ls.GetFreeName and an empty handleMainEqip. An empty handle list returns
        /// before any file access.
        /// </summary>
        public static void MergeLs(string pathToDbFile, string oldLsName, string newLsName, List<string> handleList)
        {
            if (handleList.Count == 0)
                return;

            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            List<XElement> segmentList = new List<XElement>();
            string lsType = string.Empty;
            string copyId = string.Empty;
            // Only the first line named oldLsName supplies type and segments. If none exists,
            // lsType stays empty and the new line has no segments.
            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attributes("lsName").Any() && elem.Attributes("lsName").First().Value == oldLsName)
                {
                    lsType = elem.Attribute("type").Value;
                    if (elem.Attributes("copyGroupId").Any())
                        copyId = elem.Attribute("copyGroupId").Value;

                    foreach (var cablSeg in elem.Elements("CableSegment"))
                    {
                        if (cablSeg.Attributes("handle").Any() && handleList.Contains(cablSeg.Attribute("handle").Value))
                            segmentList.Add(cablSeg);
                    }

                    break;
                }
            }

            XElement itemToAddXEl = new XElement("CommunicLine");
            itemToAddXEl.SetAttributeValue("lsName", newLsName);
            itemToAddXEl.SetAttributeValue("userLsName", Ls.GetFreeName(lsType, null, "", true));
            itemToAddXEl.SetAttributeValue("type", lsType);
            itemToAddXEl.SetAttributeValue("handleMainEqip", "");
            itemToAddXEl.SetAttributeValue("isSaved", "false");
            itemToAddXEl.SetAttributeValue("copyGroupId", copyId != string.Empty ? copyId : null);
            // new XElement(segment) copies each segment, since the originals are still attached
            // and are removed from the old line below.
            foreach (var segment in segmentList)
                itemToAddXEl.Add(new XElement(segment));

            // xDoc.Element("CommunicLines") is the root itself, and the new line goes last.
            xDoc.Element("CommunicLines").Add(itemToAddXEl);

            // Removal matches on lsName and handle, so it covers every line named oldLsName, not
            // only the first. The old line stays even if it is now empty.
            xDoc.Element("CommunicLines").Elements("CommunicLine").Where(x => (string)x.Attribute("lsName") == oldLsName).Elements("CableSegment").Where(x => handleList.Contains((string)x.Attribute("handle"))).Remove();

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Removes the first segment with segmHandle found in a line named lsName, flags that line
        /// unsaved, saves and returns. Nothing is written when no such segment exists.
        /// </summary>
        public static void DeleteSegmemntLsDb(string pathToDbFile, string lsName, string segmHandle)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attributes("lsName").Any() && elem.Attributes("lsName").First().Value == lsName)
                {
                    foreach (XElement cablSeg in elem.Elements("CableSegment"))
                    {
                        if (cablSeg.Attributes("handle").Any() && cablSeg.Attributes("handle").First().Value == segmHandle)
                        {
                            if (elem.Attributes("isSaved").Any())
                                elem.Attribute("isSaved").Value = "false";
                            cablSeg.Remove();

                            if (!isUseDbInMemory)
                                xDoc.Save(pathToDbFile);

                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets userLsName on the first line named lsName and, when idSegmDescr is not blank,
        /// writes it as the id of every segment that has an id. Each line tested must carry lsName,
        /// and the matching one must also carry userLsName and isSaved, since their values are
        /// assigned directly.
        /// </summary>
        public static void SetLsInfoByLsName(string pathToDbFile, string lsName, string userLsName, string idSegmDescr)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attribute("lsName").Value == lsName)
                {
                    elem.Attribute("userLsName").Value = userLsName;

                    if (idSegmDescr.Trim() != string.Empty)
                    {
                        foreach (var segment in elem.Elements("CableSegment"))
                        {
                            if (segment.Attributes("id").Any())
                                segment.Attribute("id").Value = idSegmDescr;
                        }
                    }

                    elem.Attribute("isSaved").Value = "false";

                    if (!isUseDbInMemory)
                        xDoc.Save(pathToDbFile);

                    break;
                }
            }
        }

        /// <summary>
        /// Sets one attribute on the segment with segmentHandle inside the first line named lsName.
        /// Without isCreateIfNotExist a missing attribute leaves everything untouched and nothing
        /// is saved. The break after the segment loop keeps later lines with the same name out of
        /// the search.
        /// </summary>
        public static void SetSegmentAttr(string pathToDbFile, string lsName, string segmentHandle, KeyValuePair<string, string> keyValueAttr, bool isCreateIfNotExist = false)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (elem.Attribute("lsName").Value == lsName)
                {
                    foreach (var segment in elem.Elements("CableSegment"))
                    {
                        if (segment.Attribute("handle").Value == segmentHandle)
                        {
                            if (isCreateIfNotExist || segment.Attributes(keyValueAttr.Key).Any())
                            {
                                segment.SetAttributeValue(keyValueAttr.Key, keyValueAttr.Value);
                                elem.Attribute("isSaved").Value = "false";

                                if (!isUseDbInMemory)
                                    xDoc.Save(pathToDbFile);

                                return;
                            }
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// handleKeyValue maps a segment handle to the single attribute pair to set on that
        /// segment. A null lsName searches all lines, while a given name stops after the first line
        /// with that name. Outside memory mode the file is written even when nothing matched.
        /// </summary>
        public static void SetSegmentsAttrByKeys(string pathToDbFile, string lsName, Dictionary<string, KeyValuePair<string, string>> handleKeyValue, bool isCreateIfNotExist = false)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement elem in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (lsName == null || elem.Attribute("lsName").Value == lsName)
                {
                    foreach (var segment in elem.Elements("CableSegment"))
                    {
                        string segmHandle = segment.Attribute("handle").Value;
                        if (handleKeyValue.ContainsKey(segmHandle))
                        {
                            if (isCreateIfNotExist || segment.Attributes(handleKeyValue[segmHandle].Key).Any())
                            {
                                segment.SetAttributeValue(handleKeyValue[segmHandle].Key, handleKeyValue[segmHandle].Value);

                                elem.SetAttributeValue("isSaved", "false");
                            }
                        }
                    }

                    if (lsName != null)
                        break;
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }
        #region cable ls
        /// <summary>
        /// Reads the cable library straight from disk, without backup or cache, and builds one
        /// Cable per element that has an id. Each such element must carry the nine other attributes
        /// read below, and the units are passed as the literal "м".
        /// </summary>
        public static List<Cable> GetCablesLibrary()
        {
            List<Cable> retVal = new List<Cable>();

            string pathToDbFile = GlobalNames.CablesLibFilePath;
            XDocument xDoc = XDocument.Load(pathToDbFile);

            foreach (XElement tagCable in xDoc.Descendants("Cables").Elements("Cable"))
            {
                if (tagCable.Attributes("id").Any())
                {
                    string id = tagCable.Attribute("id").Value;
                    string name = tagCable.Attribute("name").Value;
                    string brand = tagCable.Attribute("brand").Value;
                    string manufacter = tagCable.Attribute("manufacturer").Value;
                    string cabCnt = tagCable.Attribute("coresCount").Value;
                    string grpCnt = tagCable.Attribute("groupCount").Value;
                    string crSecCore = tagCable.Attribute("crossSectionCore").Value;
                    string crSecCab = tagCable.Attribute("crossSectionCable").Value;
                    string standart = tagCable.Attribute("standard").Value;
                    string article = tagCable.Attribute("article").Value;

                    retVal.Add(new Cable(id, name, brand, manufacter, standart, article, grpCnt, cabCnt, crSecCore, crSecCab, "м", ""));
                }
            }

            return retVal;
        }

        /// <summary>
        /// Same construction for the first cable whose id matches; null when none does.
        /// </summary>
        public static Cable GetCableById(string dbFilePath, string cabId)
        {
            XDocument xDoc = XDocument.Load(dbFilePath);

            foreach (XElement tagCable in xDoc.Descendants("Cables").Elements("Cable"))
            {
                if (tagCable.Attributes("id").Any())
                {
                    string id = tagCable.Attribute("id").Value;

                    if (id == cabId)
                    {
                        string name = tagCable.Attribute("name").Value;
                        string brand = tagCable.Attribute("brand").Value;
                        string manufacter = tagCable.Attribute("manufacturer").Value;
                        string cabCnt = tagCable.Attribute("coresCount").Value;
                        string grpCnt = tagCable.Attribute("groupCount").Value;
                        string crSecCore = tagCable.Attribute("crossSectionCore").Value;
                        string crSecCab = tagCable.Attribute("crossSectionCable").Value;
                        string standart = tagCable.Attribute("standard").Value;
                        string article = tagCable.Attribute("article").Value;

                        return new Cable(id, name, brand, manufacter, standart, article, grpCnt, cabCnt, crSecCore, crSecCab, "м", "");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Adds the cable at the top while keeping the id "0" element first. That element is
        /// fetched, every id "0" element is removed, the new cable is inserted first, and the
        /// fetched element is put back ahead of it. The file is loaded and saved directly, without
        /// backup or cache.
        /// </summary>
        public static void AddCableToDb(string dbFilePath, Cable cable)
        {
            XDocument xDoc = XDocument.Load(dbFilePath);

            XElement xElem = new XElement("Cable");
            XElement dafCable = GetXElementByAttrKey(xDoc, new KeyValuePair<string, string>("id", "0"), "Cables", "Cable");

            ChangeXelementsByKey(xDoc, "id", new List<string> { "0" }, "Cables", "Cable");
            AddAtributesToXelement(xElem, new List<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string, string>("id", cable.Id),
                new KeyValuePair<string, string>("name", cable.Name),
                new KeyValuePair<string, string>("brand", cable.Brand),
                new KeyValuePair<string, string>("standard", cable.Standard),
                new KeyValuePair<string, string>("article", cable.Article),
                new KeyValuePair<string, string>("manufacturer", cable.Manufacturer),
                new KeyValuePair<string, string>("units", cable.Units),
                new KeyValuePair<string, string>("weight", cable.Weight),
                new KeyValuePair<string, string>("groupCount", cable.GroupCnt),
                new KeyValuePair<string, string>("coresCount", cable.CoresCount),
                new KeyValuePair<string, string>("crossSectionCore", cable.CrossSectionCore),
                new KeyValuePair<string, string>("crossSectionCable", cable.CrossSectionCable),
            });

            xDoc.Elements("Cables").First().AddFirst(xElem);
            // dafCable was detached by the removal above, so AddFirst puts that same element back
            // in front of the new cable.
            xDoc.Elements("Cables").First().AddFirst(dafCable);

            xDoc.Save(dbFilePath);
        }
        #endregion

        /// <summary>
        /// Merges lsSlave into lsMaster. Ports pointing at the slave line are first repointed to
        /// the master across all equipment. The slave element is then removed from the line store
        /// and its segments appended to the master element, whose attributes are reconciled below.
        /// </summary>
        public static void Join(Ls lsMaster, Ls lsSlave, Line drawingLine, string dwgId)
        {
            string pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(GlobalNames.LsDbFilePath);

            // The port rename runs as its own load and save on the equipment store before the line
            // store is opened.
            GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, lsMaster.Name, lsSlave.Name, null);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            List<XElement> segments = new List<XElement>();
            foreach (XElement lsEl in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (lsEl.Attribute("lsName").Value == lsSlave.Name)
                {
                    // Segments are collected before the slave element is removed. They stay
                    // attached to the detached slave, so adding them to the master clones them.
                    segments.AddRange(lsEl.Elements("CableSegment"));
                    lsEl.Remove();
                    break;
                }
            }

            foreach (XElement lsEl in xDoc.Descendants("CommunicLines").Elements("CommunicLine"))
            {
                if (lsEl.Attribute("lsName").Value == lsMaster.Name)
                {
                    foreach (XElement segment in segments)
                        lsEl.Add(segment);

                    // The master inherits the slave's main equipment only when it has none.
                    if (lsSlave.MainHandle != string.Empty && lsMaster.MainHandle == string.Empty)
                        lsEl.SetAttributeValue("handleMainEqip", lsSlave.MainHandle);

                    // Name rules, skipped when the master is an address line that already has main
                    // equipment. An address master takes the slave's name when the slave has main
                    // equipment. Otherwise a slave with a user-chosen name wins over a master
                    // without one. With equal priority, a slave that has segments wins when
                    // LastNum of its name is smaller than the master's. The lsMaster object is
                    // updated along with the element.
                    if (!(lsMaster.MainHandle != string.Empty && lsMaster.Type == PositionTypes.ADDRESS))
                    {
                        if (lsSlave.MainHandle != string.Empty && lsMaster.Type == PositionTypes.ADDRESS)
                        {
                            lsMaster.UserName = lsSlave.UserName;
                            lsEl.SetAttributeValue("userLsName", lsSlave.UserName);
                        }
                        else if (lsSlave.IsPriorUserLsName && !lsMaster.IsPriorUserLsName)
                        {
                            lsMaster.UserName = lsSlave.UserName;
                            lsEl.SetAttributeValue("userLsName", lsSlave.UserName);
                        }
                        else if (lsMaster.IsPriorUserLsName == lsSlave.IsPriorUserLsName)
                        {
                            if (lsSlave.Segments.Any())
                            {
                                int? sl = lsSlave.UserName.LastNum();
                                int? sM = lsMaster.UserName.LastNum();
                                if (sl != null && sM != null && sl < sM)
                                {
                                    lsMaster.UserName = lsSlave.UserName;
                                    lsEl.SetAttributeValue("userLsName", lsSlave.UserName);
                                }
                            }
                        }
                    }

                    // copyGroupId is taken from the slave only when the master has none.
                    if (lsMaster.CopyGroupId == string.Empty && lsSlave.CopyGroupId != string.Empty)
                    {
                        lsEl.SetAttributeValue("copyGroupId", lsSlave.CopyGroupId);
                    }
                    // isSaved is set to false only on lines that already carry the flag.
                    if (lsEl.Attributes("isSaved").Any())
                        lsEl.SetAttributeValue("isSaved", "false");
                    break;
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Replaces every '_' with '-' in ugoName across all equipment and flags the changed
        /// records unsaved. Example: "a_b_c" becomes "a-b-c". Outside memory mode the file is saved
        /// even when nothing changed.
        /// </summary>
        public static void UpdateUgoNames(string pathToDbFile)
        {
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement equip in xDoc.Descendants("EquipmentList").Elements("Equipment"))
            {
                var ugoNameAttr = equip.Attribute("ugoName");
                if (ugoNameAttr != null)
                {
                    string ugoOld = ugoNameAttr.Value;
                    if (ugoOld.Contains('_'))
                    {
                        equip.SetAttributeValue("ugoName", ugoOld.Replace('_', '-'));
                        equip.SetAttributeValue("isSaved", "false");
                    }
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Добавляет аттрибут attrToSet к элементам, найденным по значению аттрибута attrKey
        /// </summary>
        public static void AddAttrsByKey(string pathToDbFile, Dictionary<string, string> dataDictionary,
                                             string attrKey,
                                             string attrToSet,
                                             string parentTag = "EquipmentList",
                                             string tag = "Equipment",
                                             bool rewriteIfAttrExist = false)
        {
            // Each record whose attrKey value is a key of dataDictionary gets attrToSet set to the
            // mapped value, unless it already has attrToSet and rewriteIfAttrExist is false. An
            // empty map returns before any backup is made, and the file is written only when a
            // record changed.
            if (!dataDictionary.Any())
                return;

            bool isChange = false;
            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement tagGroup in xDoc.Descendants(parentTag).Elements(tag))
            {
                if (tagGroup.Attributes(attrKey).Any())
                {
                    string attrKeyValue = tagGroup.Attribute(attrKey).Value;
                    if (dataDictionary.ContainsKey(attrKeyValue))
                    {
                        if (rewriteIfAttrExist || !tagGroup.Attributes(attrToSet).Any())
                        {
                            isChange = true;
                            AddAtributesToXelement(tagGroup, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>(attrToSet, dataDictionary[attrKeyValue]),
                                                                                                        new KeyValuePair<string, string>("isSaved", "false") });
                        }
                    }
                }
            }

            if (isChange && !isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }
        #region box
        public static string AddNewBoxToDb(string boxHandle, string pathToDbFile)
        {
            // Takes the Box template from the fittings library and names it with the first free
            // positName among existing boxes. It stamps handle, dwgId and isSaved=false on the
            // copy and inserts it at the top of the equipment store. Returns the chosen name, or
            // an empty string when the template lacks positText.
            string freeNameOut = "";

            pathToDbFile = CreateBakFileIfNotExist(pathToDbFile);
            if (!File.Exists(GlobalNames.FittingsLibFilePath))
                throw new Exception("Не найден файл библиотеки: " + GlobalNames.FittingsLibFilePath);

            // GetXElementByKey returns a copy, so the library template itself is not changed. It
            // throws unless exactly one library element has type Box.
            XElement xElem = GetXElementByKey(GlobalNames.FittingsLibFilePath, new KeyValuePair<string, string>("type", ItemTypes.Box));

            if (xElem.Attributes("positText").Any())
            {
                string posText = xElem.Attribute("positText").Value;
                List<string> names = GenXmlHelper.GetAttrListTagByKey(pathToDbFile, "EquipmentList", "Equipment", new KeyValuePair<string, string>("type", ItemTypes.Box),
                    "positName", false);

                freeNameOut = Utils.GetFirstFreeName(100000, names, posText);
                AddAtributesToXelement(xElem, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("handle", boxHandle),
                                                                                         new KeyValuePair<string, string>("positName", freeNameOut),
                                                                                         new KeyValuePair<string, string>("dwgId", DwgHelper.GetDwgId("")),
                                                                                         new KeyValuePair<string, string>("isSaved", "false")});
                AddXelementToXml(pathToDbFile, xElem, "EquipmentList");
            }

            return freeNameOut;
        }

        /// <summary>
        /// Returns boxes, optionally of one drawing; an empty curDwgId means all drawings. type is
        /// compared exactly with ItemTypes.Box, without lower-casing. Each box record must carry
        /// dwgId, name, manufacturer, positText, positName, article and ugoName.
        /// </summary>
        public static List<Box> GetBoxPositionInfos(string pathToDbFile, string curDwgId = "")
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            List<Box> outBoxInfoList = new List<Box>();
            if (!File.Exists(pathToDbFile)) // в чертеже может не быть монтажных устройств
                return outBoxInfoList;

            XDocument xDoc = GenXmlHelper.GetDbXD(pathToDbFile, out bool isUseDbInMemory);

            foreach (XElement tempEquip in xDoc.Descendants("EquipmentList").Elements("Equipment")) // ищем все оборудование
            {
                if (tempEquip.Attributes("type").Any() && tempEquip.Attribute("type").Value == ItemTypes.Box && tempEquip.Attributes("handle").Any())
                {
                    string dwgId = tempEquip.Attribute("dwgId").Value;
                    if (curDwgId == string.Empty || dwgId == curDwgId)
                    {
                        string handle = tempEquip.Attribute("handle").Value;
                        string name = tempEquip.Attribute("name").Value;
                        string manufact = tempEquip.Attribute("manufacturer").Value;
                        string posText = tempEquip.Attribute("positText").Value;
                        string posName = tempEquip.Attribute("positName").Value;
                        string article = tempEquip.Attribute("article").Value;
                        string ugoName = tempEquip.Attribute("ugoName").Value;


                        outBoxInfoList.Add(new Box(handle, dwgId, name, manufact, posText, posName, ugoName, article));
                    }
                }
            }

            return outBoxInfoList;
        }
        #endregion
        /// <summary>
        /// Removes a drawing everywhere. It is erased from the project file first. Then each
        /// existing store from GlobalNames.DbForBakList, and that store's backup when present,
        /// loses the records and segments carrying the drawing's dwgId.
        /// </summary>
        public static void DeleteDwgFromDb(string dwgPath)
        {
            string dwgId = DwgHelper.GetDwgId(dwgPath);
            DwgHelper.EraseDwgFromProjFile(dwgId);

            List<string> dbList = GlobalNames.DbForBakList().Where(x => File.Exists(x)).ToList();

            // cntReal fixes the bound to the original stores, so backups appended inside the loop
            // are not themselves looked up for backups.
            int cntReal = dbList.Count;
            for (int i = 0; i < cntReal; i++) // ищем также бэкапы по всем базам
            {
                string pathToBakFile = Utils.GetBakFilePath(dbList[i]);
                if (File.Exists(pathToBakFile))
                    dbList.Add(pathToBakFile);
            }

            foreach (var path in dbList)
            {
                // The main line store and its backup both use the line layout; any other path is
                // treated as equipment.
                bool isLsDb = path == GlobalNames.LsDbFilePath || path == Utils.GetBakFilePath(GlobalNames.LsDbFilePath);
                string mainTag = isLsDb ? "CommunicLines" : "EquipmentList";
                string childTag = isLsDb ? "CommunicLine" : "Equipment";

                XDocument xDoc = GenXmlHelper.GetDbXD(path, out bool isUseDbInMemory);

                // For lines, isRemoveParent false removes only the drawing's segments. Lines left
                // empty are then removed by DeleteEmptyLs, which loads and saves the file again.
                GenXmlHelper.ChangeXelementsByKey(xDoc, "dwgId", new List<string> { dwgId }, mainTag, childTag, isLsDb, false);

                if (!isUseDbInMemory)
                    xDoc.Save(path);

                if (isLsDb)
                    GenXmlHelper.DeleteEmptyLs(path);
            }
        }

        /// <summary>
        /// Возвращает хэндлы из базы, для которых в чертежах нет объектов
        /// </summary>
        public static List<string> GetBadXmlObjects(Dictionary<string, List<string>> handlesInfo)
        {
            // For each drawing id, opens the drawing's database through AcDbHelper.GetDb and
            // collects the handles that IsHandleValid rejects. Drawings whose database comes back
            // null are skipped, so their handles are never reported.
            List<string> res = new List<string>();

            foreach (var id in handlesInfo.Keys) // id чертежа
            {
                Database db = AcDbHelper.GetDb(DwgHelper.GetDwgPathById(id));
                if (db != null)
                {
                    foreach (var handle in handlesInfo[id]) // для чертежа, Хэндлы и ОбьектАйди
                    {
                        ObjectId equipObjId;
                        if (!handle.IsHandleValid(out equipObjId, db, false))
                            res.Add(handle);
                    }
                }
            }

            return res;
        }

        #region help modif
        /// <summary>
        /// Sets one attribute on every element; a null value removes the attribute, which is how
        /// SaveDbChanges strips isSaved.
        /// </summary>
        public static void AddAttributeToXelemList(List<XElement> xelementList, KeyValuePair<string, string> attribute)
        {
            foreach (var tagElement in xelementList)
                tagElement.SetAttributeValue(attribute.Key, attribute.Value);
        }

        /// <summary>
        /// Добавляем аттрибуты и их значения к выбранному элементу xml.
        /// </summary>
        /// <param name="xElement">xml элемент может быть создан при помощи generate </param>
        /// <param name="listOfAttribute">Список из ключей (Имя атрибута) и его значений</param>
        public static void AddAtributesToXelement(XElement xElement, List<KeyValuePair<string, string>> listOfAttribute)
        {
            // Pairs are applied in list order, so a later pair with the same name overrides an
            // earlier one, and a null value removes the attribute.
            foreach (var attribute in listOfAttribute)
                xElement.SetAttributeValue(attribute.Key, attribute.Value);
        }
        #endregion

        #region read info
        /// <summary>
        /// Поиск атрибута value в тэге по аттрибуту key и значению value
        /// </summary>
        /// <param name="pathToDbFile"> Имя файла базы</param>
        /// <param name="keyAttr"> Пара ключ-значение для поиска тега</param>
        /// <param name="searchAttrName"> Название атрибута который необходимо найти</param>
        /// <param name="tagParent"> Структура тегов до искомого тега</param>
        /// <param name="tag"> Искомый тэг</param>
        /// <returns> Значение найденного атрибута</returns>
        public static string GetAttrValueByKeyAttr(string pathToDbFile,
                                                   KeyValuePair<string, string> keyAttr,
                                                   string searchAttrName,
                                                   string tagParent = "EquipmentList",
                                                   string tag = "Equipment")
        {
            // Every element in the file is a candidate, whatever its name or position.
            string valueOut = string.Empty;

            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            // A missing file yields null and a file with no match yields an empty string, so
            // callers can tell the two apart.
            if (!File.Exists(pathToDbFile))
                return null;

            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                try
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.EndElement)
                        {
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                // Attributes are walked by index twice: the first pass finds the
                                // key pair, and the second finds searchAttrName on the same
                                // element, with names and values compared through
                                // IsCaseIgnoreEqual. If the matching element lacks searchAttrName,
                                // the scan continues to later elements.
                                int countAttr = reader.AttributeCount;
                                for (int i = 0; i < countAttr; i++)
                                {
                                    reader.MoveToAttribute(i);
                                    if (reader.Name.IsCaseIgnoreEqual(keyAttr.Key) && reader.Value.IsCaseIgnoreEqual(keyAttr.Value))
                                    {
                                        for (int ii = 0; ii < countAttr; ii++)
                                        {
                                            reader.MoveToAttribute(ii);
                                            if (reader.Name.IsCaseIgnoreEqual(searchAttrName))
                                                return reader.Value;
                                        }
                                    }
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.None)
                                return valueOut;
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            return valueOut;
        }

        /// <summary>
        /// Copies the library element with this article, applies the extra attributes, and inserts
        /// it at the top of the project store. The library is read with backup preference, and the
        /// project is written through its backup.
        /// </summary>
        public static void AddToProjectDb(string pathToLibraryDbFile, string pathToProjectDbFile, string article, List<KeyValuePair<string, string>> newAttributiesKeyValue)
        {
            pathToProjectDbFile = CreateBakFileIfNotExist(pathToProjectDbFile);
            XElement xElem = GetXElementByKey(pathToLibraryDbFile, new KeyValuePair<string, string>("article", article));

            AddAtributesToXelement(xElem, newAttributiesKeyValue);
            AddXelementToXml(pathToProjectDbFile, xElem, "EquipmentList");
        }

        /// <summary>
        /// Tests elements inside tagName: an attribute named in serchAttrNames matches when its
        /// lower-cased value contains searchValue, or equals it when isSearchFirstEqual is set. For
        /// each hit, the element's article is returned paired with the file path. With
        /// isSearchFirstEqual the method returns at the first hit.
        /// </summary>
        public static List<KeyValuePair<string, string>> SearchAttrInfoListTagBySubstring(string pathToDbFile, 
                                                                                           string tagName, 
                                                                                           List<string> serchAttrNames, 
                                                                                           string searchValue, 
                                                                                           bool isSearchFirstEqual = false, 
                                                                                           string delim = null)
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            List<KeyValuePair<string, string>> outAttrs = new List<KeyValuePair<string, string>>();

            using (XmlReader reader = GetDbXR(pathToDbFile, out bool isUseDbInMemory))
            {
                try
                {
                    bool isStartSearch = false;
                    while (reader.Read())
                    {
                        if (reader.Name.IsCaseIgnoreEqual(tagName) && reader.NodeType != XmlNodeType.EndElement || isStartSearch)
                        {
                            isStartSearch = true;
                            if (reader.NodeType == XmlNodeType.Element)
                            {
                                foreach (var serchAttrName in serchAttrNames)
                                {
                                    int countAttr = reader.AttributeCount;
                                    for (int i = 0; i < countAttr; i++)
                                    {
                                        reader.MoveToAttribute(i);
                                        if (reader.Name.IsCaseIgnoreEqual(serchAttrName))
                                        {
                                            bool isFound = false;
                                            if (delim != null)
                                            {
                                                // With delim, any part may match. Example: delim ";"
                                                // and value "ab;cd" match searchValue "c" through
                                                // the part "cd".
                                                var values = reader.Value.ToLower().Split(new[] { delim }, StringSplitOptions.None);
                                                foreach (var val in values)
                                                {
                                                    if (isSearchFirstEqual ? val.IsCaseIgnoreEqual(searchValue.ToLower()) : val.Contains(searchValue.ToLower()))
                                                    {
                                                        isFound = true;
                                                        break;
                                                    }
                                                }
                                            }
                                            else if (isSearchFirstEqual)
                                                isFound = reader.Value.ToLower().IsCaseIgnoreEqual(searchValue.ToLower());
                                            else
                                                isFound = reader.Value.ToLower().Contains(searchValue.ToLower());

                                            // break leaves the attribute loop for this search name
                                            // only, so the next name in serchAttrNames is still
                                            // tried. An element matching under two names is
                                            // reported twice.
                                            if (!isFound)
                                                break; // не подходит не смотрим

                                            for (int ii = 0; ii < countAttr; ii++)
                                            {
                                                reader.MoveToAttribute(ii);
                                                if (reader.Name == "article")
                                                {
                                                    outAttrs.Add(new KeyValuePair<string, string>(reader.Value, pathToDbFile));

                                                    if (isSearchFirstEqual)
                                                        return outAttrs;

                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            else if (reader.NodeType == XmlNodeType.None)
                                return outAttrs;

                            if (reader.Name.IsCaseIgnoreEqual(tagName) && reader.NodeType == XmlNodeType.EndElement)
                                isStartSearch = false;
                        }
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            return outAttrs;
        }

        public static string GetAttrByArticle(string pathToDbFile, string article, string searchAttrName, string tagParentName, string tagName)
        {
            return GetAttrValueByKeyAttr(pathToDbFile, new KeyValuePair<string, string>("article", article), searchAttrName, tagParentName, tagName);
        }

        /// <summary>
        /// Tests every element below the root, nested ones included, whose handle has handlePart as
        /// one of its '#' parts. Only the first such element counts: its full handle is returned
        /// when dwgId is empty or equals its dwgId, and otherwise the result is an empty string.
        /// </summary>
        public static string GetHandleByPart(string pathToDbFile, string handlePart, string dwgId = "")
        {
            pathToDbFile = GetPathToBakupIfExist(pathToDbFile);
            XDocument xdoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            if (xdoc.Root != null)
            {
                foreach (XElement curElement in xdoc.Root.Descendants())
                {
                    if (curElement.Attributes("handle").Any() && curElement.Attributes("handle").First().Value.Split(new[] { '#' }).Contains(handlePart))
                    {
                        if (dwgId == string.Empty || curElement.Attributes("dwgId").First().Value == dwgId)
                            return curElement.Attributes("handle").First().Value;

                        break;
                    }
                }
            }

            return string.Empty;
        }
        #endregion

        /// <summary>
        /// Applies the pairs to the first element matching keyAttr, with isSaved=false appended
        /// last. The caller's list grows by one entry, and the flag overrides any isSaved the
        /// caller passed. With no match the method returns without saving.
        /// </summary>
        public static void AddAttributes(string pathToDbFile, KeyValuePair<string, string> keyAttr, List<KeyValuePair<string, string>> newAttributiesKeyValue, string tagParent = "EquipmentList", string tag = "Equipment")
        {
            pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            XElement xElem = GetXElementByAttrKey(xDoc, keyAttr, tagParent, tag);
            if (xElem == null)
                return;

            newAttributiesKeyValue.Add(new KeyValuePair<string, string>("isSaved", "false"));

            AddAtributesToXelement(xElem, newAttributiesKeyValue);

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Removes attrName from the first element matching keyAttr by setting it to null and flags
        /// the element unsaved. The null pair comes second, so passing "isSaved" as attrName
        /// removes the flag instead of setting it.
        /// </summary>
        public static void RemoveAttribute(string pathToDbFile, KeyValuePair<string, string> keyAttr, string attrName, string tagParent = "EquipmentList", string tag = "Equipment")
        {
            pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            XElement xElem = GenXmlHelper.GetXElementByAttrKey(xDoc, keyAttr, tagParent, tag);
            if (xElem == null)
                return;

            AddAtributesToXelement(xElem, new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>("isSaved", "false"),
                                                                                     new KeyValuePair<string, string>(attrName, null) });
            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Removes one item. Without watchChildren that is the first record whose key matches; with
        /// watchChildren it is the first matching segment in the first line that has one, and that
        /// line is flagged unsaved. Outside memory mode the file is saved even when nothing
        /// matched.
        /// </summary>
        public static void RemoveXelementFromXmlByKey(string pathToDbFile, KeyValuePair<string, string> keyAttr, string tagParent = "EquipmentList", string tag = "Equipment", bool watchChildren = false)
        {
            pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            foreach (XElement tagElement in xDoc.Descendants(tagParent).Elements(tag))
            {
                if (!watchChildren && tagElement.Attributes(keyAttr.Key).Any() && keyAttr.Value == tagElement.Attribute(keyAttr.Key).Value)
                {
                    tagElement.Remove();
                    break;
                }
                else if (watchChildren)
                {
                    if (tagElement.Elements("CableSegment").Any(cableTag => cableTag.Attributes(keyAttr.Key).Any() && keyAttr.Value == cableTag.Attribute(keyAttr.Key).Value))
                    {
                        if (tagElement.Attributes("isSaved").Any())
                            tagElement.Attribute("isSaved").Value = "false";
                        // First reads the key on each segment before the match, so those segments
                        // must carry the attribute.
                        tagElement.Elements("CableSegment").First(cableTag => keyAttr.Value == cableTag.Attribute(keyAttr.Key).Value).Remove();
                        break;
                    }
                }
            }

            if (!isUseDbInMemory)
                xDoc.Save(pathToDbFile);
        }

        /// <summary>
        /// Removes every record, or with watchChildren every segment, whose key value is in values,
        /// collecting first and removing after the walk. lsNames, when given, gains the names of
        /// lines that lost segments. With removeOnlyFirst each value is used once and then taken
        /// out of the caller's values list. Example: values [h1] and two h1 segments remove only
        /// the first.
        /// </summary>
        public static void RemoveAllXelementsFromXmlByKey(string pathToDbFile, string key, List<string> values, string tagParent = "EquipmentList", string tag = "Equipment", 
                                                          bool watchChildren = false, List<string> lsNames = null, bool removeOnlyFirst = false)
        {
            pathToDbFile = GenXmlHelper.CreateBakFileIfNotExist(pathToDbFile);
            XDocument xDoc = GetDbXD(pathToDbFile, out bool isUseDbInMemory, false);

            List<XElement> delItems = new List<XElement>();
            foreach (XElement tagElement in xDoc.Descendants(tagParent).Elements(tag))
            {
                if (!watchChildren && tagElement.Attributes(key).Any() && values.Contains(tagElement.Attribute(key).Value))
                {
                    if (removeOnlyFirst)
                        values.Remove(tagElement.Attribute(key).Value);

                    delItems.Add(tagElement);
                }
                else if (watchChildren)
                {
                    if (tagElement.Elements("CableSegment").Any(cableTag => cableTag.Attributes(key).Any() && values.Contains(cableTag.Attribute(key).Value)))
                    {
                        if (tagElement.Attributes("lsName").Any())
                        {
                            string curLsName = tagElement.Attribute("lsName").Value;
                            if (lsNames != null && !lsNames.Contains(curLsName))
                                lsNames.Add(curLsName);
                        }

                        // This filter reads the key on every segment of the line, so each one must
                        // carry it.
                        var oneCableTag = tagElement.Elements("CableSegment").Where(cableTag => values.Contains(cableTag.Attribute(key).Value));
                        if (removeOnlyFirst)
                        {
                            Dictionary<string, List<XElement>> cabDictByKey = oneCableTag.GroupBy(x => x.Attribute(key).Value).ToDictionary(x => x.Key, y => y.ToList());
                            delItems.AddRange(cabDictByKey.Select(cabDict => cabDict.Value.First()));
                            values.RemoveAll(x => cabDictByKey.Keys.Contains(x));
                        }
                        else
                            delItems.AddRange(oneCableTag);

                        if (tagElement.Attributes("isSaved").Any())
                            tagElement.Attribute("isSaved").Value = "false";
                    }
                }
            }

            // The file is written only when something was collected, and outside memory mode the
            // removals go to the backup file.
            if (delItems.Any())
            {
                foreach (XElement tagRemove in delItems)
                    tagRemove.Remove();

                if (!isUseDbInMemory)
                    xDoc.Save(pathToDbFile);
            }
        }
    }
}
