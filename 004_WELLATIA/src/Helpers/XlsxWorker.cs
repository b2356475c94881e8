using System.Collections.Generic;
using System.Globalization;
using System;
using ModulesLibrary.utils;
using WELLATIA.Models;

namespace WELLATIA.Helpers
{
    /// <summary>
    /// Экспорт расчета уровня звукового давления линии в xlsx
    /// </summary>
    internal static class XlsxWorker
    {
        /// <summary>
        /// Строка на узел в порядке обхода. isDebug (есть отладочный шаблон в Assets): в строках
        /// еще величины расчета - сопротивления нагрузки узла и провода, ветвь.
        /// </summary>
        public static void Export(string fileName, List<Node> nodes, bool isDebug)
        {
            var excel = new Excel();
            var header = new List<string>
            {
                "Узел", "Марка", "Мощность, Вт", "Напряжение, В", "Звуковое давление на 1 м, дБА",
                "Звуковое давление в расчетной точке, дБА", "Длина провода, м", "Марка кабеля"
            };
            if (isDebug)
                header.AddRange(new[] { "Сопротивление нагрузки, Ом", "Сопротивление провода, Ом", "Ветвь" });
            excel.AddRow(header.ToArray());

            foreach (var node in nodes)
            {
                var row = new List<string>
                {
                    node.Name, node.Brand, Round(node.Power.Value), Round(node.Voltage), Round(node.SoundPress1M),
                    Round(node.SoundPressByDist.Value), Round(node.PreviousWire.Length), node.PreviousWire.SelectedBrand
                };
                if (isDebug)
                    row.AddRange(new[] { Round(node.Resistance), Round(node.PreviousWire.Resistance), node.PreviousWire.BranchName });
                excel.AddRow(row.ToArray());
            }

            excel.FileSave(fileName);
        }

        private static string Round(double value) => Math.Round(value, 2).ToString(CultureInfo.InvariantCulture);
    }
}
