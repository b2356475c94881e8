using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Common.WPF;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace CYDATRO.ViewModels
{
    /// <summary>
    /// Выбор линий, кабели которых отводятся от группы кабелей в точке: строка на линию,
    /// отмеченные линии возвращаются в Result строками сегментов через "||".
    /// </summary>
    public class StartCablingGroupCabViewModel : BaseViewModel
    {
        public RelayCommand<Window> CloseCommand { get; set; }
        public RelayCommand<Window> OkCommand { get; set; }

        /// <summary>
        /// Stays "exit" unless OK is pressed, so closing the window any other way reads as a
        /// cancel.
        /// </summary>
        public string Result { get; private set; } = "exit";

        public ObservableCollectionAdv<GroupCabItemViewModel> Cables { get; }

        public StartCablingGroupCabViewModel()
        {
            CloseCommand = new RelayCommand<Window>(OnClose);
            OkCommand = new RelayCommand<Window>(OnOk, window => Cables.Any(x => x.IsChecked));
            Cables = new ObservableCollectionAdv<GroupCabItemViewModel>();
        }

        /// <summary>
        /// Через точку линия проходит несколькими сегментами: в списке каждая линия (тип и имя)
        /// один раз, первым ее сегментом.
        /// </summary>
        public void Initialize(List<LsSegment> lsSegments)
        {
            var lsParamsCollection = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);
            foreach (var segment in lsSegments)
            {
                if (Cables.Any(x => x.Segment.LsType == segment.LsType && x.Segment.LsName == segment.LsName))
                    continue;
                var lsTypeName = lsParamsCollection.ContainsKey(segment.LsType) ? lsParamsCollection[segment.LsType][0] : segment.LsType;
                Cables.Add(new GroupCabItemViewModel(segment, lsTypeName));
            }
        }

        private void OnOk(Window window)
        {
            Result = string.Join("||", Cables.Where(x => x.IsChecked).Select(x => x.Segment.ToString()).ToArray());
            window?.Close();
        }

        private void OnClose(Window window)
        {
            window?.Close();
        }
    }

    /// <summary> Строка списка: линия в точке и отметка, что ее кабель отводится </summary>
    public class GroupCabItemViewModel : BaseViewModel
    {
        private bool _isChecked;

        public GroupCabItemViewModel(LsSegment segment, string lsTypeName)
        {
            Segment = segment;
            LsTypeName = lsTypeName;
            var cable = segment.Cable;
            CableBrand = cable == null ? Cable.NoBrand : cable.FullBrand;
        }

        public LsSegment Segment { get; }
        public string UserLsName => Segment.UserLsName;
        public string LsTypeName { get; }
        public string CableBrand { get; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                OnPropertyChanged();
            }
        }
    }
}
