/*
 * Exposes LISP-callable AutoCAD functions that prepare data for output documentation: a modal
 * window for choosing documents, temporary text tables of symbols and communication lines, a LISP
 * list of wiring-diagram block placements, and the cable journal XML. Each function returns its
 * empty result ("", null or 0) at once if LISP passes any argument. ShowSelectDocsWindow stores
 * the view model's interval in _interval, and CreateWiringDiagramTmpFile spaces blocks with it, so
 * the window should run first in a session. Both table functions overwrite the same
 * GlobalNames.DocTempFilePath in Windows-1251 and return that path. Errors are logged and echoed
 * to the active editor.
 */
using System;
using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.DatabaseServices;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using ALVENIX.Views;
using ALVENIX.ViewModels;
using ModulesLibrary.utils;
using System.IO;
using System.Linq;
using ModulesLibrary.Names;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items.Equip;
using System.Xml.Linq;
using ModulesLibrary.Items;
using ModulesLibrary.LsItems;
using System.Text;
using ModulesLibrary;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;

namespace ALVENIX
{
	public class MyCommands
	{
		/// <summary>
		/// Shared between calls: written only by ShowSelectDocsWindow and read by
		/// CreateWiringDiagramTmpFile; stays at its default 0 until a window has returned a
		/// DocsSelectionViewModel.
		/// </summary>
		static double _interval;

		/// <summary>
		/// Kept static so a repeated call can close a window still open from an earlier call before
		/// a new one is created.
		/// </summary>
		public static MainWindow DocsSelectionWindow;


		[LispFunction("ShowSelectDocsWindow")]
		public static string ShowSelectDocsWindow(ResultBuffer args)
		{
			string result = "";

			if (args != null)
				return result;

			try
			{
				if (DocsSelectionWindow != null && !DocsSelectionWindow.IsClosed)
				{
					DocsSelectionWindow.Close();
				}

				// Re-enables backups before the window opens; CreateDataFileCableJournal switches
				// them off only around its own save.
				BackupHelper.IsBackupCreationEnabled = true;

				Logger.Info("Открытие окна выходной документации");

				DocsSelectionWindow = new MainWindow();
				// The window is modal, so the view model is read below only after the user has
				// closed it.
				Application.ShowModalWindow(Application.MainWindow.Handle, DocsSelectionWindow, false);

				if (DocsSelectionWindow.DataContext is DocsSelectionViewModel vm)
				{
					result = vm.Result;
					_interval = vm.Interval.Value;
				}
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка метода ShowSelectDocsWindow:");
				Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода ShowSelectDocsWindow: " + ex.Message + "\n");
			}
			return result;
		}



		[LispFunction("CreateUgoTabTmpFile")]
		public static string CreateUgoTabTmpFile(ResultBuffer args)
		{
			string result = "";

			if (args != null)
				return result;
			try
			{
				// Maps each symbol name to a count string; that string becomes the prefix of the
				// non-remote descriptions built below.
				Dictionary<string, string> ugoList = XmlConfigWorker.ReadValueDict(SettingsNames.SectionUgo, 3);

				List<string> ugoInfo = new List<string>();

				Dictionary<string, List<string>> ugoArtList = new Dictionary<string, List<string>>();

				var remoteDevices = new List<string> { "RC-UGO-BRP-01", "RC-UGO-IP12-01", "RC-UGO-IP24-01", "RC-TSP-RUBEZH-BR-12", "RC-UGO-SHUNV-01", "RC-UGO-SHUZ-01" };

				var soundeDevices = new List<string> { "RC-UGO-OR-01", "RC-UGO-OR-03" };


				foreach (var ugoName in ugoList.Keys)
				{
					// Collects every article whose equipment entry in the DB file carries this
					// ugoName, and pairs it with the brand read from the library file.
					foreach (var article in GenXmlHelper.GetAttrListTagByKey(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", new KeyValuePair<string, string>("ugoName", ugoName), "article", false))
					{
						string bridgeArt = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", article), "brand", "EquipmentList", "Equipment");

						// An article listed under several names keeps only the first name met, so
						// each article yields exactly one output row.
						if (!ugoArtList.ContainsKey(article))
						{
							ugoArtList.Add(article, new List<string>() { ugoName, bridgeArt });
						}
					}
				}

				foreach (var keyPair in ugoArtList)
				{
					string ugoName = keyPair.Value[0];

					string fileUgoName = ugoName;

					string ugoDescr = "";

					// Remote devices are described by their distinct position names, ordered by
					// LastNum and joined with spaces; the trailing space is trimmed when the row
					// is built.
					if (remoteDevices.Contains(ugoName))
					{
						foreach (string ugoDisplName in GenXmlHelper.GetAttrListTagByKey(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", new KeyValuePair<string, string>("article", keyPair.Key), "positName", false).Distinct().OrderBy(x => x.LastNum()).ToList())
						{
							ugoDescr += ugoDisplName + " ";
						}
					}
					else if (soundeDevices.Contains(ugoName) && keyPair.Key != "$$$25")
					{
						var equipments = GenXmlHelper.GetEquipments(new List<SearchCondit>() { new SearchCondit("ugoName", new List<string> { ugoName }, true, false, false) }).OfType<SpeachColumn>();
						var powerList = new List<string>();

						foreach (var equipment in equipments)
						{
							if (keyPair.Key == equipment.Article)
								powerList.Add(equipment.Power.ToString(CultureInfo.InvariantCulture));
						}

						string count = ugoList[ugoName];

						foreach (var power in powerList.OrderBy(x => x.TryGetInt()).ToList())
						{
							string toWrite = count + $"n\\{power}Вт ";
							// Skips a power already written, since several pieces of equipment
							// with the same article can share a power.
							if (!ugoDescr.Contains(toWrite))
								ugoDescr += toWrite;
						}
					}
					else
					{
						string count = ugoList[ugoName];
						string posType = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", keyPair.Key), "positType", "EquipmentList", "Equipment");
						string itemType = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", keyPair.Key), "type", "EquipmentList", "Equipment").ToLower();

						// Address positions give "x{count}y.z", plus ".n" for Krk; other positions
						// give count + "n", plus ".w" for Krk or Msr. With count "1", a Krk
						// address item yields "x1y.z.n" and a Msr item yields "1n.w".
						if (posType.ToLower() == PositionTypes.ADDRESS)
						{
							ugoDescr = $"x{count}y.z" + (itemType == ItemTypes.Krk ? ".n" : "");
						}
						else
						{
							ugoDescr = count + "n" + (itemType == ItemTypes.Krk || itemType == ItemTypes.Msr ? ".w" : "");
						}

					}


					// The brand column is the library name followed by the brand collected per
					// article in the first loop.
					string brand = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipLibFilePath, new KeyValuePair<string, string>("article", keyPair.Key), "name", "EquipmentList", "Equipment") + " " + keyPair.Value[1];

					// Rows are "name###description###brand"; SortedOutputToTempFile splits on
					// "###" to recover the name.
					string resStr = $"{fileUgoName}###{ugoDescr.TrimEnd()}###{brand}";

					ugoInfo.Add(resStr);
				}

				// sorting
				SortedOutputToTempFile(ugoInfo);

				result = GlobalNames.DocTempFilePath;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка метода CreateUgoTabTmpFile:");
				Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CreateUgoTabTmpFile: " + ex.Message + "\n");
			}
			return result;
		}

		static void SortedOutputToTempFile(List<string> ugoInfoList)
		{
			// Group keys in output order; a row whose shortened name matches a key is written in
			// that group, and all other rows follow sorted alphabetically.
			var needOrder = new List<string>
			{
				"PPK", "PUU", "BKI", "UDPD", "UDPP", "IDTA", "IDTA-PP", "IOM", "IKN", "ITTA", "IKA", "IKN-PP", "IRA", "IOPPA", "IOZ", "IOPO", "IDTN", "IDTN-PP",
				"IDLNI", "IDLNP", "IDNA", "ITTN", "IPN", "IRN", "IOAI", "IOAP", "IOPP", "IOPL", "IOK", "IOTR", "IOTN", "IOUK", "IOUZ", "IORI", "IORP", "OR", "OZ", "OS",
				"OK", "MKD", "IM", "CONTR", "SCH", "DOV", "ZAM", "ZSH", "SBTN", "SHL", "TUR", "MDU", "VENT", "KLAP", "BTN", "MUP", "EDU", "SHUNV", "SHUZ", "SHS", "AM",
				"RM", "IZ", "PRU", "IP12", "IP24", "AVR", "RNP", "BRP", "MS", "UOO", "UOSH", "MPP", "MPG", "MPW", "SNR", "MIC", "PC", "BS", "VP", "MRK", "KRK", "UPI",
				"CAM", "COM", "CCR", "MON", "PR"
			};


			using (StreamWriter file = new StreamWriter(GlobalNames.DocTempFilePath, false, Encoding.GetEncoding("Windows-1251")))
			{
				// Copy of the input from which grouped rows are removed, leaving the unmatched
				// tail.
				List<string> ugoInfoList2 = new List<string>();

				foreach (var ugo in ugoInfoList)
				{
					ugoInfoList2.Add(ugo);
				}

				var enumUgo = new Dictionary<string, List<string>>();

				foreach (var ugoName in needOrder)
				{
					enumUgo.Add(ugoName, new List<string>());
				}

				foreach (var item in ugoInfoList)
				{
					// The group key is the name with "RC-UGO-" removed and its last three
					// characters dropped: "RC-UGO-OR-01" becomes "OR-01" and then "OR".
					// "RC-TSP-RUBEZH-BR-12" becomes "RC-TSP-RUBEZH-BR", matches no key and goes to
					// the tail.
					char[] nameChars = (item.Split(new[] { "###" }, StringSplitOptions.None)[0]).Replace("RC-UGO-", "").ToCharArray();

					string name = "";

					for (int i = 0; i < nameChars.Length - 3; i++)
					{
						name += nameChars[i];
					}

					if (enumUgo.ContainsKey(name))
					{
						enumUgo[name].Add(item);
						// Remove drops only the first equal entry, which is enough because the
						// loop visits each occurrence once.
						ugoInfoList2.Remove(item);
					}
				}

				foreach (var ugoOrdered in needOrder)
				{

					if (enumUgo.ContainsKey(ugoOrdered))
					{
						foreach (var item in enumUgo[ugoOrdered])
						{
							file.WriteLine(item);
						}
					}
				}

				foreach (var item in ugoInfoList2.OrderBy(x => x))
				{
					file.WriteLine(item);
				}
			}
		}

		[LispFunction("CreateLsTabTmpFile")]
		public static string CreateLsTabTmpFile(ResultBuffer args)
		{
			string result = "";

			if (args != null)
				return result;
			try
			{
				// Each section entry is keyed by line type; Value[1] supplies the connection text
				// written in the first column.
				Dictionary<string, List<string>> lsList = XmlConfigWorker.ReadSection(SettingsNames.SectionCommLines);

				var lsObj = GenXmlHelper.GetLsList();

				var lsInfo = new List<string>();

				foreach (var lsSettings in lsList)
				{
					string lsConStr = string.Empty;
					string lsBrandStr = string.Empty;
					string lsType = string.Empty;

					var lsObjList = lsObj.Where(x => x.Type == lsSettings.Key).ToList();

					// Line types with no line objects in the project produce no row.
					if (lsObjList.Any())
					{
						lsConStr = lsSettings.Value[1];

						// Gathers the cables of every segment of lines of this type, keeps one per
						// FullBrand, sorts by brand then core cross-section and joins "brand size"
						// texts with "||".
						lsBrandStr = string.Join("||", lsObjList.SelectMany(x => x.Segments).Select(x => x.Cable).DistinctBy(x => x.FullBrand)
							.OrderBy(x => x.Brand).ThenBy(x => x.CrossSectionCore).Select(x => (x.Brand + " " + x.SizeDescr).Trim()).ToList().ToArray());

						lsType = lsSettings.Key;

						lsInfo.Add($"{lsConStr}###{lsBrandStr}###{lsType}");
					}
				}

				using (StreamWriter sw = new StreamWriter(GlobalNames.DocTempFilePath, false, Encoding.GetEncoding("Windows-1251")))
				{
					foreach (var itemInfo in lsInfo)
					{
						sw.WriteLine(itemInfo);
					}
				}

				result = GlobalNames.DocTempFilePath;
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка метода CreateLsTabTmpFile:");
				Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CreateLsTabTmpFile: " + ex.Message + "\n");
			}
			return result;
		}

		[LispFunction("CreateWiringDiagramTmpFile")]
		public static ResultBuffer CreateWiringDiagramTmpFile(ResultBuffer args)
		{
			var blocks = new List<PackageHelper.Block>();
			ResultBuffer result = null;

			if (args != null)
				return result;

			try
			{
				var items = GenXmlHelper.GetEquipments();

				// Distinct scheme names of the library entries for all articles present in the
				// project.
				var uniqueSchemeNames = GenXmlHelper
					.GetAttrListTagByKeyList(GlobalNames.EquipLibFilePath, "EquipmentList", "Equipment", "article", items.Select(x => x.Article).Distinct().ToList(), "schemeName")
					.Distinct().ToList();

				bool addCurrentUgo = false;

				// MDU handling: when flaps exist, an MDU that shares a control line name with a
				// flap adds a name built from the flap scheme prefix and the flap name's last
				// number. If any MDU has no such flap, or no flaps exist, addCurrentUgo keeps the
				// plain scheme.
				var mduList = items.Where(x => x.IsMdu).OfType<BaseNamedEquipment>().ToList();

				if (mduList.Any())
				{
					var flapList = items.Where(x => x.IsFlap).OfType<BaseNamedEquipment>().ToList();

					string flapScheme = string.Empty;

					if (flapList.Any())
					{
						// The flap scheme is read from the first MDU's article, so every MDU
						// shares one prefix.
						flapScheme = GenXmlHelper.GetAttrByArticle(GlobalNames.EquipLibFilePath, mduList.First().Article, "schemeName", "EquipmentList", "EquipmentList");

						foreach (BaseNamedEquipment mdu in mduList)
						{
							var controlLsNames = mdu.ConnectedLsSegments.Where(x => x.LsType == "control" && x.LsName != string.Empty).Select(x => x.LsName);

							var flapMdu = flapList.FirstOrDefault(x => x.ConnectedLsSegments.Select(y => y.LsName).Intersect(controlLsNames).Any());

							if (flapMdu != null)
							{
								string currentUgo = flapScheme.PrefixPosName() + flapMdu.Name.LastNum();

								if (!uniqueSchemeNames.Contains(currentUgo))
									uniqueSchemeNames.Add(currentUgo);
							}
							else
								addCurrentUgo = true;
						}
					}
					else
						addCurrentUgo = true;

					// The plain flap scheme is removed only when every MDU was matched to a flap.
					if (!addCurrentUgo) uniqueSchemeNames.Remove(flapScheme);
				}

				if (uniqueSchemeNames.Any())
				{
					// A list whose only entry is empty means no device has a diagram, so nothing
					// is built.
					if (uniqueSchemeNames.Count != 1 || uniqueSchemeNames[0] != string.Empty)
					{
						XDocument xDoc = XDocument.Load(GlobalNames.WiringDiagrDb);

						foreach (var ugoName in uniqueSchemeNames.Where(x => !string.IsNullOrEmpty(x)))
						{
							// Names are matched against the diagram DB with hyphens in place of
							// underscores.
							string diabUgoName = ugoName.Replace("_", "-");

							if (xDoc.Root != null)
							{
								foreach (var xDiabBlock in xDoc.Root.Elements())
								{
									var xAttr = xDiabBlock.Attribute("schemeName");
									if (xAttr != null && xAttr.Value == diabUgoName)
									{
										// A missing or unparsable size leaves the default 0.
										int.TryParse(xDiabBlock.Attribute("vertSpace")?.Value, out var height);
										int.TryParse(xDiabBlock.Attribute("horSpace")?.Value, out var width);

										blocks.Add(new PackageHelper.Block
										{
											Height = height,
											Width = width,
											UgoName = diabUgoName
										});

										// Only the first DB element with a matching schemeName is
										// used per name.
										break;
									}
								}
							}
						}

						// SetPosition fills PageNum and Position for every block, spacing them by
						// _interval.
						PackageHelper.BlockPosition.SetPosition(ref blocks, _interval);


						// The Y coordinate is flipped: y = (297 - Height) * Scale - Y; with Height
						// 97, Scale 1 and Y 50 this gives 150.
						blocks = blocks.Select(block => new PackageHelper.Block
						{
							Height = block.Height,
							Width = block.Width,
							PageNum = block.PageNum,
							UgoName = block.UgoName,
							Position = new Point2d(block.Position.X, (297 - block.Height) * PackageHelper.BlockPosition.Scale - block.Position.Y)
						}).ToList();

						// The result has the shape ((page name point) ...), with one inner list
						// per matched block.
						result = new ResultBuffer { new TypedValue((int)LispDataType.ListBegin) };

						foreach (var block in blocks)
						{
							result.Add(new TypedValue((int)LispDataType.ListBegin));
							result.Add(new TypedValue((int)LispDataType.Text, block.PageNum.ToString()));
							result.Add(new TypedValue((int)LispDataType.Text, block.UgoName));
							result.Add(new TypedValue((int)LispDataType.Point3d, new Point3d(block.Position.X, block.Position.Y, 0)));
							result.Add(new TypedValue((int)LispDataType.ListEnd));
						}

						result.Add(new TypedValue((int)LispDataType.ListEnd));
					}
				}

				// Still null only when no non-empty scheme name was found; a name list with no DB
				// matches returns an empty outer list instead.
				if (result == null)
				{
					MessageBox.Show("Схем подключения для устройств находящихся в проекте не предусмотрено", "Внимание", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}



			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка метода CreateWiringDiagramTmpDb:");
				Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CreateWiringDiagramTmpDb: " + ex.Message + "\n");
			}
			return result;
		}

		[LispFunction("CreateDataFileCableJournal")]
		public static int CreateDataFileCableJournal(ResultBuffer args)
		{
			bool result = false;

			if (args != null)
				return 0;

			try
			{
				// Backups are turned off while the journal file is saved.
				BackupHelper.IsBackupCreationEnabled = false;

				var xDoc = DocsHelper.GetCabJornalXmlData();
				xDoc.Save(GlobalNames.СabJournDbPath);

				result = true;

				BackupHelper.IsBackupCreationEnabled = true;
			}
			catch (Exception ex)
			{
				BackupHelper.IsBackupCreationEnabled = true;
				Logger.Error(ex, "Ошибка метода CreateCableJournal:");
				Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода CreateCableJournal: " + ex.Message + "\n");
			}

			// LISP receives 1 only when the journal was saved, otherwise 0.
			if (result == false)
				return 0;

			return 1;
		}
	}
}
