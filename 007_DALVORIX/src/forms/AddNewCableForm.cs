/*
 * Checks the entered cable fields, builds a Cable with the next free numeric id, and refuses it
 * when its FullBrand already exists in the library. Otherwise it writes the cable to the library
 * file, logs it and closes. Decimal fields have commas turned into dots so the invariant-culture
 * check in IsPositiveNumber accepts input such as "0,75". The caller reads CreatedCable after the
 * form closes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;

namespace DALVORIX.forms
{
    /// <summary>
    /// Добавление новой марки кабеля в библиотеку кабелей проекта. Добавленный кабель встает сразу
    /// после записи "не назначено" (id "0"); при отмене CreatedCable остается null.
    /// </summary>
    public partial class AddNewCableForm : Form
    {
        /// <summary>
        /// Set only in BtnExecuteClick, after the library file has been written; the private setter
        /// keeps callers from changing it.
        /// </summary>
        public Cable CreatedCable { get; private set; }

        public AddNewCableForm()
        {
            InitializeComponent();
        }

        private void BtnExecuteClick(object sender, EventArgs e)
        {
            string brand = tbBrand.Text.Trim();
            string manufacturer = tbManufacturer.Text.Trim();
            string groupCnt = tbGroupCount.Text.Trim();
            string coresCount = tbCoresCount.Text.Trim();
            // The dot form is both what gets validated and what is stored in the Cable, e.g.
            // "0,75" becomes "0.75".
            string crossSectionCore = tbCrossSectionCore.Text.Trim().Replace(',', '.');
            string crossSectionCable = tbCrossSectionCable.Text.Trim().Replace(',', '.');
            string weight = tbWeight.Text.Trim().Replace(',', '.');

            if (brand == string.Empty || manufacturer == string.Empty)
            {
                MessageBox.Show("Не указаны марка кабеля или производитель!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Количество групп можно не указывать, количество жил и сечение жилы обязательны:
            // из них складывается описание кабеля (например "1x2x0,75").
            if (!IsPositiveInt(coresCount) || (groupCnt != string.Empty && !IsPositiveInt(groupCnt)) ||
                !IsPositiveNumber(crossSectionCore) ||
                (crossSectionCable != string.Empty && !IsPositiveNumber(crossSectionCable)) ||
                (weight != string.Empty && !IsPositiveNumber(weight)))
            {
                MessageBox.Show("Количество групп и жил - целые числа, сечения и масса - положительные числа!", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            var cablesLib = GenXmlHelper.GetCablesLibrary();
            // Новый id - следующий за наибольшим числовым id библиотеки.
            int newId = cablesLib.Select(x => int.TryParse(x.Id, out int id) ? id : 0).DefaultIfEmpty(0).Max() + 1;
            // Example: ids "0", "3", "12" and "x" give 0, 3, 12 and 0, so the new id is "13"; an
            // empty library gives "1".
            var cable = new Cable(newId.ToString(), tbName.Text.Trim(), brand, manufacturer, tbStandard.Text.Trim(),
                tbArticle.Text.Trim(), groupCnt, coresCount, crossSectionCore, crossSectionCable, "м", weight);
            // Списки кабелей в таблицах выбираются по тексту описания, поэтому оно должно быть
            // единственным в библиотеке.
            if (cablesLib.Any(x => x.FullBrand == cable.FullBrand))
            {
                MessageBox.Show($"Кабель {cable.FullBrand} уже есть в БД", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // The file is written before CreatedCable is set, so if this call throws, CreatedCable
            // stays null and the form stays open.
            GenXmlHelper.AddCableToDb(GlobalNames.CablesLibFilePath, cable);
            Logger.Info($"В БД кабелей добавлен кабель {cable.FullBrand} (id {cable.Id})");
            CreatedCable = cable;
            Close();
        }

        private void BtnExitClick(object sender, EventArgs e)
        {
            Close();
        }

        private static bool IsPositiveInt(string text)
        {
            // NumberStyles.None rejects signs, spaces and group separators, and the > 0 test
            // rejects "0"; empty text fails to parse.
            return int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out int value) && value > 0;
        }

        private static bool IsPositiveNumber(string text)
        {
            // AllowDecimalPoint with the invariant culture takes "1.5" but not "-1", "1e3" or
            // "1,5", which is why commas are replaced first.
            return double.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double value) && value > 0;
        }
    }
}
