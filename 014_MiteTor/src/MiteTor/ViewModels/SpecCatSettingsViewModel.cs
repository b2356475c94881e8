/*
 * Builds the specification category tree: three category nodes, each filled from an XML database
 * under AppPaths.ParentDirectory with one leaf per distinct name attribute. The constructor loads
 * everything synchronously, then publishes itself as the static Current. Because every node is an
 * EquipmentSettingsViewModel, building the tree resets that class's shared validation state and,
 * through the Name setter, marks the main window's apply button active.
 */
using Common.Helpers;
using Common.WPF;
using ModulesLibrary.utils;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace MiteTor.ViewModels
{
    class SpecCatSettingsViewModel : BaseViewModel
    {
        /// <summary>
        /// Static handle to the most recently built instance, assigned only after loading has
        /// finished.
        /// </summary>
        public static SpecCatSettingsViewModel Current;


        //=========================================================================
        public ObservableCollection<EquipmentSettingsViewModel> Equipment { get; set; }
        public EquipmentSettingsViewModel SelectedEquipment { get; set; }


        public SpecCatSettingsViewModel()
        {
            Equipment = new ObservableCollection<EquipmentSettingsViewModel>();
            LoadEquipment();
            OnPropertyChanged(() => Equipment);
            Current = this;
        }

        /// <summary>
        /// A file that fails to load is logged and reported, and its document stays empty, so its
        /// category is added with no children.
        /// </summary>
        private void LoadEquipment()
        {
            // Each file loads in its own try block, so one missing or broken database does not
            // stop the other two from loading.
            XmlDocument dbEquip = new XmlDocument();
            XmlDocument dbCable = new XmlDocument();
            XmlDocument dbFittings = new XmlDocument();
            try
            {
                dbEquip.Load(Path.Combine(AppPaths.ParentDirectory, @"_RCL\db_equip.xml"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка при загрузке файла");
                MessageBox.Show($"Файл '{Path.Combine(AppPaths.ParentDirectory, @"_RCL\db_equip.xml")}' не найден или повреждён.");
            }
            try
            {
                dbCable.Load(Path.Combine(AppPaths.ParentDirectory, @"_RCL\db_cables.xml"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка при загрузке файла");
                MessageBox.Show($"Файл '{Path.Combine(AppPaths.ParentDirectory, @"_RCL\db_cables.xml")}' не найден или повреждён.");
            }
            try
            {
                dbFittings.Load(Path.Combine(AppPaths.ParentDirectory, @"_RCL\db_fittings.xml"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка при загрузке файла");
                MessageBox.Show($"Файл '{Path.Combine(AppPaths.ParentDirectory, @"_RCL\db_fittings.xml")}' не найден или повреждён.");
            }

            // The equipment and fittings files share the /EquipmentList/Equipment layout, while
            // cables use /Cables/Cable.
            var equip = dbEquip.SelectNodes("/EquipmentList/Equipment");

            //1
            var eSystem = new EquipmentSettingsViewModel
            {
                IsCategory = true,
                Name = "Оборудование"
            };
            foreach (XmlNode item in equip)
            {
                // Duplicates are dropped by a linear search of the children added so far, so the
                // first occurrence wins: nodes named A, B, A give two children, A and B. The cost
                // grows with the square of the node count.
                if (eSystem.Children.FirstOrDefault(x => x.Name == item.Attributes["name"].Value) == null)
                {
                    eSystem.Children.Add(new EquipmentSettingsViewModel
                    {
                        Name = item.Attributes["name"].Value
                    });
                }
            }


            var eCables = dbCable.SelectNodes("/Cables/Cable");

            //2
            var cableSystem = new EquipmentSettingsViewModel
            {
                IsCategory = true,
                Name = "Кабели и провода",
            };
            foreach (XmlNode item in eCables)
            {
                if (cableSystem.Children.FirstOrDefault(x => x.Name == item.Attributes["name"].Value) == null)
                {
                    cableSystem.Children.Add(new EquipmentSettingsViewModel
                    {
                        Name = item.Attributes["name"].Value
                    });
                }
            }


            var eFittings = dbFittings.SelectNodes("/EquipmentList/Equipment");

            //3
            var cableMountingSystem = new EquipmentSettingsViewModel
            {
                IsCategory = true,
                Name = "Монтажные и кабеленесущие системы",
            };
            foreach (XmlNode item in eFittings)
            {
                if (cableMountingSystem.Children.FirstOrDefault(x => x.Name == item.Attributes["name"].Value) == null)
                {
                    cableMountingSystem.Children.Add(new EquipmentSettingsViewModel
                    {
                        Name = item.Attributes?["name"]?.Value ?? "Отсутствует атрибут 'name'",
                    });
                }
            }


            // The order of these adds sets the order of the categories in Equipment: equipment,
            // cables, then mounting systems.
            Equipment.Add(eSystem);
            Equipment.Add(cableSystem);
            Equipment.Add(cableMountingSystem);
        }
    }
}
