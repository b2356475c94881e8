/*
 * Exposes AutoCAD Lisp-callable functions that connect drawing scripts to the plugin's XML
 * databases, settings, dialogs, logging, timers and a progress meter. Each function unpacks its
 * ResultBuffer and checks argument count and type codes. When the arguments do not match, it
 * returns a neutral default such as an empty string, an empty buffer, false or 0. Failures are
 * logged and echoed to the active editor instead of propagating into Lisp. ApplySettings is the
 * heaviest path: it reloads options, renames position texts on teleports and equipment in the
 * affected drawings, and rewrites address line names in the line and equipment databases. The
 * progress functions share the pm field, so IncProgBar and SpProgBar do nothing until StProgBar
 * has run.
 */
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary;
using ModulesLibrary.DWG;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using BRATENIX.ViewModels;
using BRATENIX.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Autodesk.AutoCAD.Internal;
using Autodesk.AutoCAD.Colors;
using System.Windows.Forms;

namespace BRATENIX
{
	public partial class MyCommands
	{
		/// <summary>
		/// Returns true only when the named modifier is the sole one held, because the comparison
		/// is exact: with Shift and Control both down, "shift" yields false. Unknown key names and
		/// wrong argument shapes also give false.
		/// </summary>
		[LispFunction(nameof(IsKeyPressed))]
		public bool IsKeyPressed(ResultBuffer args)
		{
			bool res = false;
			if(args != null)
				try
				{
					if(args.AsArray().Length == 1)
                    {
						TypedValue tv1 = args.AsArray()[0];
						if(tv1.TypeCode == (int) LispDataType.Text)
                        {
							string key = tv1.Value.ToString();
							// Key names match case-insensitively, so "SHIFT" and "Shift" behave
							// alike.
							if(key.ToLower() == "shift")
								res = System.Windows.Forms.Control.ModifierKeys == Keys.Shift;
							else if(key.ToLower() == "control") res = System.Windows.Forms.Control.ModifierKeys == Keys.Control;
							else if(key.ToLower() == "alt") res = System.Windows.Forms.Control.ModifierKeys == Keys.Alt;
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода IsKeyPressed:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода IsKeyPressed: {exHandle.Message}\n");
				}
			return res;
		}

		/// <summary>
		/// Always returns an empty string. Its only effect is recording the handle of a Box item in
		/// GlobalNames.EraseFittingHandles, and other item types are ignored.
		/// </summary>
		[LispFunction(nameof(RemoveItemByHandle))]
		public string RemoveItemByHandle(ResultBuffer args)
		{
			var res = "";

			if(args != null)
				try
				{
					if(args.AsArray().Length == 2)
					{
						TypedValue handleType = args.AsArray()[0];
						TypedValue handleValue = args.AsArray()[1];
						if(handleType.TypeCode == (int) LispDataType.Text && handleValue.TypeCode == (int) LispDataType.Text)
						{
							var type = handleType.Value.ToString();
							var handle = handleValue.Value.ToString();

							// The handle is only recorded in the shared list; nothing is erased in
							// this method.
							if(type == ItemTypes.Box)
							{
								GlobalNames.EraseFittingHandles.Add(handle);
							}
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода RemoveItemByHandle:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода RemoveItemByHandle: {exHandle.Message}\n");
				}
			return res;
		}

		/// <summary>
		/// Returns the user names of line segments passing through the given point, joined with
		/// "##"; for example, two segments named A and B give "A##B". With no segments, or an
		/// argument that is not a point, it returns an empty string.
		/// </summary>
		[LispFunction(nameof(GetUserLsNamesByPoint))]
		public string GetUserLsNamesByPoint(ResultBuffer args)
		{
			var resUserLsName = string.Empty;
			if(args != null)
				try
				{
					if(args.AsArray().Length == 1)
					{
						TypedValue tv1 = args.AsArray()[0]; // Точка для проверки  
						if(tv1.TypeCode == (int) LispDataType.Point3d)
						{

							var pnt = (Point3d) tv1.Value;

							// Segments are sorted by type and system line number first, so the
							// joined names follow that order rather than lookup order.
							var ret = AcDbHelper.GetLsSegmentInPoint(DwgHelper.GetDwgId(), pnt).SortByTypeAndSystemLsNum();
							resUserLsName = string.Join("##", ret.Select(x => x.UserLsName).ToArray());
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода GetUserLsNamesByPoint:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода GetUserLsNamesByPoint: {exHandle.Message}\n");
				}
			return resUserLsName;
		}

		/// <summary>
		/// Finds the Equipment element in the fittings database whose handle attribute matches the
		/// argument and returns its id attribute.
		/// </summary>
		[LispFunction(nameof(GetUnitNameByHandle))]
		public string GetUnitNameByHandle(ResultBuffer args)
		{
			var unitName = string.Empty;
			if(args != null)
				try
				{
					if(args.AsArray().Length == 1) // Handle
					{
						TypedValue tv1 = args.AsArray()[0];
						if(tv1.TypeCode == (int) LispDataType.Text)
						{

							var handle = tv1.Value.ToString();
							//ищем по хендлу
							unitName = GenXmlHelper.GetAttrValueByKeyAttr(
								GlobalNames.FittingsDbFilePath,
								new System.Collections.Generic.KeyValuePair<string, string>("handle", handle),
								"id",
								"EquipmentList",
								"Equipment");
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода GetUnitNameByHandle:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода GetUnitNameByHandle: {exHandle.Message}\n");
				}
			return unitName;
		}

		/// <summary>
		/// Opens only when called with no arguments, since Lisp then passes a null buffer. Any
		/// argument makes it return an empty string without showing the dialog.
		/// </summary>
		[LispFunction(nameof(ShowAreaSelectionWindow))]
		public static string ShowAreaSelectionWindow(ResultBuffer args)
		{
			var res = "";
			if(args == null)
				try
				{
					var window = new AreaSelectionWindow();
					var dc = window.DataContext as AreaSelectionViewModel;
					// If the window's DataContext is not an AreaSelectionViewModel, the dialog is
					// skipped and the result stays empty, because there would be nowhere to read
					// DialResult from.
					if(dc != null)
					{
						window.ShowDialog();
						res = dc.DialResult;
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода ShowAreaSelectionWindow:");
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода ShowAreaSelectionWindow: {exHandle.Message}\n");
				}
			return res;
		}

		/// <summary>
		/// Follows the same no-argument rule as ShowAreaSelectionWindow; the result is whatever
		/// DialResult the form holds after it closes.
		/// </summary>
		[LispFunction(nameof(ShowAreaEditorWindow))]
		public static string ShowAreaEditorWindow(ResultBuffer args)
		{
			var res = "";
			if(args == null)
				try
				{
					var dial = new forms.AreaEditorForm();
					dial.ShowDialog();
					res = dial.DialResult;
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода ShowAreaEditorWindow:");
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода ShowAreaEditorWindow: {exHandle.Message}\n");
				}
			return res;
		}

		/// <summary>
		/// Returns a Lisp list of ObjectIds ordered by the line type order in the communication
		/// lines settings section. Each text argument is a cable handle whose type is read from the
		/// line database.
		/// </summary>
		[LispFunction(nameof(SortObjectIdByLsTypePrior))]
		public static ResultBuffer SortObjectIdByLsTypePrior(ResultBuffer args)
		{
			var resBuffer = new ResultBuffer();
			if(args != null)
				try
				{
					var dict = new Dictionary<string, string>();
					foreach(var tv in args.AsArray())
					{
						if(tv.TypeCode == (int) LispDataType.Text)
						{
							var handle = tv.Value.ToString();
							var lsType = GenXmlHelper.GetAttrValueByCableHandle(GlobalNames.LsDbFilePath, handle, "type");
							// Dictionary.Add throws on a repeated handle, and the catch is reached
							// before ListBegin is added, so duplicate handles yield an empty
							// buffer.
							dict.Add(handle, lsType);
						}
					}
					var typesOrder = XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionCommLines);

					resBuffer.Add(new TypedValue((int) LispDataType.ListBegin));

					// The outer loop over configured types sets the order: handles of the first
					// configured type come first, and handles whose type is not configured are
					// dropped. Within one type, the order follows dictionary enumeration.
					foreach(var type in typesOrder)
					{
						foreach(var pair in dict)
						{
							if(pair.Value == type)
							{
								// Handles that do not resolve to an ObjectId are skipped, so the
								// list can be shorter than the input.
								if(pair.Key.IsHandleValid(out ObjectId oid))
								{
									resBuffer.Add(new TypedValue((int) LispDataType.ObjectId, oid));
								}
							}
						}
					}

					resBuffer.Add(new TypedValue((int) LispDataType.ListEnd));
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода SortObjectIdByLsTypePrior:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода SortObjectIdByLsTypePrior: {exHandle.Message}\n");
				}
			return resBuffer;
		}

		/// <summary>
		/// Takes one text argument listing applied settings tab indexes separated by "##" and runs
		/// only the refresh steps for those tabs.
		/// </summary>
		[LispFunction(nameof(ApplySettings))]
		public static void ApplySettings(ResultBuffer args)
		{
			if(args != null
				 && args.AsArray().Count() == 1)
				try
				{
					var appliedTabIndexes = args.AsArray()[0].Value.ToString().Split(new string[] { "##" }, StringSplitOptions.None).ToList();

					if(appliedTabIndexes.Contains(SettingsNames.TabOtherIndex))
					{
						// bool.Parse throws on anything but true or false text, and the catch then
						// skips all remaining steps.
						UserOptions.IsAutoUpdateLead = bool.Parse(XmlConfigWorker.Read(SettingsNames.KeyIsAutoUpdateLead, SettingsNames.SectionCommon));
						UserOptions.IsCalcAndShowLsLengths = bool.Parse(XmlConfigWorker.Read(SettingsNames.KeyIsCalcAndShowLsLengths, SettingsNames.SectionCommon));
					}

					List<BaseItemDb> equips = null;
					// Equipment is loaded once and reused by both the UGO step and the connection
					// lines step.
					if(appliedTabIndexes.Contains(SettingsNames.TabConnLinesIndex) || appliedTabIndexes.Contains(SettingsNames.TabUgoIndex))
					{
						//Получаем все оборудование
						equips = GenXmlHelper.GetEquipments();
					}

					if(appliedTabIndexes.Contains(SettingsNames.TabUgoIndex))
					{
						//А теперь в каждом dwg файле меняем на обрудовании
						var allTeleports = GenFittingHelper.GetAllTeleports() // Получаем все теллепорты
							.Concat(equips); // Добавляем все оборудование
						var positionTexts = XmlConfigWorker.ReadValueDict(SettingsNames.SectionUgo, (int) SettingsNames.UgoProp.InnerPosText);

						// Группируем по ugoName
						var dictUgo = allTeleports.GroupBy(t => t.UgoName).ToDictionary(group => group.Key, group => group.ToList());

						foreach(var ugo in dictUgo.Keys)
						{
							// Группируем по имени пути
							var dictUgoPath = dictUgo[ugo].GroupBy(x => x.DwgId).ToDictionary(x => x.Key, x => x.ToList());
							foreach(var dwgGroup in dictUgoPath)
							{
								var dwgPath = DwgHelper.GetDwgPathById(dwgGroup.Key);
								// Drawings whose database cannot be obtained are skipped without a
								// message.
								var db = AcDbHelper.GetDb(dwgPath);
								if(db != null)
								{
									foreach(var item in dwgGroup.Value)
									{
										// The configured text for this UGO takes priority; without
										// one, the item keeps its own text and the comparisons
										// below find no change.
										var positionText = positionTexts.TryGetValue(ugo, out string configuredText) ? configuredText : item.PositionText; // Если нет имени в словаре, то оставляем все как есть
										var oldName = item.ModelPositName();

										if(item is Teleport)
										{

											// Units only get their stored positText updated; their
											// position name is not renamed.
											if(item is Unit)
											{
												if(item.PositionText != positionText)
												{
													item.UpdateInDb("positText", positionText, false);
												}
											}
											else
											{
												// The name is split into a prefix and a trailing
												// number, and only the prefix is swapped. For
												// example, if the trailing number of "AB12" is 12
												// and positionText is "XY", the prefix is "AB" and
												// the new name is "XY12". With no number, the whole
												// old name is replaced by positionText.
												var num = oldName.LastNum().ToString();
												var prefix = string.IsNullOrEmpty(num) ? oldName : oldName.Replace(num, string.Empty);
												var newName = oldName.Replace(prefix, positionText);
												if(newName != oldName)
												{
													item.SetPositName(newName, true, db);
													item.UpdateInDb("positText", positionText, false);
												}
											}
										}
										else // Это оборудование
										{
											// string.Replace throws on an empty search value, so
											// equipment without position text is left untouched.
											if(item.PositionText != positionText && item.PositionText != string.Empty)
											{
												// For example, old name "K3" with text "K" changing
												// to "Q" becomes "Q3"; Replace swaps every
												// occurrence, not just the leading one.
												var newName = oldName.Replace(item.PositionText, positionText);
												if(newName != oldName)
												{
													item.SetPositName(newName, true, db);
													item.UpdateInDb("positText", positionText, false);
												}
											}
											else if(item.PositionText == positionText)
											{
												// Также как и вышестоящие, игнорируем дывайсы...
												continue;
											}
										}
									}
								}
							}
						}
					}


					// Renames address communication lines to the configured address position text.
					if(appliedTabIndexes.Contains(SettingsNames.TabConnLinesIndex))
					{
						// The indexer throws when the settings lack an "address" entry, which ends
						// ApplySettings through the catch.
						var alsNewText = XmlConfigWorker.ReadValueDict(SettingsNames.SectionCommLines, (int) SettingsNames.CommlinesProp.InnerPosText)["address"];
						var alsNames = GenXmlHelper.GetAttrListTagByKey(GlobalNames.LsDbFilePath, "CommunicLines", "CommunicLine",
							new KeyValuePair<string, string>("type", "address"),
							"lsName", false);
						var oldPosText = string.Empty;
						// Iterating backwards lets RemoveAt drop names that already use the new
						// text without shifting indexes not yet visited. After the loop,
						// oldPosText holds the stripped prefix of the lowest-index name that still
						// needs renaming.
						for(int i = alsNames.Count - 1; i >= 0; i--)
						{
							var tempStr = alsNames[i].Replace(alsNames[i].LastNumPrefix(false), string.Empty);
							if(tempStr == alsNewText)
							{
								alsNames.RemoveAt(i);
							}
							else
							{
								oldPosText = tempStr;
							}
						}
						// Nothing is rewritten when every address line already uses the new text.
						if(alsNames.Any() && oldPosText != string.Empty)
						{
							//Получаем все ЛС в лс бд
							var alsDict = GenXmlHelper.GetLsList(alsNames).ToDictionary(addrLs => addrLs.Name, addrLs => addrLs.Name.Replace(oldPosText, alsNewText));
							//А теперь начинаем делать замену
							GenXmlHelper.AddAttrsByKey(GlobalNames.LsDbFilePath, alsDict, "lsName", "lsName", "CommunicLines", "CommunicLine", true);

							// Port line references are updated with the same map only on address
							// equipment, or on equipment whose master line types include address.
							var equipmentAddresses = equips.OfType<BaseFullEquipment>().Where(x => x.IsAddress || x.MasterLsTypes.Contains("address")).OfType<BaseItemDb>().ToList();
							GenXmlHelper.ChangeLsOnEquipPorts(GlobalNames.EquipDbFilePath, alsDict, equipmentAddresses);
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода ApplySettings:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода ApplySettings: {exHandle.Message}\n");
				}
		}

		/// <summary>
		/// Exposed to Lisp as StTmr. It passes the text of its single argument to EventTimer.Start
		/// and does nothing for any other argument count.
		/// </summary>
		[LispFunction("StTmr")]
		public static void StartTimer(ResultBuffer args)
		{
			if(args != null
				 && args.AsArray().Count() == 1)
			{
				EventTimer.Start(args.AsArray()[0].Value.ToString(), true);
			}
		}

		/// <summary>
		/// Exposed to Lisp as SpTmr; its arguments are ignored.
		/// </summary>
		[LispFunction("SpTmr")]
		public static void StopTimer(ResultBuffer args)
		{
			EventTimer.Stop(true, false);
		}

		/// <summary>
		/// Expects a message and a total step count, and the meter label is the message followed by
		/// a colon. A non-numeric count throws in Int32.Parse and leaves pm unchanged.
		/// </summary>
		[LispFunction(nameof(StProgBar))]
		public static void StProgBar(ResultBuffer args)
		{
			if(args != null)
				try
				{
					if(args.AsArray().Count() == 2)
					{
						var message = args.AsArray()[0].Value.ToString();
						pm = new ProgressMeterWrapper(Int32.Parse(args.AsArray()[1].Value.ToString()), message + ":");
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle,"Ошибка метода StProgBar:");
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода StProgBar: {exHandle.Message}\n");
				}
		}

		[LispFunction(nameof(IncProgBar))]
		public static void IncProgBar(ResultBuffer args)
		{
			// The null-conditional call makes this a no-op until StProgBar has created the meter.
			pm?.MeterProgress();
		}

		[LispFunction(nameof(SpProgBar))]
		public static void SpProgBar(ResultBuffer args)
		{
			pm?.Stop();
		}

		/// <summary>
		/// Writes the second text argument to the log at the level named by the first: info, error
		/// or warn, in any letter case.
		/// </summary>
		[LispFunction(nameof(WriteLog))]
		public static void WriteLog(ResultBuffer args)
		{
			if(args != null
				 && args.AsArray().Count() == 2)
				try
				{

					TypedValue tv1 = args.AsArray()[0];
					TypedValue tv2 = args.AsArray()[1];
					if(tv1.TypeCode == (int) LispDataType.Text &&
							tv2.TypeCode == (int) LispDataType.Text)
					{
						var type = tv1.Value.ToString();
						var str = tv2.Value.ToString();
						switch(type.ToLower())
						{
							case "info":
								Logger.Info(str);
								break;
							case "error":
								Logger.Error(str);
								break;
							case "warn":
								Logger.Warn(str);
								break;
							default:
								Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Неверный тип лога команды WriteLog: \n");
								break;
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода WriteLog:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода WriteLog: {exHandle.Message}\n");
				}
			else
			{
				//вывод сообщения о лиспе
				Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Неверное число аргументов команды WriteLog \n");
			}
		}

		/// <summary>
		/// Counts items in the current group. Type "0" counts Break items among fittings whose
		/// group id is read from USERS2. Type "1" counts non-master Krk equipment whose group id is
		/// read from USERI5. Other types and failures return 0.
		/// </summary>
		[LispFunction(nameof(GetCurrentGroupCnt))]
		public static int GetCurrentGroupCnt(ResultBuffer args)
		{
			if(args != null
				 && args.AsArray().Count() == 1)
				try
				{
					TypedValue tv1 = args.AsArray()[0];
					if(tv1.TypeCode == (int) LispDataType.Text)
					{
						var type = tv1.Value.ToString();
						string sysVarName = type == "0" ? "USERS2" : "USERI5";
						string dbPath = type == "0" ? GlobalNames.FittingsDbFilePath : GlobalNames.EquipDbFilePath;
						//id из сист переменной
						var groupId = Application.GetSystemVariable(sysVarName).ToString();
						// Collects the handles of every Equipment element with that group id in
						// the chosen database.
						var handles = GenXmlHelper.GetAttrListTagByKey(dbPath, "EquipmentList", "Equipment", new KeyValuePair<string, string>("id", groupId), "handle");
						if(type == "0")
						{
							//Получаем кол-во разрывов
							var breakCnt = handles.Count(x => GenXmlHelper.GetItemByHandle(x, dbPath) is Break);
							return breakCnt;
						}
						else if(type == "1")
						{
							// When USERI2 is "1", the Krk count is skipped and 0 is returned.
							if(Application.GetSystemVariable("USERI2").ToString() == "1") return 0;
							var krks = GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("handle", handles, true) }).OfType<Krk>();
							return krks.Count(mrk => !mrk.IsMaster);
						}
					}
				}
				catch(System.Exception exHandle)
				{
					Logger.Error(exHandle, "Ошибка метода GetCurrentGroupCnt:", args.ToStringExtended());
					//вывод сообщения о лиспе
					Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage($"Ошибка метода GetCurrentGroupCnt: {exHandle.Message}\n");
				}
			return 0;
		}
	}
}
