/*
 * Checks come from the saved preferences and drawings from the project list, with each drawing
 * marked from the saved ids. Item change events refresh both "select all" flags. Running stores
 * the chosen drawings and saves before handing off, so the choice is kept even if the next step
 * fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.WPF;
using ModulesLibrary.DWG;
using PELTATO.Misc;
using PELTATO.Models;
using PELTATO.Views;

namespace PELTATO.ViewModels
{
    /// <summary>
    /// Модель окна выбора проверок и чертежей (CheckBoxes). Выбор сохраняется
    /// (StaticHelper.Save) и при следующем открытии окна восстанавливается; запуск передает работу
    /// окну проверки, открыв сначала чертежи, если их требует какая-либо из выбранных проверок.
    /// </summary>
    public class CheckBoxesViewModel : BaseViewModel
    {
        public CheckBoxesViewModel()
        {
            StaticHelper.Load();
            Checks = StaticHelper.Current.UserPreferences;
            // Без сохраненного выбора отмечены все чертежи проекта
            var savedDwgIds = StaticHelper.Current.DwgList.Select(x => x.DwgId).ToList();
            // With saved ids {A} and project drawings A and B, A is checked and B is not; an id no
            // longer in the project is ignored.
            Dwgs = (DwgHelper.GetProjectDwgsInfo() ?? new List<DwgInfo>()).Select(x => new DwgItemViewModel
            {
                DwgId = x.Id,
                DwgPath = x.Path,
                Name = x.Name,
                IsChecked = !savedDwgIds.Any() || savedDwgIds.Contains(x.Id)
            }).ToList();

            // Any property change of an item, not only IsChecked, re-raises the aggregate flag.
            foreach (var check in Checks)
                check.PropertyChanged += (sender, args) => OnPropertyChanged(() => IsAllChecksSelected);
            foreach (var dwg in Dwgs)
                dwg.PropertyChanged += (sender, args) => OnPropertyChanged(() => IsAllDwgsSelected);

            CheckCommand = new RelayCommand(OnCheck);
            CloseCommand = new RelayCommand<Window>(OnClose);
        }

        public List<CheckItemViewModel> Checks { get; }

        public List<DwgItemViewModel> Dwgs { get; }

        public RelayCommand CheckCommand { get; }

        public RelayCommand<Window> CloseCommand { get; }

        public bool IsAllChecksSelected
        {
            // Disabled checks are ignored; with no enabled checks All gives true.
            get => Checks.Where(x => x.IsEnabled).All(x => x.IsChecked);
            set
            {
                // Each assignment fires the item's event, so the flag's notification follows on
                // its own.
                foreach (var check in Checks.Where(x => x.IsEnabled))
                    check.IsChecked = value;
            }
        }

        public bool IsAllDwgsSelected
        {
            // An empty drawing list reads as all selected.
            get => Dwgs.All(x => x.IsChecked);
            set
            {
                foreach (var dwg in Dwgs)
                    dwg.IsChecked = value;
            }
        }

        private void OnCheck()
        {
            // Only the id and path are stored; names are read again from the project on the next
            // open.
            StaticHelper.Current.DwgList = Dwgs.Where(x => x.IsChecked)
                .Select(x => new DwgItem { DwgId = x.DwgId, DwgPath = x.DwgPath }).ToList();
            StaticHelper.Save();

            // One checked check that needs open drawings is enough to route through opening them.
            if (Checks.Any(x => x.IsChecked && x.IsDwgOpeningNeeded))
                CheckBoxes.LaunchOpenProjectDwgs();
            else
                CheckBoxes.LaunchProgressBarWindow();
        }

        /// <summary>
        /// Закрывает окно без проверки; после ShowList -1 ставит в очередь продолжение, как и Escape.
        /// </summary>
        private void OnClose(Window window)
        {
            GlobalVariables.SendAfterCheckIfMarked(false);

            window?.Close();
        }
    }
}
