/*
 * Handles a cabinet in the insert form. SetCondition proposes the next cabinet name, Validate
 * refuses an empty name or one already used as an equipment id, and WriteInsertFile writes the
 * cabinet's catalogue data and that name to the temporary insert file. The name is typed in the
 * fittings text box, which SetVisibility shows in place of the equipment panel.
 */
using Common.WPF;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using DRALAZA.Misc;
using DRALAZA.Models.ProjectModels;
using DRALAZA.ViewModels;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using System.Text;

namespace DRALAZA.Models.DatabaseModels
{
  public class CabinetItem : EquipmentItem
  {
    public CabinetItem(XElement element)
      : base(element)
    {

    }


    public override bool Validate(ViewConditionModel condition)
    {
      var res = base.Validate(condition);
      if (!res)
      {
        return false;
      }

      // Error markers are cleared and insertion is re-enabled before checking, so a corrected name
      // removes an earlier error.
      condition.FittingsLowerToolTip = null;
      condition.FittingsLowerToolTip = null;
      condition.FittingsLowerTextErrorVisibility = Visibility.Hidden;
      condition.FittingsLowerTextErrorVisibility = Visibility.Hidden;
      condition.InsertButtonEnabled = true;

      var name = condition.FittingsLowerText.Trim();
      if (string.IsNullOrEmpty(name))
      {
        condition.FittingsLowerTextErrorVisibility = Visibility.Visible;
        condition.FittingsLowerToolTip = "Неверно задано наименование шкафа!";
        condition.InsertButtonEnabled = false;
        res = false;
      }

      // Проверка по существующим оборудованиям
      if (GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "id")
                      .Where(x => x.ToLower() == name.ToLower()).Any())
      {
        // The comparison ignores case, so "ab1" clashes with an existing "AB1".
        condition.FittingsLowerTextErrorVisibility = Visibility.Visible;
        condition.FittingsLowerToolTip = $"Шкаф с именем \"{name}\" уже существует в проекте!";
        condition.InsertButtonEnabled = false;
        res = false;
      }

      return res;
    }



    public override void GetPropertiesFromSerializableItem(SerializableItem item)
    {
      base.GetPropertiesFromSerializableItem(item);
    }



    public override void WriteInsertFile(ViewConditionModel condition)
    {
      // Backslashes in the library path are doubled, so a\b becomes a\\b, before the path goes
      // into the ###-separated record.
      string argBias = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");

      // FileMode.CreateNew throws if the temporary file already exists, so it has to be gone
      // before each write.
      using (StreamWriter file = new StreamWriter(
        new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), Encoding.Default))
      {
        file.WriteLine(IdCat);
        file.WriteLine(UgoName);
        // The third line carries the cabinet name typed in the form; the fourth and seventh lines
        // are fixed zeros.
        file.WriteLine(condition.FittingsLowerText);
        file.WriteLine("0");
        file.WriteLine(Type.ToLower());
        file.WriteLine(Article + "###" + argBias + "###" + PositText);
        file.WriteLine("0");
      }
    }

    public override void SetCondition(ViewConditionModel condition)
    {
      base.SetCondition(condition);
      // The name prefix is the PositText of the first cabinet entry in the equipment list; First
      // throws when the list has none.
      string idCat = condition.Equipment
                              .Where(x => x.Type.ToLower() == ItemTypes.Cabinet)
                              .Select(x => x.PositText)
                              .First();
      // Existing cabinet ids in the project and that prefix go to Methods.GetNextName, whose
      // result is put in the name box as the proposal.
      condition.FittingsLowerText = Methods.GetNextName(condition.ProjectEquip
                                                            .OfType<CabinetProjectItem>()
                                                            .ToList().Select(x => x.Id), idCat);
    }

    public override void SetVisibility(ViewConditionModel condition)
    {
      // The base is not called here, so only these three settings change.
      condition.EquipmentVisibility = Visibility.Collapsed;
      condition.FittingsVisibility = Visibility.Visible;
      condition.FittingsLowerTextBlock = "Наименование шкафа:";
    }

    public override SerializableItem GetSerializableItem()
    {
      return base.GetSerializableItem();
    }

    public override void GetPropertiesFromCondition(ViewConditionModel condition)
    {
      // The base is not called; these fields are copied straight from the form.
      ConsiderFloorsAndSections = condition.ConsiderFloorsAndSections;
      RemoveDesignations = condition.RemoveDesignations;
      PositText = condition.PositionText;
      MountingHeight = condition.MountingHeight;
      CableHeight = condition.CableHeight;
      PositionFirstNum = condition.PositionFirstNum;
      PositionUserNum = condition.PositionUserNum;
      PositionLastNum = condition.PositionUserNum;
    }
  }
}
