/*
 * Models a riser fitting loaded from XML and drives the fitting part of the insert dialog. The
 * constructor takes the position prefix text from the UGO settings entry whose name matches.
 * SetCondition fills the riser combo box from the project's existing risers and adds a new name
 * built with that prefix. Validate checks the typed height and the chosen name before insertion,
 * and WriteInsertFile passes both to the shared fitting writer. Several overrides only defer to
 * the base class.
 */
using Common.WPF;
using ModulesLibrary.Names;
using DRALAZA.Misc;
using DRALAZA.Models.ProjectModels;
using DRALAZA.ViewModels;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using ModulesLibrary.utils;

namespace DRALAZA.Models.DatabaseModels
{
  public class RiserItem : FittingItem
  {
    #region Public Constructors

    /// <summary>
    /// Класс описывающий сущность стяка, загруженного из xml-файла.
    /// </summary>
    /// <param name="element">Элемент xml файла, из которого загружается стояк</param>
    public RiserItem(XElement element) : base(element)
    {
      FittingsComboBox = new ObservableCollectionAdv<string>();
      // Underscores and hyphens count as equal in UGO names; SingleOrDefault throws if two
      // settings entries match, and PositText becomes null if none does.
      PositText = BaseEquipmentItem.UgoSettingsList.SingleOrDefault(o => o.UgoName.Replace("_", "-") == UgoName.Replace("_", "-"))?.PositText;
    }

    #endregion

    #region Methods

    public override void GetPropertiesFromSerializableItem(SerializableItem item)
    {
      base.GetPropertiesFromSerializableItem(item);
    }

    public override bool Validate(ViewConditionModel condition)
    {
      // Base checks run first; if they fail, neither riser check runs.
      var result = base.Validate(condition);
      if (!result)
      {
        return false;
      }
      var lowerString = condition.FittingsLowerText.Trim().Replace(',', '.');
      var currentString = condition.CurrentFittingsComboBoxItem;
      // A comma is accepted as the decimal separator and the range -50 to 1000 is inclusive, so
      // "12,5" passes as 12.5 while "1500" or "abc" fails. Both checks run, so both errors can
      // show together.
      if (!double.TryParse(lowerString, System.Globalization.NumberStyles.Any, CultureInfo.InvariantCulture, out var height) || height > 1000 || height < -50)
      {
        condition.FittingsLowerTextErrorVisibility = Visibility.Visible;
        condition.FittingsLowerToolTip = $"Неверно задана высота стояка! \n Диапазон допустимых значений от -50 до 1000 м";
        condition.InsertButtonEnabled = false;
        result = false;
      }
      // Whitespace-only names are rejected, as are null or empty ones.
      if (string.IsNullOrEmpty(currentString) || currentString.Trim() == string.Empty)
      {
        condition.FittingsComboBoxErrorVisibility = Visibility.Visible;
        condition.FittingsComboBoxToolTip = "Не задано наименование стояка!";
        condition.InsertButtonEnabled = false;
        result = false;
      }
      return result;
    }
    
    public override void WriteInsertFile(ViewConditionModel condition)
    {
      // Uses the same normalisation as Validate, so the written height is the value that was
      // checked.
      var lowerString = condition.FittingsLowerText.Trim().Replace(',', '.');
      WriteFittingsInsertFile(condition, condition.CurrentFittingsComboBoxItem, lowerString);
    }

    public override void SetCondition(ViewConditionModel condition)
    {
      base.SetCondition(condition);
      var allRisers = condition.ProjectFittings.Where(x => x.Type.ToLower() == ItemTypes.Riser).ToList();
      // The most recently inserted riser is listed first; with no risers this is empty and nothing
      // is added.
      var theLast = allRisers.OrderByDescending(x => x.InsertTime).FirstOrDefault()?.Id ?? string.Empty;
      var equipPositList = theLast;
      if (theLast != string.Empty)
      {
        condition.FittingsComboBox?.Add(equipPositList);
      }
      // The remaining riser ids are ordered by their trailing number via LastNum and deduplicated,
      // skipping the one already placed first.
      var buff = allRisers.OrderBy(x => x.Id.LastNum()).Select(x => x.Id).Distinct().ToList();
      foreach (var item in buff)
      {
        if (item != equipPositList)
        {
          condition.FittingsComboBox?.Add(item);
        }
      }
      // The new name is derived from everything already in the combo box, with PositText as the
      // prefix, and is added last; First then selects the head of the list.
      var newName = Methods.GetNextName(condition.FittingsComboBox, PositText);
      condition.FittingsComboBox?.Add(newName);
      condition.CurrentFittingsComboBoxItem = condition.FittingsComboBox?.First();
    }

    public override void SetVisibility(ViewConditionModel condition)
    {
      base.SetVisibility(condition);
      condition.RiserInstallationHeightInfoVisibility = Visibility.Visible;
      condition.FittingsUpperTextBlock = "Доступные стояки:";
      condition.FittingsLowerTextBlock = "Высота стояка от нулевой точки:";
      condition.FittingsUpperTextBlockVisibility = Visibility.Visible;
      // Two UGO names show only the lower note, two others show only the upper note, and every
      // other riser shows both.
      if (UgoName == "TORVATIA-UGO-RISER-01" || UgoName == "TORVATIA-UGO-RISER-04")
      {
        condition.LowerNoteVisibility = Visibility.Visible;
      }
      else if (UgoName == "TORVATIA-UGO-RISER-03" || UgoName == "TORVATIA-UGO-RISER-06")
      {
        condition.UpperNoteVisibility = Visibility.Visible;
      }
      else
      {
        condition.UpperNoteVisibility = Visibility.Visible;
        condition.LowerNoteVisibility = Visibility.Visible;
      }
    }
    public override void GetPropertiesFromCondition(ViewConditionModel condition)
    {
      base.GetPropertiesFromCondition(condition);
    }
    public override SerializableItem GetSerializableItem()
    {
      return base.GetSerializableItem();
    }

    #endregion
  }
}
