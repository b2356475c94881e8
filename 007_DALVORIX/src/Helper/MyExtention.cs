/*
 * Extension methods on lists of tab items. Save writes each item's edited address reserve back to
 * its Ls and then into the Ls database XML file, keyed by lsName. SortByTypeAndSystemLsNum builds
 * a display order grouped by Ls type, using the keys of the communication-lines settings section
 * followed by "autonom". Items whose type matches none of these keys are left out of the result.
 * RenumTabItemComparer orders the items inside each non-Als group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using DALVORIX.Models;

namespace DALVORIX.Helper
{
  public class RenumTabItemComparer : IComparer<BaseTabItem>
  {
    /// <summary>
    /// Nulls sort after non-null items, and two nulls compare equal. Two non-null items are ordered
    /// by Utils.CompareUserLsNames on their Ls user names.
    /// </summary>
    public int Compare(BaseTabItem baseItem1, BaseTabItem baseItem2)
    {
      if (baseItem1 == null && baseItem2 != null)
      {
        return 1;
      }

      if (baseItem1 != null && baseItem2 == null)
      {
        return -1;
      }

      if (baseItem1 != null && baseItem2 != null)
      {
        return Utils.CompareUserLsNames(baseItem1.Ls.UserName, baseItem2.Ls.UserName);
      }

      return 0;
    }
  }

  public static class MyExtension
  {
    public static void Save(this List<BaseTabItem> lsTabItems)
    {
      if (lsTabItems.Any())
      {
        var reserveByLsName = new Dictionary<string, string>();
        foreach (var lsTabItem in lsTabItems)
        {
          // The reserve text is parsed into the Ls range first. The dictionary value is then
          // re-formatted from that parsed range, so the XML gets this text rather than the raw
          // edited input.
          lsTabItem.Ls.AddressReserve = lsTabItem.AddressReserve.Value.StrRangeToInt();
          // Dictionary.Add throws ArgumentException if two items share an Ls.Name.
          reserveByLsName.Add(lsTabItem.Ls.Name, lsTabItem.Ls.AddressReserve.IntRangeToStr());
        }

        GenXmlHelper.SetGroupAttrByKey(GlobalNames.LsDbFilePath, "lsName", "addressReserve", reserveByLsName,
          "CommunicLines", "CommunicLine",
          true);
      }
    }

    /// <summary>
    /// Cортируем вкладки по типу шлейфа и системному имени шлейфа
    /// </summary>
    /// <param name="baseTabItems"></param>
    /// <returns></returns>
    public static List<BaseTabItem> SortByTypeAndSystemLsNum(this List<BaseTabItem> baseTabItems)
    {

      var orderedBaseTabItems = new List<BaseTabItem>();
      if (baseTabItems.Any())
      {
       var listSectionKeys = XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionCommLines).ToList();
        // Adding "autonom" gives items of that type their own group after all configured sections.
        listSectionKeys.Add("autonom");

        foreach (var section in listSectionKeys)
        {
          var tempList = new List<BaseTabItem>();
          foreach (var baseItem in baseTabItems)
          {
            if (baseItem.Ls.Type==section)
            {
              tempList.Add(baseItem);
            }
          }
          // A group counts as Als if its first item's Ls is Als. Undotted Als items are appended
          // in order of the user name's last number. Dotted ones are inserted at index 0, ahead of
          // every group added earlier. Other groups are sorted descending by the comparer, which
          // puts nulls first.
          if (tempList.Count>0)
          {
            //если элемент алс
            if (tempList.First().Ls is Als)
            {
              //отобрать дочерний ал.Сортировать по возрастанию по последнему индексу
              orderedBaseTabItems.AddRange((tempList.Where(y =>!y.Name.Contains('.')).OrderBy(x => x.Ls.UserName.LastNum())));
              //отобрать дочерний алуч. Сортировать по имени
              orderedBaseTabItems.InsertRange(0, tempList.Where(y => y.Name.Contains('.')).OrderBy(x => x.Name));
            }
            else
            {
              //Сортировать по индексу сначала алур потом алр потом от
              orderedBaseTabItems.AddRange(tempList.OrderByDescending(x => x, new RenumTabItemComparer()));
            }
          }
        }
      }
      return orderedBaseTabItems;
    }
  }
}
