/*
 * Reads the equipment and fitting libraries, the equipment tree, and the project's saved equipment
 * and fittings from XML files, and turns each element into a model object. The static constructor
 * loads the two library documents once and caches them, so ReadDatabaseEquipment builds fresh
 * objects from that snapshot on every call. ReadDatabaseEquipmentByArticle instead reloads both
 * files from disk. Both library paths use GetItemByElement to pick the item class from an
 * element's attributes. The static constructor also fills BaseEquipmentItem.ImagesList and
 * UgoSettingsList, which are shared static state that ReadDatabaseEquipmentByArticle refreshes
 * again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using DRALAZA.Models;
using Common.WPF;
using DRALAZA.Models.DatabaseModels;
using DRALAZA.Models.ProjectModels;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace DRALAZA.Misc {
    public static class DatabaseMethods {
        /// <summary>
        /// Equipment library document, loaded once in the static constructor and read by
        /// ReadDatabaseEquipment; later edits to the file on disk are not seen through it.
        /// </summary>
        private static readonly XDocument DbEquip;
        /// <summary>
        /// Fittings library document, cached the same way; its elements are placed after the
        /// equipment elements in ReadDatabaseEquipment.
        /// </summary>
        private static readonly XDocument DbFittings;

        /// <summary>
        /// Статический конструктор
        /// </summary>
        static DatabaseMethods() {
            // If either file is missing or malformed, XDocument.Load throws here and the type
            // initializer fails, so every later use of this class throws
            // TypeInitializationException.
            DbEquip = XDocument.Load(GlobalNames.EquipLibFilePath);
            DbFittings = XDocument.Load(GlobalNames.FittingsLibFilePath);

            //Считывание параметров из централького конфига
            BaseEquipmentItem.ImagesList = Directory.GetFiles(Path.Combine(Utils.AssemblyDirectoryParent, "Images"));
            // The static constructor runs before any member of this class is used, so both shared
            // lists are already set when ReadDatabaseEquipment builds items.
            BaseEquipmentItem.UgoSettingsList = LoadUgoSettings();
        }

        /// <summary>
        /// Загрузить настройки-слои
        /// </summary>
        /// <returns></returns>
        public static List<UgoSettingsItem> LoadUgoSettings() {
            // Each entry returned for the section becomes one UgoSettingsItem, in the same order.
            return XmlConfigWorker.ReadSection(SettingsNames.SectionUgo)
                .Select(data => new UgoSettingsItem(data)).ToList();
        }

        /// <summary>
        /// Считать будущие элементы проекта для монтажных вставо
        /// </summary>
        /// <returns></returns>
        public static List<FittingProjectItem> ReadProjectFittings() {
            List<FittingProjectItem> list = new List<FittingProjectItem>();
            // The file read is whichever path GenXmlHelper.GetPathToBakupIfExist returns for the
            // fittings project path.
            XDocument docProj = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.FittingsDbFilePath));

            if(docProj.Root != null) {
                // Every direct child of the root becomes one FittingProjectItem; a root with no
                // children yields an empty list.
                list.AddRange(docProj.Root.Elements().Select(element => new FittingProjectItem(element)));
            }

            return list;
        }

        /// <summary>
        /// Загрузка дерева устройств из базы 
        /// </summary>
        /// <returns></returns>
        public static ObservableCollectionAdv<EquipTreeXmlItem> ReadItemsTree() {
            // The tree file sits in the assembly's parent directory, next to the Images folder; a
            // missing file makes XDocument.Load throw.
            var pathToXml = Utils.AssemblyDirectoryParent + "\\EquipmentTreeView.xml";
            var itemsTree = new ObservableCollectionAdv<EquipTreeXmlItem>();
            XDocument docTree = XDocument.Load(pathToXml);

            if(docTree.Root != null) {
                foreach(var el in docTree.Root.Elements()) {
                    var elAttrName = el.Attribute("name");

                    // Top-level elements without a name attribute are skipped entirely, together
                    // with all their children.
                    if(elAttrName != null) {
                        // Both flags come from the top-level name only and are copied unchanged to
                        // every subcategory and leaf below it.
                        var isFavorite = elAttrName.Value == "Избранное";
                        var isObsolete = elAttrName.Value == "Устаревшее";

                        var category = new EquipTreeXmlItem {
                            Name = "",
                            IdCat = new List<string>(),
                            IsFavorite = isFavorite,
                            IsObsolete = isObsolete,
                            Items = new ObservableCollectionAdv<EquipTreeXmlItem>()
                        };

                        var atrName = el.Attribute("name");

                        if(atrName != null) {
                            category.Name = atrName.Value;
                        }

                        foreach(var cs in el.Elements()) {
                            var elAttrNameCs = cs.Attribute("name");
                            var elAttrIdCatCs = cs.Attribute("idCat");

                            var subCategory = new EquipTreeXmlItem {
                                Name = "",
                                IdCat = new List<string>(),
                                IsObsolete = isObsolete,
                                IsFavorite = isFavorite,
                                Items = new ObservableCollectionAdv<EquipTreeXmlItem>()
                            };

                            if(elAttrNameCs != null) {
                                subCategory.Name = elAttrNameCs.Value;
                            }

                            // A subcategory's idCat is also added to its category, so the
                            // category's IdCat list collects the ids of every level under it.
                            if(elAttrIdCatCs != null) {
                                subCategory.IdCat.Add(elAttrIdCatCs.Value);
                                category.IdCat.Add(elAttrIdCatCs.Value);
                            }

                            foreach(var ss in cs.Elements()) {
                                var subSubCategory = new EquipTreeXmlItem {
                                    Name = "",
                                    IdCat = new List<string>(),
                                    IsObsolete = isObsolete,
                                    IsFavorite = isFavorite
                                };

                                var elAttrNameSs = ss.Attribute("name");
                                var elAttrIdCatSs = ss.Attribute("idCat");

                                // A leaf gets its name and id only when both attributes exist;
                                // otherwise it is still added, with an empty name and no ids. Ids
                                // are appended without removing duplicates. For example,
                                // subcategory idCat A with leaves B and C gives the subcategory
                                // [A, B, C], and the category gets A, B, C added after ids from
                                // earlier subcategories.
                                if(elAttrIdCatSs != null && elAttrNameSs != null) {
                                    subSubCategory.Name = elAttrNameSs.Value;
                                    subSubCategory.IdCat.Add(elAttrIdCatSs.Value);
                                    subCategory.IdCat.Add(elAttrIdCatSs.Value);
                                    category.IdCat.Add(elAttrIdCatSs.Value);

                                }

                                subCategory.Items.Add(subSubCategory);
                            }

                            category.Items.Add(subCategory);
                        }


                        itemsTree.Add(category);
                    }
                }
            }

            return itemsTree;
        }

        public static ObservableCollectionAdv<BaseEquipmentItem> ReadDatabaseEquipment() {
            var result = new ObservableCollectionAdv<BaseEquipmentItem>();

            if(DbEquip.Root != null) {
                // Equipment elements fill the start of the list and fittings are then appended at
                // the current end, so library order is kept with all equipment before all
                // fittings.
                result.InsertRange(0, DbEquip.Root.Elements().Select(GetItemByElement));
            }

            if(DbFittings.Root != null) {
                result.InsertRange(result.Count, DbFittings.Root.Elements().Select(GetItemByElement));
            }

            return result;
        }

        /// <summary>
        /// Загрузить полные данные по устройству по его артиклу
        /// </summary>
        /// <param name="article"></param>
        /// <returns></returns>
        public static BaseEquipmentItem ReadDatabaseEquipmentByArticle(string article) {
            BaseEquipmentItem result = null;
            // Both files are read from disk on each call rather than taken from the cached
            // documents, so this sees the current file contents.
            var doc = XDocument.Load(GlobalNames.EquipLibFilePath);
            var docFitt = XDocument.Load(GlobalNames.FittingsLibFilePath);

            BaseEquipmentItem.ImagesList = Directory.GetFiles(Path.Combine(Utils.AssemblyDirectoryParent, "Images"));
            // Refreshes the shared images and settings lists before the item is built.
            BaseEquipmentItem.UgoSettingsList = LoadUgoSettings();

            if(doc.Root != null) {
                // The first element whose article matches exactly (ordinal, case-sensitive) wins.
                // If article is null, the first element lacking an article attribute matches,
                // because the null-conditional yields null.
                var el = doc.Root.Elements().FirstOrDefault(x => x.Attribute("article")?.Value == article);

                if(el != null) {
                    result = GetItemByElement(el);
                }
            }

            // The fittings library is searched only when the equipment library had no match, so an
            // article present in both resolves to the equipment entry; null is returned when
            // neither has it.
            if(result == null && docFitt.Root != null) {
                var el = docFitt.Root.Elements().FirstOrDefault(x => x.Attribute("article")?.Value == article);

                if(el != null) {
                    result = GetItemByElement(el);
                }
            }

            return result;
        }

        /// <summary>
        /// Полный метод создания экзмепляра нового устройства по xml-элементу
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        private static BaseEquipmentItem GetItemByElement(XElement element) {
            BaseEquipmentItem result = null;
            // A null element leaves type null and both attribute flags false, so every check fails
            // and it falls through to EquipmentItem.
            var type = element?.Attribute("type")?.Value;
            var isCamera = element?.Attribute("resolutions") != null;
            // Type comparisons ignore case using the current culture.
            var isKrk = string.Equals(type, ItemTypes.Krk, StringComparison.CurrentCultureIgnoreCase);
            var isMsr = string.Equals(type, ItemTypes.Msr, StringComparison.CurrentCultureIgnoreCase);
            var isMrk = string.Equals(type, ItemTypes.Mrk, StringComparison.CurrentCultureIgnoreCase);
            var isCabinet = string.Equals(type, ItemTypes.Cabinet, StringComparison.CurrentCultureIgnoreCase);
            var isUnit = string.Equals(type, ItemTypes.Unit, StringComparison.CurrentCultureIgnoreCase);
            var isBreak = string.Equals(type, ItemTypes.Break, StringComparison.CurrentCultureIgnoreCase);
            var isRiser = string.Equals(type, ItemTypes.Riser, StringComparison.CurrentCultureIgnoreCase);
            var isColumn = element?.Attribute("powerValues") != null;
            var isFitting = string.Equals(type, ItemTypes.Box, StringComparison.CurrentCultureIgnoreCase);

            // These are independent ifs, so when several match, the last assignment wins. For
            // example, an element with resolutions and type Krk becomes a KrkItem, and one with
            // powerValues and type Box becomes a FittingItem.
            if(isCamera) {
                result = new CameraItem(element);
            }

            if(isKrk) {
                result = new KrkItem(element);
            }

            if(isMrk) {
                result = new MrkItem(element);
            }

            if(isMsr) {
                result = new MsrItem(element);
            }

            if(isCabinet) {
                result = new CabinetItem(element);
            }

            if(isColumn) {
                result = new ColumnItem(element);
            }

            if(isUnit) {
                result = new UnitItem(element);
            }

            if(isBreak) {
                result = new BreakItem(element);
            }

            if(isRiser) {
                result = new RiserItem(element);
            }

            if(isFitting) {
                result = new FittingItem(element);
            }

            if(result == null) {
                // Elements matching none of the kinds become a plain EquipmentItem.
                result = new EquipmentItem(element);
            }

            return result;
        }

        /// <summary>
        /// Считать объекты на проекте
        /// </summary>
        /// <returns></returns>
        public static List<EquipmentProjectItem> ReadProjectEquipment() {
            List<EquipmentProjectItem> list = new List<EquipmentProjectItem>();
            // The file read is whichever path GenXmlHelper.GetPathToBakupIfExist returns for the
            // equipment project path.
            XDocument docProj = XDocument.Load(GenXmlHelper.GetPathToBakupIfExist(GlobalNames.EquipDbFilePath));

            if(docProj.Root != null) {
                list.AddRange(docProj.Root.Elements().Select(element => {
                    // In this else-if chain the first match wins, so resolutions takes priority
                    // over every type. The type is lowercased with the current culture and then
                    // compared exactly with each ItemTypes value. A missing type attribute gives
                    // null and skips all type branches. Unit, Break, Riser and Box types have no
                    // branch here and become EquipmentProjectItem.
                    if(element.Attribute("resolutions") != null) {
                        return new CameraProjectItem(element);
                    } else if(element.Attribute("type")?.Value.ToLower() == ItemTypes.Krk) {
                        return new KrkProjectItem(element);
                    } else if(element.Attribute("type")?.Value.ToLower() == ItemTypes.Mrk) {
                        return new MrkProjectItem(element);
                    } else if(element.Attribute("type")?.Value.ToLower() == ItemTypes.Cabinet) {
                        return new CabinetProjectItem(element);
                    } else if(element.Attribute("type")?.Value.ToLower() == ItemTypes.Msr) {
                        return new MsrProjectItem(element);
                    } else if(element.Attribute("powerValues") != null) {
                        return new ColumnProjectItem(element);
                    }

                    return new EquipmentProjectItem(element);
                }));
            }

            return list;
        }
    }
}
