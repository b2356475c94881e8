/*
 * Builds an editable tree of equipment nodes from XML files, fills each node's symbol settings
 * from the config, and writes edited settings back. The constructor reads Layers first, then
 * LoadEquipmentTree. LoadEquipmentTree maps category ids to symbol names from db_equip.xml and
 * db_fittings.xml. It then walks EquipmentTreeView.xml up to three levels deep under one root
 * node. Nodes whose id is known get their symbol names and are added to the flat EquipmentList.
 * WriteSettings does nothing unless IsSomeChangesAreDone is true. Otherwise it turns every
 * EquipmentList entry into a five-field array per symbol and saves them to the UGO section.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using Common.Helpers;
using ModulesLibrary.utils;
using System.Windows;
using Common.WPF;
using ModulesLibrary;
using ModulesLibrary.Names;

namespace MiteTor.ViewModels
{

    class UgoEquipSettingsViewModel : BaseViewModel
    {
        #region Поля,Свойства

        /// <summary>
        /// Points to the most recently constructed instance, assigned first thing in the
        /// constructor.
        /// </summary>
        public static UgoEquipSettingsViewModel Current;
        /// <summary>
        /// Holds a single root category, and every category read from the tree file hangs beneath
        /// it.
        /// </summary>
        public ObservableCollection<EquipmentSettingsViewModel> EquipmentTree { get; set; }
        /// <summary>
        /// Only nodes that received symbol names land here, so categories and unknown ids are never
        /// written by WriteSettings.
        /// </summary>
        public List<EquipmentSettingsViewModel> EquipmentList { get; set; }
        public List<LayerViewModel> Layers { get; set; }
        private EquipmentSettingsViewModel _selectedEquipment;
        public bool IsSomeChangesAreDone { get; set; }

        public EquipmentSettingsViewModel SelectedEquipment
        {
            get => _selectedEquipment;
            set
            {
                _selectedEquipment = value;
                OnPropertyChanged(() => SelectedEquipment);
            }
        }

        #endregion

        public UgoEquipSettingsViewModel()
        {
            Current = this;
            EquipmentTree = new ObservableCollection<EquipmentSettingsViewModel>();
            EquipmentList = new List<EquipmentSettingsViewModel>();
            EquipmentTree.Add(new EquipmentSettingsViewModel() { Name = "Оборудование", IsCategory = true });
            Layers = new List<LayerViewModel>();

            // Must precede LoadEquipmentTree, because SetPropertiesToUgo resolves each node's
            // layer by name in Layers.
            ReadLayers();
            LoadEquipmentTree();

            // Picks the first node three levels below the root; First throws
            // InvalidOperationException if any of those levels is empty.
            SelectedEquipment = EquipmentTree.First().Children.First().Children.First().Children.First();
            SelectedEquipment.IsSelected = true;
            // Reset last so the freshly loaded state counts as unchanged.
            IsSomeChangesAreDone = false;
        }

        #region Методы для работы с ХМЛ файлом содержащим элементы

        public void ReadLayers()
        {
            Layers.Clear();
            foreach (var tmp in XmlConfigWorker.ReadSectionLayers())
            {
                Layers.Add(new LayerViewModel(tmp.Key, tmp.Value));
            }
        }

        public void LoadEquipmentTree()
        {
            // Clearing both collections and re-adding the root lets a reload rebuild the tree
            // without duplicates.
            EquipmentTree.Clear();
            EquipmentList.Clear();
            EquipmentTree.Add(new EquipmentSettingsViewModel() { Name = "Оборудование", IsCategory = true });
            // Maps idCat to every ugoName seen for it across both files, in file order, keeping
            // duplicates.
            Dictionary<string, List<string>> dbEquips = new Dictionary<string, List<string>>();

            XmlDocument doc = new XmlDocument();
            // A load failure is logged and shown, then parsing continues instead of returning.
            try
            {
                doc.Load(System.IO.Path.Combine(AppPaths.ParentDirectory, "_RCL", "db_equip.xml"));
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Ошибка при загрузке файла");
                MessageBox.Show($"Файл '{System.IO.Path.Combine(AppPaths.ParentDirectory, "_RCL", "db_equip.xml")}' не найден или повреждён.");
            }

            XmlNodeList list = doc.SelectNodes("/EquipmentList/Equipment");
            foreach (XmlNode node in list)
            {
                // Each Equipment element needs both idCat and ugoName attributes; a missing one
                // makes the indexer return null and Value throw.
                string posit = node.Attributes["idCat"].Value;
                string ugo = node.Attributes["ugoName"].Value;
                // Example: two entries with idCat "12" and ugoName "A_1", "A_2" give "12" →
                // ["A_1", "A_2"].
                if (!dbEquips.ContainsKey(posit))
                {
                    dbEquips.Add(posit, new List<string> { ugo });
                }
                else
                {
                    dbEquips[posit].Add(ugo);
                }
            }

            try
            {
                // The same XmlDocument is reused, and fittings are merged into dbEquips after the
                // equipment entries for any shared id.
                doc.Load(System.IO.Path.Combine(AppPaths.ParentDirectory, "_RCL", "db_fittings.xml"));
            }
            catch (System.Exception e)
            {
                Logger.Error(e, "Ошибка при загрузке файла");
                MessageBox.Show($"Файл '{System.IO.Path.Combine(AppPaths.ParentDirectory, "_RCL", "db_fittings.xml")}' не найден или повреждён.");
            }
            list = doc.SelectNodes("/EquipmentList/Equipment");
            foreach (XmlNode node in list)
            {
                string posit = node.Attributes["idCat"].Value;
                string ugo = node.Attributes["ugoName"].Value;
                if (!dbEquips.ContainsKey(posit))
                    dbEquips.Add(posit, new List<string> { ugo });
                else
                {
                    dbEquips[posit].Add(ugo);
                }
            }

            // Unlike the two loads above, a failure here is not caught and propagates out of the
            // method and constructor.
            doc.Load(System.IO.Path.Combine(AppPaths.ParentDirectory, "EquipmentTreeView.xml"));
            XmlNodeList nodeList = doc.DocumentElement.SelectNodes("/deviceTreeView/category");

            foreach (XmlNode n in nodeList)
            {
                // A category with either name is skipped together with all its children.
                if (n.Attributes["name"].Value == "Избранное" ||
                    n.Attributes["name"].Value == "Устаревшее") continue;
                EquipmentSettingsViewModel level1 = new EquipmentSettingsViewModel(Layers) { Name = n.Attributes["name"].Value };

                // A missing idCat marks the node as a plain category with no symbol settings.
                if (n.Attributes?["idCat"]?.Value == null)
                {
                    level1.IsCategory = true;
                }
                else if (dbEquips.ContainsKey(n.Attributes["idCat"].Value))
                {
                    // Every level skips unknown ids and leaves the node without symbols.
                    level1.UgoName = dbEquips[n.Attributes["idCat"].Value];
                    SetPropertiesToUgo(level1);
                    EquipmentList.Add(level1);
                }

                EquipmentTree.First().Children.Add(level1);

                // Every child is expected to carry a name attribute, since its Attributes are
                // indexed without a null check.
                foreach (XmlNode node in n.ChildNodes)
                {

                    EquipmentSettingsViewModel level2 = new EquipmentSettingsViewModel(Layers) { Name = node.Attributes["name"].Value };

                    if (node.Attributes?["idCat"]?.Value == null)
                    {
                        level2.IsCategory = true;
                    }
                    else if (dbEquips.ContainsKey(node.Attributes["idCat"].Value))
                    {
                        level2.UgoName = dbEquips[node.Attributes["idCat"].Value];
                        SetPropertiesToUgo(level2);
                        EquipmentList.Add(level2);
                    }

                    level1.Children.Add(level2);

                    // Enumerating the node yields its child nodes; anything nested below this
                    // third level is not read.
                    foreach (XmlNode node1 in node)
                    {
                        EquipmentSettingsViewModel level3 = new EquipmentSettingsViewModel(Layers)
                        { Name = node1.Attributes["name"].Value };

                        // The null-conditional chain turns a missing attribute into null, the same
                        // test the upper levels use.
                        string idCat = node1.Attributes?["idCat"]?.Value;
                        if (idCat == null)
                        {
                            level3.IsCategory = true;
                        }
                        else
                        {
                            if (dbEquips.ContainsKey(idCat))
                            {
                                level3.UgoName = dbEquips[idCat];
                                SetPropertiesToUgo(level3);
                                EquipmentList.Add(level3);
                            }
                        }
                        level2.Children.Add(level3);
                    }
                }
            }

            SelectedEquipment = EquipmentTree.First().Children.First().Children.First().Children.First();
            SelectedEquipment.IsSelected = true;
        }

        /// <summary>
        /// Only the node's first symbol name is looked up, with '_' changed to '-', e.g. "A_1" →
        /// "A-1". arr[0] must match a layer name or First throws.
        /// </summary>
        private void SetPropertiesToUgo(EquipmentSettingsViewModel tmp)
        {
            string[] arr = XmlConfigWorker.ReadArray(tmp.UgoName.First().Replace('_', '-'), "UGO");
            tmp.SelectedLayer = Layers.First(x => x.Name == arr[0]);

            // A longer array must hold at least five entries. "*" marks a property as absent, e.g.
            // ["L","1.5","*","P","2"] enables install height, position text and reserve but not
            // cable height.
            if (arr.Length > 1)
            {
                tmp.HasInstallHeight = arr[1] != "*";
                tmp.HasCableHeight = arr[2] != "*";
                tmp.HasPositText = arr[3] != "*";
                tmp.HasReserve = arr[4] != "*";

                // The raw strings are kept even when they are "*", so a later enable shows that
                // value.
                tmp.InstallHeight = arr[1];
                tmp.CableHeight = arr[2];
                tmp.PositText = arr[3];
                tmp.Reserve = arr[4];
            }
        }
        #endregion

        internal void WriteSettings()
        {
            if (IsSomeChangesAreDone)
            {
                // The flag is cleared before writing, so a second call without new changes writes
                // nothing.
                IsSomeChangesAreDone = false;
                Dictionary<string, string[]> chunkSettings = new Dictionary<string, string[]>();

                foreach (var equipment in EquipmentList)
                {
                    // Every symbol name of a node receives the same settings array.
                    foreach (var part in equipment.UgoName)
                    {
                        string layer = equipment.SelectedLayer.Name;
                        // An enabled but empty height becomes "0", other text is passed through
                        // ValidateDouble, and a disabled one becomes "*".
                        string installHeight = equipment.HasInstallHeight
                            ? equipment.InstallHeight == string.Empty ? "0" : equipment.InstallHeight.ValidateDouble()
                            : "*";
                        string cableHeight = equipment.HasCableHeight
                            ? equipment.CableHeight == string.Empty ? "0" : equipment.CableHeight.ValidateDouble()
                            : "*";
                        // Position text is written as entered, without validation or a "0"
                        // default.
                        string positText = equipment.HasPositText
                            ? equipment.PositText
                            : "*";
                        string reserve = equipment.HasReserve
                            ? equipment.Reserve == string.Empty ? "0" : equipment.Reserve.ValidateInt()
                            : "*";

                        string[] settings = new string[] { layer, installHeight, cableHeight, positText, reserve };
                        // Keys use '-' instead of '_', and the first node in EquipmentList order
                        // to claim a key wins. A later node sharing that symbol is dropped.
                        if (!chunkSettings.ContainsKey(part.Replace("_", "-")))
                        {
                            chunkSettings.Add(part.Replace("_", "-"), settings);
                        }
                    }
                }
                // The whole dictionary is handed over in one call for the UGO section.
                XmlConfigWorker.WriteChunkSettings(chunkSettings, SettingsNames.SectionUgo);
            }
        }

    }

}
