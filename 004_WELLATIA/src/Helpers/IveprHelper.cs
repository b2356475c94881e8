/*
 * Loads the equipment library and the reference file for the supply rows into lazily built static
 * caches, and turns their XML elements into supply models, low-voltage devices and typed result
 * rows. GetDeviceByData builds one device row view model and lets saved user parameters override
 * its library currents. CalculatePossibleIvepr picks the first supply of a type whose limits fit
 * the load, then counts extension boxes for any capacity still missing. OnExportDocx writes each
 * calculation view into a Word document built from a template, as centered paragraphs followed by
 * a consumption table. The private caches are filled on first use and never reset in this class,
 * so later changes to the XML files are not seen by a running process.
 */
namespace WELLATIA.Helpers
{
    using ModulesLibrary;
    using ModulesLibrary.LsItems;
    using ModulesLibrary.Names;
    using ModulesLibrary.utils;
    using Novacode;
    using WELLATIA.Models;
    using WELLATIA.ViewModels;
    using WELLATIA.Views;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing.Text;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Xml.Linq;

    /// <summary>
    /// Помощник для расчета резервного питания
    /// </summary>
    public static class IveprHelper
    {
        /// <summary>
        /// Строка с собственным потреблением ИВЭПР от АКБ для фильтрации между остальным оборудованием
        /// </summary>
        public static string IveprSelfConsumptionNameString = "Собственное потребление ИВЭПР от АКБ";

        /// <summary>
        /// Equipment library XML, read from disk on the first access to DbEquip and reused
        /// afterwards; if loading throws, the field stays null and the next access tries again.
        /// </summary>
        private static XDocument _dbEquip;
        /// <summary>
        /// Reference XML for the result rows, loaded on first access to IveprInfo under the same
        /// rule as the library.
        /// </summary>
        private static XDocument _iveprInfo;
        /// <summary>
        /// Cache for GetIveprDataList; when the library has no root element it stays null, so the
        /// query runs again on the next call.
        /// </summary>
        private static List<Ivepr> _iveprDataList;
        /// <summary>
        /// Cache for GetLowVoltageEquipList, filled under the same rule as the supply list.
        /// </summary>
        private static List<Device> _lowVoltageEquipList;
        /// <summary>
        /// Cache for IveprResultTable; once built it is reused, so the Brs counts that
        /// CalculatePossibleIvepr writes into its rows stay on those shared row objects.
        /// </summary>
        private static List<IveprResultTableRow> _iveprResultTable;

        /// <summary>
        /// Документ с библиотекой оборудования
        /// </summary>
        public static XDocument DbEquip => _dbEquip
            ?? (_dbEquip = XDocument.Load(GlobalNames.EquipLibFilePath));

        /// <summary>
        /// Документ с информацие для ИВЭПР
        /// </summary>
        public static XDocument IveprInfo => _iveprInfo
            ?? (_iveprInfo = XDocument.Load(GlobalNames.IveprInfoFilePath));

        /// <summary>
        /// Список оборудования ИВЭПР для расчетов
        /// </summary>
        /// <returns>Список оборудования ИВЭПР для расчетов</returns>
        public static List<Ivepr> GetIveprDataList()
        {
            // Returns the list built on an earlier call; callers all receive this same list
            // instance, so a change made by one caller is seen by the others.
            if (_iveprDataList != null)
            {
                return _iveprDataList;
            }

            // Keeps only top-level library elements whose ugoName attribute equals one of the two
            // listed values; elements without the attribute are dropped, and each kept element
            // becomes an Ivepr.
            _iveprDataList = DbEquip.Root?
                .Elements()
                .Where(el =>
                {
                    var ugoName = el.Attribute("ugoName");
                    return ugoName != null
                        && (ugoName.Value == "RC-UGO-IP12-01" || ugoName.Value == "RC-UGO-IP24-01");
                })
                .Select(el => new Ivepr(el))
                .ToList();
            return _iveprDataList;
        }

        /// <summary>
        /// Список оборудования с низковольтным напряжением
        /// </summary>
        /// <returns>Список оборудования с низковольтным напряжением</returns>
        public static List<Device> GetLowVoltageEquipList()
        {
            if (_lowVoltageEquipList != null)
            {
                return _lowVoltageEquipList;
            }

            // Excludes the elements with the two ugoName values used by GetIveprDataList, keeps
            // those with at least one port offering power12, and after building each Device drops
            // any whose Article is null.
            _lowVoltageEquipList = DbEquip.Root?
                .Elements()
                .Where(el =>
                {
                    var ugoName = el.Attribute("ugoName");
                    if (ugoName != null)
                    {
                        if (ugoName.Value == "RC-UGO-IP12-01" || ugoName.Value == "RC-UGO-IP24-01")
                        {
                            return false;
                        }
                    }

                    // Count is null when the element has no ports child, and that case is rejected
                    // just like zero matching ports. Example: supportedLsType "ls;power12"
                    // matches, while "power120" does not, because whole tokens are compared after
                    // splitting on semicolons.
                    var count = el.Element("ports")?
                        .Elements()
                        .Count(e =>
                        {
                            var supportedLsType = e.Attribute("supportedLsType");
                            return supportedLsType?.Value.Split(';').Contains("power12") == true;
                        });

                    if (count == null || count <= 0)
                    {
                        return false;
                    }

                    return true;
                })
                .Select(el => new Device(el))
                .Where(el => el.Article != null)
                .ToList();

            return _lowVoltageEquipList;
        }

        /// <summary>
        /// Вернуть расчетное оборудование на основе переданных данных
        /// </summary>
        /// <param name="deviceData">Данные об оборудовании</param>
        /// <param name="distinctItemCount">Количество</param>
        /// <param name="userParams">Пользовательские параметры</param>
        /// <returns>Расчетное оборудование</returns>
        public static DeviceViewModel GetDeviceByData(Device deviceData, int distinctItemCount, UserParams userParams)
        {
            // A library current that is missing or not a number becomes 0, since ParseDouble
            // leaves the out value at zero when parsing fails.
            ParseDouble(deviceData.CurConsumpAlarm, out double alarmCurrent);
            ParseDouble(deviceData.CurConsumpStandby, out double standbyCurrent);

            // A saved parameter entry is used only when the device is marked editable and its
            // article appears in the current user parameters; if several entries share the
            // article, the first one wins.
            var itemFound = UserParamsSerializer.Current.DeviceParameters
                .Select(x => x.Article)
                .Contains(deviceData.Article)
                && deviceData.IsEditable == true
                ? UserParamsSerializer.Current.DeviceParameters
                    .First(x => x.Article == deviceData.Article)
                : null;

            var editableAlarmCurrent = 0d;
            var editableStandbyCurrent = 0d;

            // Each override is decided on its own: a saved alarm current replaces the library
            // value only if it parses, and the standby current is checked separately, so one value
            // can come from the user and the other from the library.
            var isEditableAlarmCurrentExists = itemFound != null
                && ParseDouble(itemFound.CurConsumpAlarm, out editableAlarmCurrent);
            var isEditableStandbyCurrentExists = itemFound != null
                && ParseDouble(itemFound.CurConsumpStandby, out editableStandbyCurrent);

            // Brand replaces the library name when it is not empty, the standby current goes to
            // OrderCurrent, and a voltage such as "12/24" becomes the list ["12", "24"]; a null
            // voltage gives a null list.
            var device = new DeviceViewModel
            {
                IsEditable = deviceData.IsEditable == true,
                Article = deviceData.Article,
                AlarmCurrent = isEditableAlarmCurrentExists ? editableAlarmCurrent : alarmCurrent,
                Name = string.IsNullOrEmpty(deviceData.Brand) ? deviceData.Name : deviceData.Brand,
                Count = distinctItemCount,
                OrderCurrent = isEditableStandbyCurrentExists ? editableStandbyCurrent : standbyCurrent,
                Voltage = deviceData.Voltage?.Split('/').ToList(),
            };

            // Обновление доп полей ViewModel
            var userParamsResult = new UserParamsResult();
            // The derived values of the view model are computed only after all base fields above
            // are set, from a result object filled from the passed user parameters.
            userParamsResult.GetDataFromUserParams(userParams);
            device.UpdateValues(userParamsResult);

            return device;
        }

        /// <summary>
        /// Экспорт в .docx
        /// </summary>
        /// <param name="iveprItemViews">Список дополнительных итемов резервирований для экспорта</param>
        /// <param name="fileName">Имя экспортируемого файла</param>
        /// <param name="exportPath">Путь для экспорта</param>
        public static void OnExportDocx(List<IveprItemView> iveprItemViews, string fileName, string exportPath)
        {
            // The extension is appended before the name is joined to the export folder, so
            // fileName is expected without an extension.
            fileName += ".doc";
            var fileSavePath = Path.Combine(exportPath, fileName);

            // The template and the font files are looked up in Modules/Assets under the parent of
            // the assembly directory.
            var iveprAssetsDirectory = Path.Combine(Utils.AssemblyDirectoryParent, "Modules", "Assets");
            var document = DocX.Load(Path.Combine(iveprAssetsDirectory, "IveprTemplate.dotx"));

            var fonts = new PrivateFontCollection();
            fonts.AddFontFile(Path.Combine(iveprAssetsDirectory, "isocpeui.ttf"));
            fonts.AddFontFile(Path.Combine(iveprAssetsDirectory, "isocpeur.ttf"));

            foreach (var itemView in iveprItemViews)
            {
                // Collects every cell that receives text, so centering can be applied to all of
                // them in one pass after the table is complete.
                var cellCollection = new List<Cell>();

                // Перемещение и вывод доп информации
                if (!(itemView.DataContext is IveprItemViewModel viewModel)) continue;

                // Item views whose DataContext is not an IveprItemViewModel were skipped above;
                // for the rest, one text is appended to this paragraph for each selected supply
                // type flag.
                var extInfoParagraph = document.InsertParagraph();
                extInfoParagraph.Alignment = Alignment.center;
                if (viewModel.Ivepr12AddrIsSelected) extInfoParagraph.Append("Используются адресные ИВЭПР 12В");
                if (viewModel.Ivepr12NoaddrIsSelected) extInfoParagraph.Append("Используются неадресные ИВЭПР 12В");
                if (viewModel.Ivepr24IsSelected) extInfoParagraph.Append("Используются неадресные ИВЭПР 24В");

                var timeReserveParagraph = document.InsertParagraph();
                timeReserveParagraph.Alignment = Alignment.center;
                timeReserveParagraph
                    .Append($"{viewModel.OrderTime} ч. в дежурном режиме + {viewModel.AlarmTime} ч. в режиме тревоги ");

                var foundIveprParagraph = document.InsertParagraph();
                foundIveprParagraph.Alignment = Alignment.center;
                // The suggested supply is listed once, then one paragraph follows for each
                // extension box type whose count is not zero; SuggestedIvepr must not be null at
                // this point.
                foundIveprParagraph.Append($"{viewModel.SuggestedIvepr.Name} - 1 шт,");
                foreach (var kvp in viewModel.SuggestedIvepr.Brs.Where(x => x.Value != 0))
                {
                    var brParagraph = document.InsertParagraph();
                    brParagraph.Alignment = Alignment.center;
                    brParagraph.Append($"{kvp.Key} - {kvp.Value} шт,");
                }

                // Вывод таблицы потребления
                var table = document.AddTable(3, 6);

                // 1 row

                table.Rows[0].MergeCells(2, 5);

                // 2 row

                table.Rows[1].MergeCells(2, 3);
                // The first merge leaves five cells, so the former columns 4 and 5 are now at
                // indices 3 and 4; this second merge joins them, leaving two cells of two columns
                // each, which is why the headers below use indices 2 and 3.
                table.Rows[1].MergeCells(3, 4);

                // 1 cell
                table.MergeCellsInColumn(0, 0, 2);

                // 2 cell
                table.MergeCellsInColumn(1, 0, 2);

                // The three header rows are now set: columns 0 and 1 are merged vertically for
                // name and count, row 0 has one current header over columns 2 to 5, row 1 has
                // standby and alarm headers, and row 2 has unit and total labels in all four
                // current columns.
                table.Alignment = Alignment.center;

                cellCollection.Add(table.Rows[0].Cells[0]);
                cellCollection.Add(table.Rows[0].Cells[1]);
                cellCollection.Add(table.Rows[0].Cells[2]);

                cellCollection.Add(table.Rows[1].Cells[2]);
                cellCollection.Add(table.Rows[1].Cells[3]);

                cellCollection.Add(table.Rows[2].Cells[2]);
                cellCollection.Add(table.Rows[2].Cells[3]);
                cellCollection.Add(table.Rows[2].Cells[4]);
                cellCollection.Add(table.Rows[2].Cells[5]);

                table.Rows[0].Cells[0].Paragraphs[0]
                    .Append("Прибор или устройство пожарной сигнализации");
                table.Rows[0].Cells[1].Paragraphs[0]
                    .Append("Кол.");
                table.Rows[0].Cells[2].Paragraphs[0]
                    .Append("Потребляемый ток, А");

                table.Rows[1].Cells[2].Paragraphs[0]
                    .Append("Дежурный режим");
                table.Rows[1].Cells[3].Paragraphs[0]
                    .Append("Режим тревоги");

                table.Rows[2].Cells[2].Paragraphs[0]
                    .Append("Ед");
                table.Rows[2].Cells[3].Paragraphs[0]
                    .Append("Суммарно");
                table.Rows[2].Cells[4].Paragraphs[0]
                    .Append("Ед");
                table.Rows[2].Cells[5].Paragraphs[0]
                    .Append("Суммарно");

                // The self-consumption entry is found by exact name, kept out of the device rows
                // and the totals, and shown only in the last table row; First throws if no device
                // has that name.
                var devices = viewModel.Devices
                    .Where(x => x.Name != IveprSelfConsumptionNameString)
                    .ToList();
                var iveprDevice = viewModel.Devices
                    .First(x => x.Name == IveprSelfConsumptionNameString);

                foreach (var device in devices)
                {
                    // Each device adds a six-column row: name, count, unit and total standby
                    // current, then unit and total alarm current.
                    var row = table.InsertRow();
                    for (var i = 0; i < 6; i++)
                    {
                        cellCollection.Add(row.Cells[i]);
                    }

                    row.Cells[0].Paragraphs[0].Append(device.Name);
                    row.Cells[1].Paragraphs[0].Append(device.Count.ToString());
                    row.Cells[2].Paragraphs[0].Append(device.OrderCurrent.ToSpecifiedString());
                    row.Cells[3].Paragraphs[0].Append(device.OrderCurrentTotal.ToSpecifiedString());
                    row.Cells[4].Paragraphs[0].Append(device.AlarmCurrent.ToSpecifiedString());
                    row.Cells[5].Paragraphs[0].Append(device.AlarmCurrentTotal.ToSpecifiedString());
                }

                // The standby and alarm totals sum the per-device totals of the listed devices
                // only; ResultCurrent is summed separately for the required capacity cell.
                var totalOrderCurrentString = devices
                    .Select(x => x.OrderCurrentTotal)
                    .Sum()
                    .ToSpecifiedString();
                var totalAlarmCurrentString = devices
                    .Select(x => x.AlarmCurrentTotal)
                    .Sum()
                    .ToSpecifiedString();
                var totalCurrentString = devices
                    .Select(x => x.ResultCurrent)
                    .Sum()
                    .ToSpecifiedString();

                // Суммарное токопотребление
                var totalCurrentRow = table.InsertRow();
                // Each merge shifts the later indices: from six cells, joining 0 and 1 leaves
                // five, joining 1 and 2 combines former columns 2 and 3, and joining 2 and 3
                // combines former columns 4 and 5, so the three cells sit under name plus count,
                // standby and alarm.
                totalCurrentRow.MergeCells(0, 1);
                totalCurrentRow.MergeCells(1, 2);
                totalCurrentRow.MergeCells(2, 3);
                cellCollection.Add(totalCurrentRow.Cells[0]);
                cellCollection.Add(totalCurrentRow.Cells[1]);
                cellCollection.Add(totalCurrentRow.Cells[2]);
                totalCurrentRow.Cells[0].Paragraphs[0]
                    .Append($"Суммарное токопотребление, А (с учетом запаса в {viewModel.CurrentReserveValue} %)");
                totalCurrentRow.Cells[1].Paragraphs[0].Append(totalOrderCurrentString);
                totalCurrentRow.Cells[2].Paragraphs[0].Append(totalAlarmCurrentString);

                // Необходимая ёмкость АКБ
                var requiredAkbCapacityRow = table.InsertRow();
                // Leaves two cells, a label over columns 0 and 1 and one value cell spanning the
                // four current columns.
                requiredAkbCapacityRow.MergeCells(0, 1);
                requiredAkbCapacityRow.MergeCells(1, 4);
                cellCollection.Add(requiredAkbCapacityRow.Cells[0]);
                requiredAkbCapacityRow.Cells[0].Paragraphs[0]
                    .Append($"Необходимая емкость АКБ, Ач (с учетом запаса в {viewModel.TimeReserveValue} %)");
                cellCollection.Add(requiredAkbCapacityRow.Cells[1]);
                requiredAkbCapacityRow.Cells[1].Paragraphs[0].Append(totalCurrentString);

                // Суммарная ёмкость АКБ в ИВЭПР и БР, Ач
                double totalAkbCapacity = viewModel.Brs
                    .Where(x => x.Name != "Суммарная ёмкость АКБ в ИВЭПР и БР, Ач"
                                && x.Name != "Запас, Ач")
                    .Select(x => int.Parse(x.C) * int.Parse(x.Count))
                    .Sum()
                    + viewModel.SuggestedIvepr.IveprC;
                // The nominal capacity above adds C times Count for each Brs row except the two
                // summary rows, then the supply's own IveprC; C and Count must be integer strings
                // or int.Parse throws. Example: rows with C 40 and Count 1 and with C 17 and Count
                // 2, plus IveprC 14, give 40 + 34 + 14 = 88.
                var totalAkbCapacityRow = table.InsertRow();
                totalAkbCapacityRow.MergeCells(0, 1);
                totalAkbCapacityRow.MergeCells(1, 4);
                cellCollection.Add(totalAkbCapacityRow.Cells[0]);
                totalAkbCapacityRow.Cells[0].Paragraphs[0]
                    .Append("Суммарная номинальная емкость АКБ, Ач");
                cellCollection.Add(totalAkbCapacityRow.Cells[1]);
                totalAkbCapacityRow.Cells[1].Paragraphs[0].Append(totalAkbCapacity.ToSpecifiedString());

                // Собственное потребление ИВЭПР от АКБ
                var iveprSelfConsumptionRow = table.InsertRow();
                iveprSelfConsumptionRow.MergeCells(0, 1);
                iveprSelfConsumptionRow.MergeCells(1, 4);
                cellCollection.Add(iveprSelfConsumptionRow.Cells[0]);
                iveprSelfConsumptionRow.Cells[0].Paragraphs[0]
                    .Append("Собственное потребление ИВЭПР от АКБ, Ач");
                cellCollection.Add(iveprSelfConsumptionRow.Cells[1]);
                // The self-consumption figure is that entry's ResultCurrent, formatted like the
                // other values in the table.
                iveprSelfConsumptionRow.Cells[1].Paragraphs[0].Append(iveprDevice.ResultCurrent.ToSpecifiedString());

                // Header, data and summary cells collected above are centered horizontally and
                // vertically; only the first paragraph of each cell is aligned.
                foreach (var cell in cellCollection)
                {
                    cell.VerticalAlignment = Novacode.VerticalAlignment.Center;
                    cell.Paragraphs[0].Alignment = Alignment.center;
                }

                // The table is appended after this item's paragraphs, so each item view produces
                // its own text block followed by its own table.
                document.InsertTable(table);
            }

            // В случае если папка для экспорта не существует - создать ее
            if (!Directory.Exists(exportPath))
            {
                // The folder is created before the file check, so a new path can be saved to
                // directly.
                Directory.CreateDirectory(exportPath);
            }

            if (File.Exists(fileSavePath))
            {
                // If the file exists and the user declines to replace it, nothing is saved and the
                // open-folder question is not asked.
                if (MessageBoxResult.Yes == MessageBox.Show(
                    "Папка уже содержит файл с таким названием, заменить?",
                    "Внимание",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Exclamation))
                {
                    document.SaveAs(fileSavePath);

                    if (MessageBoxResult.Yes == MessageBox.Show(
                        "Открыть папку с результатами экспорта?",
                        "Внимание",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Question))
                    {
                        // Opens the export folder through the shell.
                        Process.Start(exportPath);
                    }
                }
            }
            else
            {
                // A new file is saved without asking, then the same open-folder question follows.
                document.SaveAs(fileSavePath);

                if (MessageBoxResult.Yes == MessageBox.Show(
                    "Открыть папку с результатами экспорта?",
                    "Внимание",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question))
                {
                    Process.Start(exportPath);
                }
            }
        }

        #region Таблица ИВЭПР вычислений

        /// <summary>
        /// Таблица расчетных ИВЭПР для вычислений
        /// </summary>
        public static List<IveprResultTableRow> IveprResultTable
        {
            get
            {
                // The table is built once; groups with missing nodes add no rows, and a document
                // without a root yields an empty list that is still cached.
                if (_iveprResultTable != null)
                {
                    return _iveprResultTable;
                }

                var returnList = new List<IveprResultTableRow>();
                if (IveprInfo.Root != null)
                {
                    // Rows are added group by group in the order Iveprs12Addr, Iveprs12Noaddr,
                    // Iveprs24, and each element is tagged with Addr12, Noaddr12 or Noaddr24 to
                    // match its group.
                    var iveprs12AddrNode = IveprInfo.Root.Element("Iveprs12Addr");
                    var iveprs12NoaddrNode = IveprInfo.Root.Element("Iveprs12Noaddr");
                    var iveprs24Node = IveprInfo.Root.Element("Iveprs24");

                    if (iveprs12AddrNode != null)
                    {
                        foreach (var el in iveprs12AddrNode.Elements())
                        {
                            returnList.Add(new IveprResultTableRow(el, IveprType.Addr12));
                        }
                    }

                    if (iveprs12NoaddrNode != null)
                    {
                        foreach (var el in iveprs12NoaddrNode.Elements())
                        {
                            returnList.Add(new IveprResultTableRow(el, IveprType.Noaddr12));
                        }
                    }

                    if (iveprs24Node != null)
                    {
                        foreach (var el in iveprs24Node.Elements())
                        {
                            returnList.Add(new IveprResultTableRow(el, IveprType.Noaddr24));
                        }
                    }
                }

                _iveprResultTable = returnList;
                return _iveprResultTable;
            }
        }

        #endregion

        /// <summary>
        /// Рассчитать ИВЭПР
        /// </summary>
        /// <param name="current">Ток в Амперах</param>
        /// <param name="c">Ёмкость в Ач</param>
        /// <param name="type">Тип ИВЭПР</param>
        /// <returns>Рассчитанный ИВЭПР</returns>
        public static IveprResultTableRow CalculatePossibleIvepr(double current, double c, IveprType type)
        {
            var suggestedIvepr = IveprResultTable
                .Where(x => x.Type == type)
                .OrderBy(x => x.Order)
                .ToList()
                .FirstOrDefault(x => (x.IsBrNeedCalc && current <= x.I)
                                     || (current <= x.I && c <= x.C));
            // Counts are written into the Brs dictionary of the row held in IveprResultTable
            // itself, so they replace the counts from any earlier call that picked the same row.
            if (suggestedIvepr != null && suggestedIvepr.IsBrNeedCalc)
            {
                switch (type)
                {
                    case IveprType.Addr12:
                    case IveprType.Noaddr12:
                    case IveprType.Any:

                        {
                            // The capacity still needed after the supply's own batteries is split
                            // into whole 80 Ah blocks plus a remainder. Example: c = 200, IveprC =
                            // 34 gives akbMulti = 2 and akbDiff = 6. A negative shortfall is
                            // treated as zero, so no extension boxes are added for it.
                            var akbMulti = (int)Math.Floor(Math.Max(c - suggestedIvepr.IveprC, 0) / 80);
                            var akbDiff = Math.Max(c - suggestedIvepr.IveprC, 0) - 80 * akbMulti;

                            // The remainder picks at most one of the four smaller boxes, by the
                            // range (0, 14], (14, 24], (24, 34] or (34, 52]; above 52 one more
                            // 2х40 box is added instead. In the example above, the remainder 6
                            // selects the box with 2х7 batteries and the 2х40 count is 2, while a
                            // remainder of 60 selects no small box and gives akbMulti + 1. A zero
                            // remainder adds no small box.
                            suggestedIvepr.Brs["БР12 2х12 с АКБ 2х7"] = akbDiff <= 14 && akbDiff > 0 ? 1 : 0;
                            suggestedIvepr.Brs["БР12 2х12"] = akbDiff <= 24 && akbDiff > 14 ? 1 : 0;
                            suggestedIvepr.Brs["БР12 2х17"] = akbDiff <= 34 && akbDiff > 24 ? 1 : 0;
                            suggestedIvepr.Brs["БР12 2х40 с АКБ 2х26"] = akbDiff <= 52 && akbDiff > 34 ? 1 : 0;
                            suggestedIvepr.Brs["БР12 2х40"] = akbDiff > 52 ? akbMulti + 1 : akbMulti;

                            break;
                        }

                    case IveprType.Noaddr24:
                        {
                            // For Noaddr24 the shortfall is split into 17 Ah blocks instead.
                            // Example: c 50 and IveprC 7 leave 43, so akbMulti is 2 and akbDiff is
                            // 9.
                            var akbMulti = (int)Math.Floor(Math.Max(c - suggestedIvepr.IveprC, 0) / 17);
                            var akbDiff = Math.Max(c - suggestedIvepr.IveprC, 0) - 17 * akbMulti;

                            // A remainder above 12 adds one more 2х17 box, one in (7, 12] adds a
                            // 2х12 box, and one in (0, 7] adds the box with 2х7 batteries; for the
                            // remainder 9 above, the result is two 2х17 boxes and one 2х12 box.
                            suggestedIvepr.Brs["БР24 2х17"] = akbDiff > 12 ? akbMulti + 1 : akbMulti;
                            suggestedIvepr.Brs["БР24 2х12"] = akbDiff <= 12 && akbDiff > 7 ? 1 : 0;
                            suggestedIvepr.Brs["БР24 2х12 с АКБ 2х7"] = akbDiff <= 7 && akbDiff > 0 ? 1 : 0;

                            break;
                        }
                }
            }

            return suggestedIvepr;
        }

        /// <summary>
        /// Округление до 4 знаков после запятой
        /// </summary>
        /// <param name="num">Число</param>
        /// <returns>Округленное</returns>
        public static string ToSpecifiedString(this double num)
        {
            // Formats with at most four decimals, a dot separator from the invariant culture and
            // no trailing zeros, rounding the rest: 1.23456 gives "1.2346", 0.5 gives "0.5", 2
            // gives "2" and 0.00004 gives "0".
            return num.ToString("##0.####", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Перевод строкового представления числа в дабл
        /// </summary>
        /// <param name="s">Число в виде строки</param>
        /// <param name="value">Ссылка на переменную, содержащую результат преобразования</param>
        /// <returns>Успешность</returns>
        public static bool ParseDouble(string s, out double value)
        {
            // Null is treated as empty text, which fails to parse and leaves value at 0. Commas
            // become dots, so both "0,15" and "0.15" give 0.15; since NumberStyles.Any also allows
            // grouping, "1,000" turns into "1.000" and parses as 1.
            s = s ?? string.Empty;
            return double.TryParse(s.Replace(",", "."), NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        /// <summary>
        /// Получить ключ элемента из объекта Ls
        /// </summary>
        /// <param name="lse">Объект lse</param>
        /// <returns>Ключ элемента</returns>
        public static string GetLsKey(this Ls lse)
        {
            // Joins name, user name and type with underscores; a null part adds empty text, so a
            // null UserName gives a key like "A__T" with a doubled underscore.
            return lse.Name + "_" + lse.UserName + "_" + lse.Type;
        }

        /// <summary>
        /// Клонирование словаря
        /// </summary>
        /// <param name="dict">Дикт</param>
        /// <returns>Клонированный словарь</returns>
        public static Dictionary<string, int> CloneDictionary(this Dictionary<string, int> dict)
        {
            // Copies every pair into a new dictionary that uses the default key comparer; int
            // values are copied as they are, so edits to the clone leave the source untouched. A
            // null source throws when enumerated.
            var returnDict = new Dictionary<string, int>();
            foreach (var kvp in dict)
            {
                returnDict.Add(kvp.Key, kvp.Value);
            }

            return returnDict;
        }
    }
}
