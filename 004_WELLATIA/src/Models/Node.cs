using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.Geometry;
using Common.Parameters;
using Common.WPF;
using ModulesLibrary.DWG;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using WELLATIA.Helpers;
using WELLATIA.ViewModels;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace WELLATIA.Models
{
    /// <summary>
    /// Узел речевой линии: громкоговоритель или промежуточный узел (коробка, вершина ветвления,
    /// телепорт, главное оборудование) с проводом, который к нему приходит.
    /// Громкоговоритель мощностью P на линии U - сопротивление U²/P (10 Вт на 100 В - 1000 Ом).
    /// </summary>
    public class Node : BaseViewModel
    {
        private double _voltage;
        private double _soundPress1M;
        private double _inputVoltage;

        public Node(string id, string brand, string dwgId, string name, Point3d insertPoint, int spl,
            List<double> powerValues, double power, Wire previousWire = null, bool isNotSpeachColumn = false)
        {
            Id = id;
            Brand = brand;
            DwgId = dwgId;
            Name = name;
            InsertPoint = insertPoint;
            Spl = spl;
            PowerValues = powerValues ?? new List<double>();
            PreviousWire = previousWire;
            IsNotSpeachColumn = isNotSpeachColumn;
            Power = new ParameterDouble("Мощность", power);
            Power.ValidateDelegate += OnPowerChanged;
            SoundPressByDist = new ParameterDouble("Звуковое давление", 0);
            SoundPressByDist.ValidateDelegate += OnValidateSoundPress;
        }

        public string Id { get; }
        public string Brand { get; }
        public string DwgId { get; }
        public string Name { get; }
        public Point3d InsertPoint { get; }

        /// <summary>
        /// Звуковое давление громкоговорителя 1 Вт / 1 м, дБ
        /// </summary>
        public int Spl { get; }

        /// <summary>
        /// Отводы мощности громкоговорителя, Вт
        /// </summary>
        public List<double> PowerValues { get; }

        /// <summary>
        /// Выбранная мощность, Вт; ее изменение - не сохраненное в БД изменение линии
        /// </summary>
        public ParameterDouble Power { get; }

        /// <summary>
        /// Звуковое давление в расчетной точке; не ниже фонового шума здания с запасом
        /// </summary>
        public ParameterDouble SoundPressByDist { get; }

        public Wire PreviousWire { get; set; }

        /// <summary>
        /// Ветви, отходящие от узла
        /// </summary>
        public List<string> SubBranches { get; } = new List<string>();

        public bool IsNotSpeachColumn { get; }

        /// <summary>
        /// Сопротивление нагрузки на клеммах узла (громкоговоритель и ветви за узлом), Ом
        /// </summary>
        public double Resistance { get; private set; }

        /// <summary>
        /// Напряжение на клеммах, В
        /// </summary>
        public double Voltage
        {
            get => _voltage;
            private set
            {
                _voltage = value;
                OnPropertyChanged(nameof(Voltage));
            }
        }

        /// <summary>
        /// Звуковое давление на 1 м при напряжении на клеммах, дБА
        /// </summary>
        public double SoundPress1M
        {
            get => _soundPress1M;
            private set
            {
                _soundPress1M = value;
                OnPropertyChanged(nameof(SoundPress1M));
            }
        }

        public List<Parameter> ValidationParameters => new List<Parameter> { Power, SoundPressByDist };

        /// <summary>
        /// Сопротивление, приходящее от ветвей за узлом (resistance), параллельно с громкоговорителем
        /// узла; возвращает его вместе с проводом до узла, а узел без нагрузки за собой - 0.
        /// </summary>
        public double CalcResistance(double resistance, double inputVoltage)
        {
            _inputVoltage = inputVoltage;
            var loads = new List<double> { resistance };
            if (!IsNotSpeachColumn && Power.Value > 0)
                loads.Add(inputVoltage * inputVoltage / Power.Value);
            Resistance = CalcHelper.GetParallelResistance(loads);
            return Resistance == 0 ? 0 : Resistance + PreviousWire.Resistance;
        }

        /// <summary>
        /// Напряжение на клеммах по напряжению в начале провода (делитель провод - нагрузка узла,
        /// найденная CalcResistance) и звуковое давление; возвращает напряжение для ветвей за узлом.
        /// Громкоговоритель отдает P·(U/Uвх)², звуковое давление на 1 м - Spl + 10·lg этой мощности.
        /// </summary>
        public double CalcParams(double previousVoltage)
        {
            Voltage = Resistance == 0 ? previousVoltage : previousVoltage * Resistance / (Resistance + PreviousWire.Resistance);
            Power.ResetValidation();
            SoundPress1M = IsNotSpeachColumn || Voltage <= 0 || Power.Value <= 0
                ? 0
                : Spl + 10 * Math.Log10(Power.Value * Math.Pow(Voltage / _inputVoltage, 2));
            SoundPressByDist.Value = SoundPress1M - 20 * Math.Log10(MainWindowViewModel.Current.DistToCalcPoint);
            return Voltage;
        }

        /// <summary>
        /// Запись в БД: мощность громкоговорителя и кабель сегментов провода до узла.
        /// </summary>
        public void Save()
        {
            if (!IsNotSpeachColumn)
                GenXmlHelper.SetAttrByKey(GlobalNames.EquipDbFilePath,
                    new KeyValuePair<string, string>(XmlNames.AttrPower, Power.Value.ToString(CultureInfo.InvariantCulture)),
                    new KeyValuePair<string, string>(XmlNames.AttrHandle, Id));
            PreviousWire.SegmBetweenNodes.Where(x => !x.IsFake).ToList().ForEach(x => x.UpdateInDb(XmlNames.AttrIdSegmDescr, PreviousWire.Cable.Id));
        }

        /// <summary>
        /// Показ узла на его чертеже, если тот открыт: увеличение вокруг узла и выбор его блока.
        /// </summary>
        public void Focuse()
        {
            var dwgInfo = DwgHelper.GetProjectDwgsInfo(new List<string> { DwgId }).First();
            var doc = Application.DocumentManager.OfType<Document>().FirstOrDefault(x => x.Name == dwgInfo.Path);
            if (doc == null)
                return;

            Application.DocumentManager.MdiActiveDocument = doc;
            var k = dwgInfo.GetZoomWindowHalfSize / 4.0;
            ZoomClass.Zoom(new Point3d(InsertPoint.X - k, InsertPoint.Y + k, 0), new Point3d(InsertPoint.X + k, InsertPoint.Y - k, 0), new Point3d(), 1.0);
            if (MyExtensions.IsHandleValid(Id, out var eId))
                doc.Editor.SetImpliedSelection(new[] { eId });
        }

        private void OnPowerChanged(object sender, EventArgs e)
        {
            Power.ResetValidation();
            if (MainWindowViewModel.Current != null)
                MainWindowViewModel.Current.HasUnsavedChanges = true;
        }

        private void OnValidateSoundPress(object sender, EventArgs e)
        {
            SoundPressByDist.ResetValidation();
            var vm = MainWindowViewModel.Current;
            if (IsNotSpeachColumn || vm == null)
                return;

            var required = vm.BulidingNoise + vm.ReserveSoundPressure;
            if (SoundPressByDist.Value < required)
                SoundPressByDist.SetErrInfo($"Уровень звукового давления {Math.Round(SoundPressByDist.Value, 2)} дБА на расстоянии {vm.DistToCalcPoint} м " +
                                            $"ниже требуемого {required} дБА (фоновый шум {vm.BulidingNoise} дБА и запас {vm.ReserveSoundPressure} дБА)",
                    Status.Error, "недостаточный уровень звукового давления");
        }
    }
}
