/*
 * Builds the structural-schema data file for an AutoCAD Lisp call and returns that file's path. It
 * parses the schema type and system filter, then compares MD5 hashes of the project database
 * backups with the hashes in DbProjHashDict to decide whether EquipTree.rdt must be regenerated.
 * It loads the tree as XML and reads the device tree and the link-line tree into
 * StructSchemaLsItem objects. Those items are then reshaped in a fixed order: interface and
 * notification lines, power lines, location groups, out-of-frame filtering, grouping, and writing.
 * Static state is shared with other code: StructSchemaEquips is cleared on entry and refilled only
 * on success, and StructSchemaLsItem.SsFilterSystemsType is set from the second argument.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Runtime;
using Exception = System.Exception;
using ModulesLibrary;
using ModulesLibrary.Names;
using ModulesLibrary.StructSchema;
using ModulesLibrary.utils;
using ProgressMeter = ModulesLibrary.utils.ProgressMeterWrapper;

namespace BRATENIX
{
  public partial class MyCommands
  {
    #region Рекурсивное создание "дерева" линий связи.

    /// <summary>
    /// Returns null for missing or malformed arguments and on any exception, an empty string when a
    /// check or the user stops the build, and otherwise the temp file path, which stays null if no
    /// line groups are produced.
    /// </summary>
    [LispFunction("CreateDataFileStructSchema")]
    public static string CreateDataFileStructSchema(ResultBuffer args)
    {
      // Cleared before any validation, so a rejected or failed call never leaves a previous run's
      // equipment list visible.
      StructSchemaEquips.Clear();
      string fileFullPath = null;
      // Declared outside the try block so the catch block can stop a meter that was already
      // started.
      ProgressMeter progressMeter = null;
      // With null arguments the whole body is skipped and the method returns null.
      if (args != null)
        try
        {
          // Exactly three arguments are required, and all three must be text.
          if (args.AsArray().Count() != 3)
            return null;

          var arg1 = args.AsArray()[0];
          var arg2 = args.AsArray()[1];
          var arg3 = args.AsArray()[2];
          if (arg1.TypeCode != (int) LispDataType.Text ||
              arg2.TypeCode != (int) LispDataType.Text ||
              arg3.TypeCode != (int) LispDataType.Text)
            return null;

          // Text that is not numeric gives SsType.None; a numeric value is cast without a range
          // check, so "2" becomes (SsType)2.
          SsType ssType = int.TryParse(arg1.Value.ToString(), out int arg1Int) ? (SsType) arg1Int : SsType.None;
          // This static filter is read again by this method and by StructSchemaLsItem code; text
          // that is not numeric falls back to OnlyKom.
          StructSchemaLsItem.SsFilterSystemsType =
            int.TryParse(arg2.Value.ToString(), out int arg2Int)
              ? (SsFilterSystemsType) arg2Int
              : SsFilterSystemsType.OnlyKom;

          progressMeter = new ProgressMeter(30, "Создание СС:", true);
          var equipTreeFilePath = Path.Combine(GlobalNames.ProjectDbDirectoryPath, "EquipTree.rdt");
          //Если файл базы не был восстановлен из резервной копии(новый файл базы), то проверяем, изменился ли
          //файл по сравнению с сохраненной в реестре md5хэшем бакап файла.
          //Если файл изменился, то удаляем файл EquipTree.rdt и сохраняем изменённый md5хэш.
          //Если не изменился - то используем существующий файл EquipTree.rdt.
          //Таким образом, это нужно для того, чтобы при каждой первой попытке сформировать структурную схему по актуальному файлу БД
          //происходил сброс существующего файла структурной схемы и его пересоздание
          //------
          GenXmlHelper.SaveDbMemToDisk(true, true);
          // Stays true only if every backup file has a stored hash that matches its current MD5; a
          // database with no stored hash counts as changed.
          var dbProjNotChanged = true;
          foreach (var outDbPath in GlobalNames.DbForBakList())
          {
            var pathToBakFile = GenXmlHelper.GetPathToBakupIfExist(outDbPath);
            var projDbName = Path.GetFileNameWithoutExtension(pathToBakFile);
            if (!DbProjHashDict.ContainsKey(projDbName) || DbProjHashDict[projDbName] != Utils.CalculateMd5(pathToBakFile))
            {
              dbProjNotChanged = false;
              break;
            }
          }

          // Outcomes: the tree file exists and nothing changed, so it is reused; it exists but a
          // hash changed, so it is recreated; it is missing, so it is always recreated.
          var shouldRecreateDbProj = false;
          if (File.Exists(equipTreeFilePath))
          {
            shouldRecreateDbProj = !dbProjNotChanged;
          }
          else
          {
            shouldRecreateDbProj = true;
          }

          if (shouldRecreateDbProj)
            equipTreeFilePath = DocsHelper.CreateEquipTreeFile(progressMeter);
          // Hashes are stored only once a tree file is available, so a failed creation makes the
          // next call rebuild it again.
          if (equipTreeFilePath != String.Empty)
          {
            //сохраняем md5 контрольные суммы данного проекта
            foreach (var outDbPath in GlobalNames.DbForBakList())
            {
              var pathToBakInProjFile = GenXmlHelper.GetPathToBakupIfExist(outDbPath);
              var projDbName = Path.GetFileNameWithoutExtension(pathToBakInProjFile);
              if (!DbProjHashDict.ContainsKey(projDbName))
              {
                DbProjHashDict.Add(projDbName, Utils.CalculateMd5(pathToBakInProjFile));
              }
              else
              {
                DbProjHashDict[projDbName] = Utils.CalculateMd5(pathToBakInProjFile);
              }
            }
            //---
            var fullPath = Utils.ChangeFileExtension(equipTreeFilePath, "xml");
            if (fullPath == String.Empty)
            {
              progressMeter.Stop();
              return null;
            }
            // The root is expected to hold three sections: device_tree, ls_tree and autonom_tree.
            var doc = XDocument.Load(fullPath);
            var dataTreeXml = doc.Root.Element("device_tree");
            var lsTreeXml = doc.Root.Element("ls_tree");
            var autonomTreeXml = doc.Root.Element("autonom_tree");
            var structSchemaLsItems = new List<StructSchemaLsItem>();
            // Each dev element of the device tree is read with its own fresh equipment list and
            // the flag set to false.
            foreach (XElement devXml in dataTreeXml.Elements("dev"))
            {
              DocsHelper.RecursiveReadTree(devXml, structSchemaLsItems, ssType, StructSchemaLsItem.SsFilterSystemsType, new List<StructSchemaEquip>(), false);
            }
            var noWorkedDataEquips = structSchemaLsItems.SelectMany(x => x.EquipInfos).ToList();
            // The link-line section is read once as a whole, with the flag set to true and with
            // every device gathered by the device pass passed in.
            DocsHelper.RecursiveReadTree(lsTreeXml, structSchemaLsItems, ssType, StructSchemaLsItem.SsFilterSystemsType, noWorkedDataEquips, true);

            // For each RS-485 interface line, the parent device is the source and the sonar rack
            // on the line is the target, and both record the line's user name. When the target is
            // a main device, the line is turned into a bare "none3" line if the source has no
            // address line. Otherwise a "none3" copy holding only the rack is inserted before it,
            // and the original is queued for removal.
            var interfaceLsItems = structSchemaLsItems.Where(x => x.LsType == "interface_485").ToList();
            // Removals are only collected here and applied all at once after the OnlyOps
            // filtering, so IndexOf and Insert keep working on the full list.
            var lsItemsToRemove = new List<StructSchemaLsItem>();
            for (int i = 0; i < interfaceLsItems.Count; i++)
            {
              var curLsItem = interfaceLsItems[i];
              var fromEquip = curLsItem.EquipInfos.FirstOrDefault(x => x.Equals(curLsItem.ParentEquip));
              var toEquip = curLsItem.EquipInfos.FirstOrDefault(x => x.IsSonarRack);
              if (fromEquip != null && toEquip != null)
              {
                fromEquip.BreakFromInfo.LsNameList.Add(curLsItem.UserLsName);
                toEquip.BreakToInfo.LsNameList.Add(curLsItem.UserLsName);
                if (toEquip.IsSonarMainEquip)
                {
                  if (!fromEquip.ConnectedLsNames.Intersect(structSchemaLsItems.Where(x => x.LsType == "address").Select(x => x.UserLsName)).Any())
                  {
                    curLsItem.LsType = "none3";
                    curLsItem.BeginBreakInfo = new List<LsBreakInfo>();
                    curLsItem.EndBreakInfo = new LsBreakInfo(null, null, null, SsType.None, null, false, false);
                  }
                  else
                  {
                    // Inserting at the original's index places the replacement exactly where the
                    // removed line was.
                    var index = structSchemaLsItems.IndexOf(curLsItem);
                    structSchemaLsItems.Insert(index, new StructSchemaLsItem(new StructSchemaEquip(curLsItem.ParentEquip), curLsItem.LsName, curLsItem.UserLsName, "none3",
                      new List<StructSchemaEquip> { toEquip }));
                    lsItemsToRemove.Add(curLsItem);
                  }
                }
              }
            }

            // This is a snapshot, so the "none3" rack items inserted in this loop are not
            // revisited. A rack on a notification line that is not linked to any interface line
            // gets its own "none3" item before that line.
            var notifLsItems = structSchemaLsItems.Where(x => x.LsType.StartsWith("notif_")).ToList();
            foreach (var notifLsItem in notifLsItems)
            {
              var sonarRack = notifLsItem.EquipInfos.FirstOrDefault(x => x.IsSonarRack);
              if (sonarRack != null)
              {
                if (!sonarRack.ConnectedLsNames.Intersect(structSchemaLsItems.Where(x => x.LsType == "interface_485").Select(x => x.UserLsName)).Any())
                {
                  var index = structSchemaLsItems.IndexOf(notifLsItem);
                  structSchemaLsItems.Insert(index, new StructSchemaLsItem(null, notifLsItem.LsName, notifLsItem.UserLsName, "none3",
                    new List<StructSchemaEquip> { sonarRack }));
                }
              }
            }
            // Control lines join the notification set so they are also tied to main devices in the
            // loop below.
            notifLsItems.AddRange(structSchemaLsItems.Where(x => x.LsType == "control"));

            var ugoNames = XmlConfigWorker.ReadValueDict(SettingsNames.SectionUgo, 3);
            var interfaceLines = structSchemaLsItems.Where(x => x.LsType == "interface_485").ToList();
            // Built from interfaceLines before any removal, so main devices are still found even
            // when OnlyOps discards the interface lines themselves.
            var mainAlarmEquips = interfaceLines.SelectMany(x => x.EquipInfos).Where(x => x.IsSonarMainEquip);
            if (StructSchemaLsItem.SsFilterSystemsType == SsFilterSystemsType.OnlyOps)
            {
              interfaceLines.ForEach(x => lsItemsToRemove.Add(x));
            }

            //связь главных блоков с линиями оповещения
            foreach (var mainAlarmEquip in mainAlarmEquips)
            {
              // Every notification or control line holding this main device gets a begin break
              // pointing at it, and the device is taken out of the line's device list. The device
              // records the line name and, when another device exists, a "К " label with that
              // device's symbol name.
              foreach (var notLsItem in notifLsItems.Where(x => x.EquipInfos.Contains(mainAlarmEquip)).ToList())
              {
                notLsItem.BeginBreakInfo.Add(new LsBreakInfo(true, new List<StructSchemaEquip> { mainAlarmEquip }, mainAlarmEquip, ssType, null, false, true));
                notLsItem.EquipInfos.Remove(mainAlarmEquip);
                // The search spans all items with the same user name, because one user line can be
                // split across several items.
                var firstNotif = notifLsItems
                  .Where(x => x.UserLsName == notLsItem.UserLsName)
                  .SelectMany(x => x.EquipInfos)
                  .FirstOrDefault(x => !x.Equals(mainAlarmEquip));
                if (firstNotif != null)
                {
                  mainAlarmEquip.BreakFromInfo.AddBreakInfo(new EquipBreakInfo(notLsItem.LsType, "К " + ugoNames[firstNotif.UgoName], null));
                }
                mainAlarmEquip.BreakFromInfo.LsNameList.Add(notLsItem.UserLsName);
              }
            }

            var powerLines = structSchemaLsItems.Where(x => x.LsType == "power12").ToList();
            var powerLinesEquips = powerLines.SelectMany(x => x.EquipInfos).Where(x => x.IsPowerSourse).ToList();
            var otherPowerEquips = structSchemaLsItems.Where(x => x.LsType != "power12").SelectMany(x => x.EquipInfos).Where(x => x.IsPowerSourse).ToList();
            // A power source on a power12 line whose from-break text is empty copies the
            // from-break of the same handle found on another line type; only the first such match
            // is used.
            foreach (var powerEquip in powerLinesEquips)
            {
              foreach (var otherEquip in otherPowerEquips)
              {
                if (powerEquip.Handle == otherEquip.Handle && powerEquip.BreakFromInfo.ToString() == String.Empty && otherEquip.BreakFromInfo.ToString() != String.Empty)
                {
                  powerEquip.BreakFromInfo.AddBreakInfo(otherEquip.BreakFromInfo);
                  break;
                }
              }
            }

            // Only lines of these types are drawn on the alarm schema; the list also decides which
            // devices count in the OnlyOps filtering.
            var lsTypesAlarmSchema = new List<string>
            {
              "address", "interface_485", "none1", "none3", "power12", "notif_sound", "notif_light", "notif_voice", "notif_voice_low", "control", "noaddress", "feedback"
            };
            // In OnlyOps mode, devices other than power sources are counted by handle over alarm
            // lines other than power12. Each power line drops its parent and every device not in
            // that count, then becomes a bare "none3" line. For example, a line whose parent is a
            // supply and whose devices are A, which is on an address line, and B, which is only on
            // power lines, keeps only A. Lines left empty and lines whose parent is not counted
            // are removed.
            if (StructSchemaLsItem.SsFilterSystemsType == SsFilterSystemsType.OnlyOps)
            {
              var alarmEquipCountByHandle = structSchemaLsItems
                .Where(x => lsTypesAlarmSchema.Contains(x.LsType))
                .Where(x => x.LsType != "power12")
                .SelectMany(x => x.EquipInfos)
                .Where(x => !x.IsPowerSourse)
                .GroupBy(x => x.Handle)
                .ToDictionary(x => x.Key, x => x.Count());
              powerLines.Where(x => x.ParentEquip != null).ToList().ForEach(x => x.EquipInfos.Remove(x.ParentEquip));
              foreach (var powerLine in powerLines)
              {
                powerLine.EquipInfos.RemoveAll(x => !alarmEquipCountByHandle.ContainsKey(x.Handle));
                powerLine.LsType = "none3";
                powerLine.BeginBreakInfo = new List<LsBreakInfo>();
                powerLine.EndBreakInfo = new LsBreakInfo(null, null, null, SsType.None, null, false, false);
                if (powerLine.EquipInfos.Count == 0)
                {
                  lsItemsToRemove.Add(powerLine);
                }
              }
              var notUsedLsItems = structSchemaLsItems.Where(x => x.ParentEquip != null && !alarmEquipCountByHandle.ContainsKey(x.ParentEquip.Handle));
              lsItemsToRemove.AddRange(notUsedLsItems);
            }
            // All queued removals are applied here, after every insertion above has used IndexOf.
            structSchemaLsItems.RemoveAll(x => lsItemsToRemove.Contains(x));

            IEnumerable<StructSchemaEquip> autonomEquips;
            // Autonomous devices are read from autonom_tree only when the project setting enables
            // them; otherwise none are added.
            if (!GlobalNames.IsShowAutonomsOnSs)
            {
              autonomEquips = new List<StructSchemaEquip>();
            }
            else
            {
              autonomEquips = autonomTreeXml.Elements("dev").Select(devXml => devXml.ToStructSchemaEquip());
            }

            //создаем условное отображение месторасположения
            var notAssignedEquips = structSchemaLsItems
              .SelectMany(x => x.EquipInfos)
              .Where(x => x.IsBuildingAuto)
              .Concat(autonomEquips)
              .ToList();
            // Each distinct location of auto-placed or autonomous equipment becomes one "none2"
            // group. The devices are ordered by catalog category, then symbol, then position name in
            // descending order.
            foreach (var location in notAssignedEquips.Select(x => x.Location).Distinct())
            {
              // Devices are matched by Location.Equals, so each distinct location value gets one
              // group.
              var locationEquips = notAssignedEquips.Where(x => x.Location.Equals(location)).ToList();
              if (locationEquips.Any())
              {
                structSchemaLsItems.Add(new StructSchemaLsItem(null, String.Empty, String.Empty, "none2", locationEquips
                  .OrderBy(x => x.IdCat)
                  .ThenBy(x => x.UgoName)
                  .ThenByDescending(x => x, new SsEquipPosnameComparer())
                  .ToList()));
              }
            }

            // In OnlyOps mode the power lines were already renamed to "none3", so this list is
            // empty there and the power-folding loop does nothing.
            var structSchemaLsItemsForPower = structSchemaLsItems.Where(x => x.LsType == "power12").ToList();
            // A backup power box sharing a power12 line with a main device is rejected; the
            // message lists each affected line name once and the build stops with an empty result.
            var wrongPowerLsItems = structSchemaLsItemsForPower.Where(x => x.EquipInfos.Any(e => e.IsPowerBr) && x.EquipInfos.Any(e => e.IsSonarMainEquip));
            if (wrongPowerLsItems.Any())
            {
              MessageBox.Show("Некорректное подключение бокса резервного электропитания (БР) в линиях связи " +
                              string.Join(", ", wrongPowerLsItems.Select(x => x.UserLsName).Distinct()) +
                              ". БР не должен быть подключен в одну линию связи с ППК или КАУ.\n  Подключите БР через отдельную линию связи к источнику питания (ИВЭПР). Если у ИВЭПР нет второго порта питания, то ИВЭПР нужно заново вставить из модуля вставки УГО.",
                "Ошибка формирования СС", MessageBoxButtons.OK, MessageBoxIcon.Hand);
              progressMeter.Stop();
              Utils.ChangeFileExtension(fullPath, "rdt");
              return String.Empty;
            }

            // Taken before the power lines are removed and excluding "none3" items; these are the
            // lines that receive the folded break data.
            var notIndependDevLines = structSchemaLsItems.Except(structSchemaLsItemsForPower).Where(x => x.LsType != "none3").ToList();
            //создаем линии для питания
            for (int i = structSchemaLsItemsForPower.Count - 1; i >= 0; i--)
            {
              var pwLs = structSchemaLsItemsForPower.ElementAt(i);
              var powerSource = pwLs.EquipInfos.FirstOrDefault(x => x.IsPowerSourse);
              if (powerSource != null)
              {
                if (!pwLs.EquipInfos.Any(x => x.IsPowerBr))
                {
                  // A source that is not ALS-connectible gets a "none3" item holding only itself.
                  // It is placed before another power line containing the same source if that line
                  // is still in the schema, and appended when no such line exists. If that other
                  // line was already removed, nothing is inserted.
                  if (!powerSource.IsAlsConnectible)
                  {
                    powerSource.BreakFromInfo.LsNameList.Add(pwLs.UserLsName);
                    var otherPwLs = structSchemaLsItemsForPower.FirstOrDefault(x => x != pwLs && x.EquipInfos.Contains(powerSource));
                    if (otherPwLs != null)
                    {
                      var index = structSchemaLsItems.IndexOf(otherPwLs);
                      if (index != -1)
                      {
                        var newNoneGroup = new StructSchemaLsItem(new StructSchemaEquip(pwLs.ParentEquip), pwLs.LsName, pwLs.UserLsName, "none3",
                          new List<StructSchemaEquip> { powerSource });
                        structSchemaLsItems.Insert(index, newNoneGroup);
                      }
                    }
                    else
                    {
                      structSchemaLsItems.Add(new StructSchemaLsItem(new StructSchemaEquip(pwLs.ParentEquip), pwLs.LsName, pwLs.UserLsName, "none3",
                        new List<StructSchemaEquip> { powerSource }));
                    }
                  }

                  //связи ДО-ОТ между линиями
                  foreach (var pwEquip in pwLs.EquipInfos)
                  {
                    var pwDestinatList = notIndependDevLines
                      .Select(x => x.EquipInfos.FirstOrDefault(v => v.Equals(pwEquip)))
                      .Where(x => x != null)
                      .ToList();
                    pwEquip.BreakToInfo.LsNameList.Add(pwLs.UserLsName);
                    pwEquip.BreakFromInfo.LsNameList.Add(pwLs.UserLsName);
                    foreach (StructSchemaEquip pwCurGoBefore in pwDestinatList)
                    {
                      pwCurGoBefore.BreakToInfo.AddBreakInfo(pwEquip.BreakToInfo);
                      pwCurGoBefore.BreakFromInfo.AddBreakInfo(pwEquip.BreakFromInfo);
                    }
                  }
                  // The power line itself is not drawn; it survives only as break text on its
                  // devices.
                  structSchemaLsItems.Remove(pwLs);  //убираем линию из структурной схемы
                }
              }
            }

            // Feedback lines are folded into break text the same way as power lines and are always
            // removed.
            var feedbackLsItems = structSchemaLsItems.Where(x => x.LsType == "feedback").ToList();
            for (int i = feedbackLsItems.Count - 1; i >= 0; i--)
            {
              var feedbackLs = feedbackLsItems.ElementAt(i);
              foreach (var pwEquip in feedbackLs.EquipInfos)
              {
                var pwDestinatList = notIndependDevLines
                  .Select(x => x.EquipInfos.FirstOrDefault(v => v.Equals(pwEquip)))
                  .Where(x => x != null)
                  .ToList();
                pwEquip.BreakToInfo.LsNameList.Add(feedbackLs.UserLsName);
                pwEquip.BreakFromInfo.LsNameList.Add(feedbackLs.UserLsName);
                foreach (StructSchemaEquip pwCurGoBefore in pwDestinatList)
                {
                  pwCurGoBefore.BreakToInfo.AddBreakInfo(pwEquip.BreakToInfo);
                  pwCurGoBefore.BreakFromInfo.AddBreakInfo(pwEquip.BreakFromInfo);
                }
              }
              structSchemaLsItems.Remove(feedbackLs);
            }

            var alarmSchemaLsItems = structSchemaLsItems.Where(x => lsTypesAlarmSchema.Contains(x.LsType)).ToList();
            // The build stops if no alarm-schema line has a device inside the floor frames.
            if (!alarmSchemaLsItems.Any(x => x.EquipInfos.Any(e => !e.IsOutOfFloorFrames)))
            {
              MessageBox.Show("Не найдено оборудование для создания выбранного типа структурной схемы. Возможно оборудование не было включено в рамки этажей.",
                "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Hand);
              progressMeter.Stop();
              Utils.ChangeFileExtension(fullPath, "rdt");
              return String.Empty;
            }
            // If some devices lie outside the floor frames, the user chooses whether to continue;
            // on Yes those devices are stripped from every line.
            if (alarmSchemaLsItems.SelectMany(x => x.EquipInfos).Any(x => x.IsOutOfFloorFrames) &&
                MessageBox.Show("В проекте найдено оборудование, не попавшее в рамки этажей. Структурная схема будет построена без учёта этого оборудования!\n\n Продолжить формирование структурной схемы?",
                  "Внимание", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation) == DialogResult.No)
            {
              progressMeter.Stop();
              Utils.ChangeFileExtension(fullPath, "rdt");
              return String.Empty;
            }
            alarmSchemaLsItems.ForEach(x => x.EquipInfos.RemoveAll(e => e.IsOutOfFloorFrames));

            // Lines left without devices are dropped. The rest are ordered by building name, then
            // by device count with the largest first, then by the item comparer in descending
            // order.
            var orderedLsItems = alarmSchemaLsItems
              .Where(x => x.EquipInfos.Any())
              .OrderBy(x => x.BuildingName, new SsBuildingNamesComparer())
              .ThenByDescending(x => x.EquipInfos.Count)
              .ThenByDescending(x => x, new StructSchemaLsItemComparer())
              .ToList();
            var groupedLsItems = new List<KeyValuePair<string, StructSchemaLsItem>>();
            // Lines of these types are never merged; each one is keyed by its user line name, and
            // duplicate keys are allowed because the target is a plain list.
            var lsTypesNoneGrouping = new List<string> { "interface_485", "address", "none1", "none2" };
            foreach (var lsItem in orderedLsItems)
            {
              // Only a "none3" line carries a rack whose breaks absorb those of merged "none3"
              // racks.
              var lsSonarRack = lsItem.LsType == "none3" ? lsItem.EquipInfos.FirstOrDefault(x => x.IsSonarRack) : null;
              var curGroupKey = String.Empty;
              if (lsTypesNoneGrouping.Contains(lsItem.LsType))
              {
                groupedLsItems.Add(new KeyValuePair<string, StructSchemaLsItem>(lsItem.UserLsName, lsItem));
              }
              else
              {
                // Other lines are merged by GroupingKey: the first line in the order with a key
                // absorbs every other groupable line with that key, and later lines with an
                // existing key are skipped.
                curGroupKey = lsItem.GroupingKey(ssType);
                if (!groupedLsItems.Select(x => x.Key).Contains(curGroupKey))
                {
                  var groupableLsItems = orderedLsItems.Where(x => !lsTypesNoneGrouping.Contains(x.LsType));
                  foreach (var mergedLsItem in groupableLsItems
                             .Except(new List<StructSchemaLsItem> { lsItem })
                             .Where(x => x.GroupingKey(ssType) == curGroupKey)
                             .ToList())
                  {
                    lsItem.MergedLsItems.Add(mergedLsItem);
                    // In Full mode, merged devices are added except the merged item's parent. For
                    // a "none3" item that holds a rack, every device except the rack is added and
                    // racks are sorted first, because false sorts before true. Begin breaks are
                    // also appended.
                    if (ssType == SsType.Full)
                    {
                      if (mergedLsItem.LsType != "none3" || !mergedLsItem.EquipInfos.Any(x => x.IsSonarRack))
                      {
                        lsItem.EquipInfos.AddRange(mergedLsItem.EquipInfos.Except(new List<StructSchemaEquip> { mergedLsItem.ParentEquip }));
                      }
                      else
                      {
                        lsItem.EquipInfos.AddRange(mergedLsItem.EquipInfos.Where(x => !x.IsSonarRack));
                        lsItem.EquipInfos = lsItem.EquipInfos.OrderBy(x => !x.IsSonarRack).ToList();
                      }
                      lsItem.BeginBreakInfo.AddRange(mergedLsItem.BeginBreakInfo);
                    }
                    else if (mergedLsItem.LsType == "none3")
                    {
                      lsItem.EquipInfos.AddRange(mergedLsItem.EquipInfos.Where(x => !x.IsSonarRack));
                      lsItem.EquipInfos = lsItem.EquipInfos.OrderBy(x => !x.IsSonarRack).ToList();
                    }
                    // End-break targets are merged in every mode.
                    lsItem.EndBreakInfo.EquipsGoTo.AddRange(mergedLsItem.EndBreakInfo.EquipsGoTo);
                    if (lsSonarRack != null && mergedLsItem.LsType == "none3")
                    {
                      var mergedSonarRack = mergedLsItem.EquipInfos.FirstOrDefault(x => x.IsSonarRack);
                      if (mergedSonarRack != null)
                      {
                        lsSonarRack.BreakToInfo.AddBreakInfo(mergedSonarRack.BreakToInfo);
                        lsSonarRack.BreakFromInfo.AddBreakInfo(mergedSonarRack.BreakFromInfo);
                      }
                    }
                  }
                  groupedLsItems.Add(new KeyValuePair<string, StructSchemaLsItem>(curGroupKey, lsItem));
                }
              }
            }

            // Devices on other alarm lines that equal a rack on an interface line pass their
            // to-breaks to that rack. Racks are then removed from "none3" groups because they
            // appear on the interface line.
            var sonarRackRs = interfaceLines.SelectMany(x => x.EquipInfos).Where(x => x.IsSonarRack).ToList();
            foreach (var sonarRack in alarmSchemaLsItems.Except(interfaceLines).SelectMany(x => x.EquipInfos).ToList())
            {
              if (sonarRackRs.Contains(sonarRack))
              {
                sonarRackRs.First(x => x.Equals(sonarRack)).BreakToInfo.AddBreakInfo(sonarRack.BreakToInfo);
              }
            }
            groupedLsItems
              .Where(x => x.Value.LsType == "none3")
              .Select(x => x.Value)
              .ToList()
              .ForEach(x => x.EquipInfos.RemoveAll(e => sonarRackRs.Contains(e)));
            // Distinct depends on StructSchemaEquip equality, which collapses the copies added by
            // merging.
            groupedLsItems
              .Select(x => x.Value)
              .Where(x => x.EquipInfos.Count > 1)
              .ToList()
              .ForEach(x => x.EquipInfos = x.EquipInfos.Distinct().ToList());

            // If there are no groups, nothing is written, the tree file stays .xml, and the method
            // returns null.
            if (groupedLsItems.Any())
            {
              var filterLsItems = groupedLsItems.Select(x => x.Value).Where(x => x.EquipInfos.Any()).ToList();
              fileFullPath = GlobalNames.DocTempFilePath;
              // Holds the devices of the alarm-schema lines left after the out-of-frame removal,
              // for readers of this static list after the call.
              StructSchemaEquips = alarmSchemaLsItems.SelectMany(x => x.EquipInfos).ToList();
              // Each group is formatted with the whole filtered list available and written in
              // Windows-1251 encoding.
              File.WriteAllLines(fileFullPath, filterLsItems.Select(x => x.ToString(ssType, filterLsItems)).ToArray(), System.Text.Encoding.GetEncoding(1251));
              Utils.ChangeFileExtension(fullPath, "rdt");
            }
          }
          progressMeter.Stop();
        }
        catch (Exception ex)
        {
          // The meter may still be null if the failure happened before it was created.
          progressMeter?.Stop();
          fileFullPath = null;
          Logger.Error(ex, "Ошибка метода CreateDataFileStructSchema:", args.ToStringExtended());
          Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor
            .WriteMessage("Ошибка метода CreateDataFileStructSchema: " + ex.Message + "\n");
        }
      return fileFullPath;
    }

    #endregion
  }
}
