/*
 * Handles a break fitting in the insert form. It checks the entered break length and name, offers
 * in a combo box the break names the user may pick, and writes the insert file through the shared
 * fittings writer. SetCondition seeds the combo box and the default length, and Validate and
 * WriteInsertFile later read those same condition fields after the user has edited them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using DRALAZA.Misc;
using DRALAZA.Models.ProjectModels;
using DRALAZA.ViewModels;

namespace DRALAZA.Models.DatabaseModels {
  public class BreakItem : FittingItem {

    public BreakItem(XElement element) : base(element) {
      FittingsComboBox = new ObservableCollectionAdv<string>();
      // PositText is looked up in the UGO settings with '_' and '-' treated as equal, so "A_1"
      // matches "A-1". It stays null when nothing matches, and SingleOrDefault throws if more than
      // one setting matches.
      PositText = BaseEquipmentItem.UgoSettingsList
                                   .SingleOrDefault(o => o.UgoName.Replace("_", "-") == UgoName.Replace("_", "-"))
                                  ?.PositText;
    }

    public override void GetPropertiesFromSerializableItem(SerializableItem item) {
      base.GetPropertiesFromSerializableItem(item);
    }

    public override bool Validate(ViewConditionModel condition) {
      // When the base checks fail, the break-specific checks are skipped and their error markers
      // are left as they were.
      var res = base.Validate(condition);
      if (!res) {
        return false;
      }

      // A comma becomes a dot and the text is parsed with the invariant culture, so "12,5" and
      // "12.5" both give 12.5. The accepted range is 0 to 250000 inclusive.
      string fittingsLowerText = condition.FittingsLowerText.Trim().Replace(',', '.');
      string id = condition.CurrentFittingsComboBoxItem.Trim();

      if (!double.TryParse(fittingsLowerText,
                           System.Globalization.NumberStyles.Any,
                           System.Globalization.CultureInfo.InvariantCulture,
                           out double breakLength) ||
          breakLength > 250000 ||
          breakLength < 0) {
        // Each failed check marks its field, sets its tooltip and disables insertion but does not
        // return, so every problem is shown at once.
        condition.FittingsLowerTextErrorVisibility = Visibility.Visible;
        condition.FittingsLowerToolTip = "Неверно задана длина разрыва!  \n Диапазон допустимых значений от 0 до 250 000 м";
        condition.InsertButtonEnabled = false;
        res = false;
      }

      if (id.Trim() == string.Empty) {
        condition.FittingsComboBoxErrorVisibility = Visibility.Visible;
        condition.FittingsComboBoxToolTip = "Не задано наименование разрыва!";
        condition.InsertButtonEnabled = false;
        res = false;
      }

      // Ids in the fittings database are matched without regard to case. The name is refused only
      // once it already occurs two or more times, so a name present once can still be inserted.
      if (GenXmlHelper.GetAttrListTag(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "id")
                      .Where(x => x.ToLower() == id.ToLower())
                      .Count() >= 2) {
        condition.FittingsComboBoxErrorVisibility = Visibility.Visible;
        condition.FittingsComboBoxToolTip = $"Кол-во разрывов с именем \"{id}\" достигло максимально возможного!";
        condition.InsertButtonEnabled = false;
        res = false;
      }

      return res;
    }

    public override void WriteInsertFile(ViewConditionModel condition) {
      // Only the length is normalised here; the name is passed exactly as held in
      // CurrentFittingsComboBoxItem.
      string breakLength = condition.FittingsLowerText.Trim().Replace(',', '.');
      WriteFittingsInsertFile(condition, condition.CurrentFittingsComboBoxItem, breakLength);
    }

    public override void SetCondition(ViewConditionModel condition) {
      base.SetCondition(condition);
      var breakNames = condition.ProjectFittings
                                .Where(x => x.Type.ToLower() == ItemTypes.Break)
.ToList();
      var prevItemNames = new List<string>();

      //Записали введенные значения ранее
      foreach (FittingProjectItem fittingsProjDbItem in breakNames) {
        // A break id is offered again only when exactly one project break carries it, so an id
        // already used twice is left out. The insert time is appended after "###" so the list can
        // be sorted.
        if (breakNames.Count(breakName => breakName.Id == fittingsProjDbItem.Id) == 1) {
          prevItemNames.Add(fittingsProjDbItem.Id + "###" + fittingsProjDbItem.InsertTime);
        }
      }

      // The first PositText plus a number not yet used by any project break becomes the new free
      // name; with X1 and X2 taken it is X3. It gets no insert time.
      for (int i = 1; i < 100000; ++i) {
        string id = PositText + i;
        if (!condition.ProjectFittings
                      .Where(x => x.Type.ToLower() == ItemTypes.Break)
                      .Select(x => x.Id)
                      .Distinct()
                      .Contains(id)) {
          prevItemNames.Add(id + "###");
          break;
        }
      }

      // The length field is reset to 0 each time the form is prepared.
      condition.FittingsLowerText = "0";
      condition.FittingsComboBox?.Clear();

      // Entries are ordered by insert time, latest first, and the free name has an empty time, so
      // it sorts last. The time is the part after "###".
      foreach (string s in prevItemNames.OrderByDescending(x => x.Split(new[] {"###"}, StringSplitOptions.None)[1])
                                        .Select(x => x.Split(new[] {'#'})[0])
                                        .Distinct()) {
        // Splitting on '#' keeps only the id, and Distinct drops repeats, so each name appears
        // once in the combo box.
        condition.FittingsComboBox?.Add(s);
      }

      // The top entry, the latest inserted break or else the free name, is preselected. With no
      // combo box the selection becomes null.
      condition.CurrentFittingsComboBoxItem = condition.FittingsComboBox?.First();
    }

    public override void SetVisibility(ViewConditionModel condition) {
      base.SetVisibility(condition);
      condition.FittingsUpperTextBlock = "Доступные разрывы:";
      condition.FittingsLowerTextBlock = "Длина разрыва:";
      condition.FittingsUpperTextBlockVisibility = Visibility.Visible;
    }

    public override void GetPropertiesFromCondition(ViewConditionModel condition) {
      base.GetPropertiesFromCondition(condition);
    }

    public override SerializableItem GetSerializableItem() {
      return base.GetSerializableItem();
    }

  }

}
