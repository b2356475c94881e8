using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;
using Common.WPF;
using ModulesLibrary.LsItems;
using WELLATIA.ViewModels;

namespace WELLATIA.Models
{
    /// <summary>
    /// Провод между соседними узлами линии: сегменты линии связи от StartPoint до узла в EndPoint.
    /// Двухжильный: сопротивление 2·ρ·L/S, длина с запасом кабеля.
    /// </summary>
    public class Wire : BaseViewModel
    {
        private double? _length;
        private Cable _cable;

        public Wire(Point3d startPoint)
        {
            StartPoint = startPoint;
        }

        /// <summary>
        /// Первый найденный сегмент петли в шлейфе; null - петель нет
        /// </summary>
        public static LsSegment RingSegment { get; set; }

        public Point3d StartPoint { get; set; }

        public Point3d EndPoint { get; set; }

        public List<LsSegment> SegmBetweenNodes { get; set; } = new List<LsSegment>();

        public bool IsWatched { get; set; }

        public string BranchName { get; set; }

        /// <summary>
        /// Длина для порядка обхода ветвей, мм (с надбавками сегментов)
        /// </summary>
        public double PriorityLength => SegmBetweenNodes.Sum(x => x.PriorityLength());

        /// <summary>
        /// Кабель провода: по умолчанию кабель первого сегмента
        /// </summary>
        public Cable Cable => _cable ??= MainWindowViewModel.Current.CablesLib.FirstOrDefault(x => x.Id == SegmBetweenNodes.FirstOrDefault()?.IdDescr);

        /// <summary>
        /// Марка кабеля из библиотеки (FullBrand); выбор марки - изменение, не сохраненное в БД
        /// </summary>
        public string SelectedBrand
        {
            get => Cable?.FullBrand ?? Cable.NoBrand;
            set
            {
                _cable = MainWindowViewModel.Current.CablesLib.FirstOrDefault(x => x.FullBrand == value);
                MainWindowViewModel.Current.HasUnsavedChanges = true;
                OnPropertyChanged(nameof(SelectedBrand));
            }
        }

        /// <summary>
        /// Длина, м: сегменты (мм) с запасом кабеля в процентах
        /// </summary>
        public double Length
        {
            get
            {
                if (_length == null) CalcLength();
                return _length.Value;
            }
        }

        public void CalcLength()
        {
            _length = SegmBetweenNodes.Sum(x => x.Length()) / 1000 * (1 + MainWindowViewModel.Current.ReserveCabLength / 100.0);
            OnPropertyChanged(nameof(Length));
        }

        /// <summary>
        /// Сопротивление пары жил, Ом. Например 100 м кабеля 1,5 мм² при 0,018 Ом·мм²/м: 2,4 Ом.
        /// Без кабеля или сечения - 0.
        /// </summary>
        public double Resistance =>
            double.TryParse(Cable?.CrossSectionCore?.Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out var crossSection) && crossSection > 0
                ? 2 * MainWindowViewModel.Current.Resistivity * Length / crossSection
                : 0;
    }
}
