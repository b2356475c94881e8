/*
 * Models a crate equipment entry that is loaded from XML without a master flag, and serves the
 * insert dialog. SetCondition lists the project's existing crate ids of this kind plus one new id
 * as selectable groups, preselects the first, and computes the next position number. SetVisibility
 * shows and enables the group list, and GetPropertiesFromCondition copies values back.
 * WriteInsertFile uses the same line layout as the other crates but ends the parameter line with
 * False and has no master field.
 */
using ModulesLibrary.Names;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.IO;
using System.Windows;
using DRALAZA.ViewModels;
using DRALAZA.Misc;
using ModulesLibrary.utils;
using DRALAZA.Models.ProjectModels;

namespace DRALAZA.Models.DatabaseModels
{
  public class MsrItem : EquipmentItem
  {
    #region Public Constructors

    /// <summary>
    /// Класс описывающий сущность крейта, загруженного из xml-файла.
    /// </summary>
    /// <param name="element">Элемент xml файла, из которого загружается крейт</param>
    public MsrItem(XElement element) : base(element)
    {
    }

    #endregion

    #region Methods

    public override void WriteInsertFile(ViewConditionModel condition)
    {
      // Backslashes are doubled, e.g. C:\lib becomes C:\\lib.
      var pathToXml = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");

      // CreateNew throws IOException if the temporary file already exists.
      using (var sw = new StreamWriter(new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), Encoding.Default))
      {
        sw.WriteLine(IdCat);
        sw.WriteLine(UgoName);
        sw.WriteLine(Methods.GetPositName(this));
        sw.WriteLine("0");
        sw.WriteLine(Type.ToLower());
        // Heights are normalised from comma to dot and parsed invariantly, e.g. "1,2" becomes 1.2;
        // unlike the other crates, no master flag is appended and USERI2 is not set.
        var instructions = double.Parse(CableHeight.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)
                                             + "###" +
                                             double.Parse(MountingHeight.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)
                                             + "###" + Article + "###" + Methods.GetPrefix(this) + "###" + pathToXml + "###" + PositType + "###" + condition.PositionText + "###" + false;

        sw.WriteLine(instructions);
        sw.WriteLine(condition.CurrentGroupNumber);
      }
    }


    public override void SetCondition(ViewConditionModel condition)
    {
      base.SetCondition(condition);
      condition.GroupNumbers.Clear();
      // Distinct ids are sorted with TryGetInt, e.g. ids 2, 1, 2 become 1, 2.
      var positNameList = condition.ProjectEquip.OfType<MsrProjectItem>().Select(x => x.Id).Distinct().OrderBy(x => x.TryGetInt()).ToList();
      var newGName = Methods.GetNextName(positNameList, "");
      // The new name goes after the sorted existing ids, so with no crates of this kind the list
      // holds only that new name.
      positNameList.Add(newGName);
      foreach (var item in positNameList)
      {
        condition.GroupNumbers.Add(item);
      }

      // The list always holds at least the new name, so index 0 is valid; the first existing group
      // is preselected rather than the new one.
      condition.CurrentGroupNumber = condition.GroupNumbers[0];

      var equipPositList = condition.ProjectEquip.Select(x => x.PositName);
      var prefix = Methods.GetPrefix(this);
      // The next position is computed over all project equipment, and the prefix is stripped to
      // leave the number part.
      condition.PositionLastNum = Methods.GetNextName(equipPositList, prefix);
      if (!string.IsNullOrEmpty(prefix))
      {
        condition.PositionLastNum = condition.PositionLastNum.Replace(prefix, "");
      }
    }

    public override void SetVisibility(ViewConditionModel condition)
    {
      base.SetVisibility(condition);
      condition.GroupNumbersVisibility = Visibility.Visible;
      condition.GroupNumbersEnabled = true;
      condition.PositionUserNumEnabled = false;
      condition.PositionFirstNumVisibility = Visibility.Hidden;
      condition.PositionUserNumVisibility = Visibility.Hidden;
      condition.RemoveDesignationsVisibility = Visibility.Hidden;
    }

    public override void GetPropertiesFromCondition(ViewConditionModel condition)
    {
      ConsiderFloorsAndSections = condition.ConsiderFloorsAndSections;
      RemoveDesignations = condition.RemoveDesignations;
      PositText = condition.PositionText;
      MountingHeight = condition.MountingHeight;
      CableHeight = condition.CableHeight;
      PositionFirstNum = condition.PositionFirstNum;
      PositionUserNum = condition.PositionUserNum;
      PositionLastNum = condition.PositionUserNum;
    }

    #endregion
  }
}
