/*
 * Models a crate equipment entry that is loaded from XML with an optional isMaster flag, and
 * serves the insert dialog. SetCondition gives a master the next free master id as its group,
 * gives a slave the group "-1", and computes the next position number. SetVisibility adjusts two
 * dialog controls, and GetPropertiesFromCondition copies entered values back. WriteInsertFile
 * writes these values to the temporary insert file, together with a ceiling-height index looked up
 * by UGO name prefix.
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
using DRALAZA.Models.ProjectModels;
using ModulesLibrary.utils;

namespace DRALAZA.Models.DatabaseModels
{
  public class MrkItem : EquipmentItem
  {
    #region Properties

    /// <summary>
    /// False unless the XML element has an isMaster attribute; it controls the group number and the
    /// USERI2 value written on insert.
    /// </summary>
    public bool IsMaster { get; set; }

    #endregion


    #region Public Constructors

    /// <summary>
    /// Класс описывающий сущность крейта, загруженного из xml-файла.
    /// </summary>
    /// <param name="element">Элемент xml файла, из которого загружается крейт</param>
    public MrkItem(XElement element) : base(element)
    {
      var mrkMasterProp = element.Attribute("isMaster");
      if (mrkMasterProp != null)
      {
        IsMaster = bool.Parse(mrkMasterProp.Value);
      }
    }

    #endregion

    #region Methods

    public override void WriteInsertFile(ViewConditionModel condition)
    {
      var pathToXml = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");

      //определяем высоту потолка для Инфо-миграф и рекламный-миграф-LCD65 (возвращает номер из списка 1,2,3,4)
      var ceilingHeight = "";
      // Each key is a set of UGO name prefixes; if several keys match, the last match wins, and if
      // none match the value stays empty.
      foreach (var itemInfo in ModulesLibrary.Utils.GlobalData.CellingHeightDict.Keys)
      {
        if (itemInfo.Any(ugoPrefix => UgoName.StartsWith(ugoPrefix)))
        {
          // IndexOf is zero based, so adding 1 gives a 1-based position: the third listed height
          // yields "3", and a value not in the list gives -1 and thus "0".
          ceilingHeight = (ModulesLibrary.Utils.GlobalData.CellingHeightDict[itemInfo].IndexOf(condition.CurrentCeilingHeightValue) + 1).ToString();
        }
      }

      // CreateNew throws IOException if the temporary file is still present.
      using (var sw = new StreamWriter(new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), Encoding.Default))
      {
        sw.WriteLine(IdCat);
        sw.WriteLine(UgoName);
        sw.WriteLine(Methods.GetPositName(this));
        sw.WriteLine("0");
        sw.WriteLine(Type.ToLower());
        // A "*" in a height becomes "0" before parsing, so "*" reads as 0, and commas become dots.
        // The flag after the position text is True only when PortsCount is exactly "0", and the
        // ceiling index comes last.
        var instructions = double.Parse(CableHeight.Replace(",", ".").Replace("*", "0"), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)
                                             + "###" +
                                             double.Parse(MountingHeight.Replace(",", ".").Replace("*", "0"), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)
                                             + "###" + Article + "###" + Methods.GetPrefix(this) + "###" + pathToXml + "###" + PositType + "###" + condition.PositionText + "###" + (PortsCount == "0") + "###" + IsMaster + "###" + ceilingHeight;

        sw.WriteLine(instructions);
        sw.WriteLine(condition.CurrentGroupNumber);
        AcadVariables.SetSystemVariable("USERI2", IsMaster ? "1" : "0");                                      //Таким образом передается инфо между плагином, и lsp скриптом
      }
    }

    public override void SetCondition(ViewConditionModel condition)
    {
      base.SetCondition(condition);
      if (!IsMaster)
      {
        // Slaves get no group of their own; "-1" is what WriteInsertFile writes as the group line.
        condition.CurrentGroupNumber = "-1";
      }
      else
      {
        // Only project crates already marked as masters count, so a new master is named after
        // theirs.
        var itemList = condition.ProjectEquip.OfType<MrkProjectItem>().Where(x => x.IsMaster).Select(x => x.Id);
        var masterId = Methods.GetNextName(itemList.Distinct(), "");
        condition.CurrentGroupNumber = masterId;
      }

      var equipPositList = condition.ProjectEquip.Select(x => x.PositName);
      var prefix = Methods.GetPrefix(this);
      // The next position is computed over all project equipment, and the prefix is removed for
      // display.
      condition.PositionLastNum = Methods.GetNextName(equipPositList, prefix);
      if (!string.IsNullOrEmpty(prefix))
      {
        condition.PositionLastNum = condition.PositionLastNum.Replace(prefix, "");
      }
    }

    public override void SetVisibility(ViewConditionModel condition)
    {
      base.SetVisibility(condition);
      condition.PositionUserNumEnabled = false;
      condition.RemoveDesignationsVisibility = Visibility.Visible;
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
