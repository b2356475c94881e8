/*
 * Models a crate equipment entry that is loaded from an XML element with an optional isMaster
 * flag, and drives the insert dialog for it. SetCondition reads the project's existing crates of
 * this kind from the condition, fills the group choices and preselects the first one.
 * SetVisibility switches the group and designation controls by master status.
 * GetPropertiesFromCondition copies the user's entries back, and WriteInsertFile writes the chosen
 * values to the temporary insert file. A master always gets one new group, while a slave picks a
 * group with fewer than four slaves or a new one.
 */
using ModulesLibrary.Names;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Windows;
using DRALAZA.ViewModels;
using DRALAZA.Misc;
using System.Text;
using Common.WPF;
using DRALAZA.Models.ProjectModels;
using ModulesLibrary.utils;

namespace DRALAZA.Models.DatabaseModels
{
  public class KrkItem : EquipmentItem
  {
    #region Properties

    /// <summary>
    /// False when the XML element has no isMaster attribute; decides whether SetCondition offers
    /// one new group or a list of joinable groups.
    /// </summary>
    public bool IsMaster { get; set; }
    public ObservableCollectionAdv<string> GroupNumbers { get; set; }

    #endregion


    #region Public Constructors

    /// <summary>
    /// Класс описывающий сущность крейта, загруженного из xml-файла.
    /// </summary>
    /// <param name="element">Элемент xml файла, из которого загружается крейт</param>
    public KrkItem(XElement element) : base(element)
    {
      var krkMasterProp = element.Attribute("isMaster");
      if (krkMasterProp != null)
      {
        // bool.Parse accepts only True or False in any letter case and throws FormatException on
        // other text, such as "1".
        IsMaster = bool.Parse(krkMasterProp.Value);
      }
      // Starts empty; GetPropertiesFromCondition later replaces it with the condition's own
      // collection.
      GroupNumbers = new ObservableCollectionAdv<string>();
    }

    #endregion

    #region Methods

    public override void WriteInsertFile(ViewConditionModel condition)
    {
      // Backslashes are doubled, e.g. C:\lib\eq.xml becomes C:\\lib\\eq.xml.
      var pathToXml = GlobalNames.EquipLibFilePath.Replace("\\", "\\\\");

      // FileMode.CreateNew throws IOException if the temporary file already exists; text is
      // written in the system default encoding.
      using (var sw = new StreamWriter(new FileStream(MainWindowViewModel.UgoTempFilePath, FileMode.CreateNew, FileAccess.Write), Encoding.Default))
      {
        // The file is line based, in this order: catalogue id, UGO name, position name, a literal
        // 0, the lowercased type, one ###-joined parameter line, and the current group number.
        sw.WriteLine(IdCat);
        sw.WriteLine(UgoName);
        sw.WriteLine(Methods.GetPositName(this));
        sw.WriteLine("0");
        sw.WriteLine(Type.ToLower());
        // Heights are normalised by turning a comma into a dot and reparsing invariantly, e.g.
        // "2,50" becomes 2.5; a non-numeric height throws FormatException. Booleans are appended
        // as True or False.
        var instructions = double.Parse(CableHeight.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)
                           + "###" +
                           double.Parse(MountingHeight.Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture)
                           + "###" + Article + "###" + Methods.GetPrefix(this) + "###" + pathToXml + "###" + PositType + "###" + condition.PositionText + "###" + false + "###" + IsMaster;

        sw.WriteLine(instructions);
        sw.WriteLine(condition.CurrentGroupNumber);
        AcadVariables.SetSystemVariable("USERI2", IsMaster ? "1" : "0");                                      //Таким образом передается инфо между плагином, и lsp скриптом
      }
    }


    public override void SetCondition(ViewConditionModel condition)
    {
      base.SetCondition(condition);
      condition.GroupNumbers.Clear();
      // Deduplicated ids of address-type crates; they name a new master group and also count as
      // joinable groups for slaves.
      var positNameList = condition.ProjectEquip.OfType<KrkProjectItem>().Where(x => x.PositType == PositionTypes.ADDRESS).Select(x => x.Id).Distinct().ToList();
      if (IsMaster)
      {
        // A master starts a new group, named as the next name after the existing address-crate
        // ids.
        var masterNumList = Methods.GetNextName(positNameList, "");
        condition.GroupNumbers.Add(masterNumList);
      }
      else
      {
        //Кол-во всех подчинённых крейтов
        var allSlaveList = condition.ProjectEquip.OfType<KrkProjectItem>().Where(x => x.PositType == PositionTypes.NOADDRESS).Select(x => x.Id);

        // allSlaveList is a deferred query over non-address crates that keeps duplicates, so
        // counting an id gives the number of slave crates in that group; it is re-evaluated on
        // each enumeration.
        if (!positNameList.Any())
        {
          if (!allSlaveList.Any())
          {
            // With no crates of either kind yet, the only group offered is "1".
            condition.GroupNumbers.Add("1");
          }
          else
          {
            var val = new List<string>();
            foreach (var slaveid in allSlaveList.Distinct())
            {
              // Only groups with fewer than four slave crates stay selectable, e.g. slave ids
              // 1,1,1,1,2 leave only 2.
              if (allSlaveList.Count(id => id == slaveid) < 4 && !val.Contains(slaveid))
              {
                val.Add(slaveid);
              }
            }
            foreach (var item in val.OrderBy(x => x.TryGetInt()))
            {
              condition.GroupNumbers.Add(item);
            }
            // A fresh group named after all slave ids is added last.
            var lastitem = Methods.GetNextName(allSlaveList.Distinct(), "");
            condition.GroupNumbers.Add(lastitem);
          }
        }
        else
        {
          if (!allSlaveList.Any())
          {
            // With address crates but no slaves, every address id is offered in TryGetInt order,
            // followed by a new name.
            foreach (var item in positNameList.OrderBy(x => x.TryGetInt()))
            {
              condition.GroupNumbers.Add(item);
            }
            var lastitem = Methods.GetNextName(condition.GroupNumbers, "");
            condition.GroupNumbers.Add(lastitem);
          }
          else
          {
            var allCratesNameList = new List<string>();
            allCratesNameList.AddRange(allSlaveList);
            allCratesNameList.AddRange(positNameList);
            var slaveItemList = new List<string>();
            foreach (var slaveid in allCratesNameList)
            {
              // Address ids have a slave count of 0 and are therefore kept. For example, slaves
              // 1,1,1,1,2 and address id 3 give 2, then 3, then the next name after 1, 2, 3.
              if (allSlaveList.Count(id => id == slaveid) < 4 && !slaveItemList.Contains(slaveid))
              {
                slaveItemList.Add(slaveid);
              }
            }
            // The list was cleared above, so inserting at 0 simply fills it in sorted order.
            condition.GroupNumbers.InsertRange(0, slaveItemList.OrderBy(x => x.TryGetInt()));
            var lastitem = Methods.GetNextName(allCratesNameList.Distinct(), "");
            condition.GroupNumbers.Add(lastitem);
          }
        }
      }

      // Every branch above adds at least one entry, so index 0 exists and the first entry becomes
      // the default group.
      condition.CurrentGroupNumber = condition.GroupNumbers[0];

      var equipPositList = condition.ProjectEquip.Select(x => x.PositName);
      var prefix = Methods.GetPrefix(this);
      // The next free position name is computed over all project equipment with this item's
      // prefix, then the prefix is stripped to leave only the number part.
      condition.PositionLastNum = Methods.GetNextName(equipPositList, prefix);
      if (!string.IsNullOrEmpty(prefix))
      {
        condition.PositionLastNum = condition.PositionLastNum.Replace(prefix, "");
      }

    }

    public override void SetVisibility(ViewConditionModel condition)
    {
      base.SetVisibility(condition);
      // Masters cannot change group because their single group is generated.
      condition.GroupNumbersEnabled = !IsMaster;
      condition.GroupNumbersVisibility = Visibility.Visible;
      condition.PositionUserNumEnabled = false;
      condition.PositionUserNumVisibility = Visibility.Hidden;
      condition.PositionFirstNumVisibility = Visibility.Hidden;
      condition.RemoveDesignationsVisibility = IsMaster ? Visibility.Visible : Visibility.Hidden;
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
      // Assigns the condition's collection by reference, so later changes to
      // condition.GroupNumbers are visible here too.
      GroupNumbers = condition.GroupNumbers;
    }

    #endregion
  }
}
