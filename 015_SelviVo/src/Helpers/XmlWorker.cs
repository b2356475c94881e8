/*
 * Builds a specification tree from a project's XML databases and exports it. Read resets the
 * shared error list, then LoadEquipInfo loads the equipment catalogue and ranking settings into
 * static fields. For each section and cupboard category, Read calls ReadDevices, ReadAls and
 * ReadFittings; each loads its project file again and filters nodes through the ItemsReadRule it
 * is given. Errors gathered in the static list are shown as a count and logged once at the end.
 * Export flattens the resulting tree into SpecItem elements via FillXml, and GetDwgId looks up a
 * drawing's id in the project file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using ModulesLibrary.Names;
using ModulesLibrary.utils;
using SelviVo.ViewModels;
using Logger = ModulesLibrary.utils.Logger;

namespace SelviVo.Helpers
{
	/// <summary>
	/// All shared state lives in static fields that are filled during Read, so ReadDevices relies
	/// on LoadEquipInfo having run earlier in the same Read call.
	/// </summary>
	public static class XmlWorker
	{
		/// <summary>
		/// Keys of the UGO settings section; an item's position in this array becomes its sort
		/// Order in ReadDevices.
		/// </summary>
		private static string[] _rankedEquipmentArray;
		/// <summary>
		/// Maps ugoName to a reserve string read from the UGO section; each catalogue item parses
		/// its entry into Reserve.
		/// </summary>
		private static Dictionary<string, string> _reservEquipDictionary;
		/// <summary>
		/// Messages collected during one Read; recreated at its start so counts do not carry over
		/// between runs.
		/// </summary>
		private static List<string> _errors;
		/// <summary>
		/// Catalogue entries with isInSpec set to "true", matched by article in ReadDevices.
		/// </summary>
		private static List<SpecificationItem> _equipInfo;

		/// <summary>
		/// Returns the Id of the first ProjectFile whose FileName, joined to the DWG directory,
		/// equals dwgPath exactly. The string comparison is ordinal and case-sensitive, so a path
		/// differing only in case or separators does not match. Returns an empty string when no
		/// project is open, nothing matches, or the match has no Id.
		/// </summary>
		public static string GetDwgId(string dwgPath)
		{
			var result = "";

			var currrntPj = GlobalNames.CurrentProjectDirPath;
			// The value "none" marks that no project is open; returning early avoids loading a
			// project file from that directory.
			if (currrntPj == "none")
			{
				return "";
			}

			XDocument projectXmlDocument =
				XDocument.Load(currrntPj + "\\" + GlobalNames.ProjectFileName);

			foreach (var el in projectXmlDocument
			                  .Descendants("Project")
			                  .Descendants("DwgFiles")
			                  .Elements("ProjectFile"))
			{
				// Entries without FileName or Id are skipped instead of failing, and the loop
				// keeps looking for another match.
				if (!el.Elements("FileName").Any())
					continue;
				var fileName = el.Elements("FileName").First().Value;
				if (dwgPath != Path.Combine(GlobalNames.ProjectDwgDirectoryPath, fileName))
					continue;
				if (!el.Elements("Id").Any())
					continue;
				result = el.Elements("Id").First().Value;
				break;
			}

			return result;
		}

		/// <summary>
		/// Any existing file at the target path is overwritten; the directory is created first
		/// because XDocument.Save does not create missing folders.
		/// </summary>
		public static void Export(string exportPath, string fileName, IEnumerable<SpecificationViewModel> categories)
		{
			var specItems = new XElement("SpecItems");
			FillXml(specItems, categories);

			if (!Directory.Exists(exportPath))
			{
				Directory.CreateDirectory(exportPath);
			}

			var doc = new XDocument(specItems);
			doc.Save(Path.Combine(exportPath, fileName));
		}

		/// <summary>
		/// Recurses into category nodes and writes only leaf items, so the exported list is flat.
		/// For example, a category holding a subcategory with two items adds two SpecItem elements
		/// directly under specItems. Null text fields become empty attributes rather than being
		/// left out.
		/// </summary>
		public static void FillXml(XElement specItems, IEnumerable<SpecificationViewModel> specificationItems)
		{
			foreach (var item in specificationItems)
			{
				if (item.IsCategory)
				{
					FillXml(specItems, item.Children);
				}
				else
				{
					var xSpecItem = new XElement("SpecItem");
					xSpecItem.SetAttributeValue("Name", item.Name ?? "");
					xSpecItem.SetAttributeValue("Article", item.Article ?? "");
					xSpecItem.SetAttributeValue("Units", item.Units ?? "");
					xSpecItem.SetAttributeValue("Quantity", item.DisplayQuantity.ToString());
					
					specItems.Add(xSpecItem);
				}
			}
		}

		/// <summary>
		/// Builds the tree in two passes per section. First, each cupboard category is read with
		/// the cupboard rule and its leaf items are flattened into one category node. Then the
		/// section itself is read with the outer rule, and the category nodes are appended under
		/// its equipment group.
		/// </summary>
		public static List<SpecificationViewModel> Read(string pathToProject, ItemsReadRule readRule)
		{
			// Must come before LoadEquipInfo, which already records load failures into this list.
			_errors = new List<string>();
			LoadEquipInfo(pathToProject);

			var result = new List<SpecificationViewModel>();
			foreach (var section in readRule.PermittedValuesDict.Keys)
			{
				var catResults = new List<SpecificationViewModel>();

				var specInfo = readRule.PermittedValuesDict[section];

				foreach (var category in specInfo.CupboardReadRule.PermittedValuesDict.Keys)
				{
					// The cupboard rule's current category is set before the three reads, because
					// they filter nodes through this rule's IsPermitted.
					specInfo.CupboardReadRule.CurrentCategory = category;

					var result1 = new SpecificationViewModel { Name = category, IsExpanded = true, IsCategory = true };
					var devices = ReadDevices(pathToProject, specInfo.CupboardReadRule);
					var als = ReadAls(pathToProject, specInfo.CupboardReadRule);
					var fittings = ReadFittings(pathToProject, specInfo.CupboardReadRule);

					if (devices != null)
					{
						// GetAllChildren(true) with the category filter drops the group nodes, so
						// devices, cables and fittings for one category end up mixed in a single
						// list.
						foreach (var item in devices.GetAllChildren(true).Where(x => !x.IsCategory))
						{
							result1.AddChild(item);
						}
					}

					if (als != null)
					{
						foreach (var item in als.GetAllChildren(true).Where(x => !x.IsCategory))
						{
							result1.AddChild(item);
						}
					}

					if (fittings != null)
					{
						foreach (var item in fittings.GetAllChildren(true).Where(x => !x.IsCategory))
						{
							result1.AddChild(item);
						}
					}

					// Categories with no matching items are dropped.
					if (result1.ChildrenCount > 0)
					{
						catResults.Add(result1);
					}

				}

				// Section-level items are read after the cupboard pass, with the outer rule
				// pointed at this section.
				readRule.CurrentCategory = section;
				SpecificationViewModel devicesResult = ReadDevices(pathToProject, readRule);
				SpecificationViewModel alsResult = ReadAls(pathToProject, readRule);
				SpecificationViewModel fittingsResult = ReadFittings(pathToProject, readRule);

				// Category nodes always land under the equipment group. If the section has no
				// devices of its own, an empty group is created for them, so a section with only
				// cupboard items still shows an equipment group.
				foreach (var catresult in catResults)
				{
					if (devicesResult == null)
						devicesResult = new SpecificationViewModel { Name = "Оборудование", IsCategory = true };
					devicesResult.AddChild(catresult);
				}

		        // The "defCateg" section is not wrapped: its groups go straight to the top level.
		        // Other sections get a named node, which is kept only if it has children.
		        if (section == "defCateg")
		        {
			        if (devicesResult != null)
				        result.Add(devicesResult);
			        if (alsResult != null)
				        result.Add(alsResult);
			        if (fittingsResult != null)
				        result.Add(fittingsResult);
		        }
		        else
				{
					var sectionResult = new SpecificationViewModel { Name = section, IsExpanded = true, IsCategory = true };

					if (devicesResult != null)
						sectionResult.AddChild(devicesResult);
					if (alsResult != null)
						sectionResult.AddChild(alsResult);
					if (fittingsResult != null)
						sectionResult.AddChild(fittingsResult);

					if (sectionResult.ChildrenCount > 0)
						result.Add(sectionResult);

				}
			}
			// Errors from all sections are reported once: a message box shows the count, then each
			// message is logged.
			if (_errors.Count > 0)
			{
				MessageBox.Show(string.Format("При формировании спецификации возникли ошибки. Всего ошибок: {0}. Ошибки записаны в лог.",
					_errors.Count));
				foreach (var error in _errors)
				{
					Logger.Error(error);
				}
			}
			return result;
		}

		/// <summary>
		/// A failed file load leaves the XmlDocument empty with a null DocumentElement, so the node
		/// list stays null and _equipInfo stays empty instead of throwing. Failures for a single
		/// catalogue node are caught per node, so one bad entry skips only that entry.
		/// </summary>
		private static void LoadEquipInfo(string pathToProject)
		{
			_equipInfo = new List<SpecificationItem>();

			var equipInfoXml = new XmlDocument();
			try
			{
				equipInfoXml.Load(Path.Combine(pathToProject, "RCL", "db_equip.xml"));
			}
			catch (Exception)
			{
				_errors.Add("Ошибка загрузки db_equip.xml");
            }

			XmlNodeList equipInfoXmlNodeList = null;
			try
			{
				equipInfoXmlNodeList = equipInfoXml.DocumentElement?.SelectNodes("/EquipmentList/Equipment");
			}
			catch (Exception)
			{
				_errors.Add("Ошибка чтения db_equip");
            }

			try
			{
				
					// Both settings come from the UGO section: the ranked keys drive ordering in
					// ReadDevices, and the dictionary supplies each item's Reserve.
					_rankedEquipmentArray = XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionUgo); 
                    _reservEquipDictionary = XmlConfigWorker.ReadValueDict(SettingsNames.SectionUgo, 4); 
				}
				catch
			{
					_errors.Add("Ошибка чтения настроек оборудования. Секция UGO");
            }

			if (equipInfoXmlNodeList != null)
			{
				foreach (XmlNode node in equipInfoXmlNodeList)
				{
					// Only nodes whose isInSpec is exactly "true" are kept; a missing attribute
					// also excludes the node.
					if (!(node.Attributes?["isInSpec"] != null && node.Attributes["isInSpec"].Value == "true"))
						continue;
					try
					{
						// A missing required attribute, a non-numeric idCat, or an ugoName without
						// an entry in the reserve dictionary throws here, so the node is skipped
						// and an error is recorded. The optional akbInfo and keyInfo are split on
						// "||" into lists and stay null when absent.
						_equipInfo.Add(new SpecificationItem
						{
							CatId = int.Parse(node.Attributes["idCat"].Value),
                            Article = node.Attributes["article"].Value,
							Name = node.Attributes["name"].Value,
							Brand = node.Attributes["brand"].Value,
							Manufacturer = node.Attributes["manufacturer"].Value,
							UgoName = node.Attributes["ugoName"].Value,
							Reserve = int.Parse(_reservEquipDictionary[node.Attributes["ugoName"].Value]),
							Units = node.Attributes["units"].Value,
							IsSpecDel = node.Attributes["isSpecDel"].Value == "1",
							AkbInfo = node.Attributes["akbInfo"]?.Value.Split(new[] { "||" }, StringSplitOptions.None).ToList(),
							HaspInfo = node.Attributes["keyInfo"]?.Value.Split(new[] { "||" }, StringSplitOptions.None).ToList()
						});
					}
					catch (Exception e)
					{
						Logger.Error(e);
						_errors.Add("Ошибка составления списка оборудования.");
					}
				}
			}
		}

		/// <summary>
		/// Counts project equipment by article against the catalogue loaded by LoadEquipInfo. The
		/// project file, or its backup via GetPathToBakupIfExist, is reloaded on every call.
		/// Returns null when loading fails or nothing passes the rule, so callers must check for
		/// null.
		/// </summary>
		private static SpecificationViewModel ReadDevices(string pathToProject, ItemsReadRule readRule)
		{
			var devicesResult = new SpecificationViewModel { Name = "Оборудование", IsCategory = true };

			var xmlFile = new XmlDocument();
			try
			{
				xmlFile.Load(GenXmlHelper.GetPathToBakupIfExist(Path.Combine(pathToProject, "RCPD", "db_proj_equip.xml")));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка загрузки db_proj_equip.xml/.bak");
				_errors.Add("Ошибка загрузки db_proj_equip.xml/.bak");
				return null;
			}

			var specDict = new Dictionary<string, SpecificationItem>();
			
			if (xmlFile.DocumentElement != null)
			{
				XmlNodeList nodeList = null;
				try
				{
					nodeList = xmlFile.DocumentElement.SelectNodes("/EquipmentList/Equipment");
				}
				catch (Exception e)
				{
					Logger.Error(e, "Ошибка чтения db_proj_equip.");
					_errors.Add("Ошибка чтения db_proj_equip.");
				}

				if (nodeList != null)
				{
					foreach (XmlNode node in nodeList)
					{
						if (!readRule.IsPermitted(node))
							continue;

						// A repeated article adds one only when isBorder is absent or "true"; the
						// first occurrence always counts as 1. For example, three nodes with the
						// same article, where the second has isBorder="false", give Quantity 2.
						if (node.Attributes != null && specDict.ContainsKey(node.Attributes["article"].Value))
						{
							if (node.Attributes["isBorder"] == null
                                || node.Attributes["isBorder"].Value == "true")
							{
								specDict[node.Attributes["article"].Value].Quantity++;
							}

						}
						else if (node.Attributes != null && _equipInfo.FirstOrDefault(x => x.Article == node.Attributes["article"].Value) != null)
						{
							// Articles not in the catalogue are passed over without any error.
							// Catalogue values are copied into a new item, an article starting
							// with "$$$" is shown as empty, and the handle of the first matching
							// node is kept.
							try
							{
								var res = _equipInfo.Find(x => x.Article == node.Attributes["article"].Value);
								specDict.Add(node.Attributes["article"].Value, new SpecificationItem
								{
									Quantity = 1,
									CatId = res.CatId,
									Article = res.Article.StartsWith("$$$") ? string.Empty : res.Article,
									Name = res.Name,
									Brand = res.Brand,
									Manufacturer = res.Manufacturer,
									Reserve = res.Reserve,
									Units = res.Units,
									UgoName = res.UgoName,
									IsSpecDel = res.IsSpecDel,
									AkbInfo = res.AkbInfo,
									HaspInfo = res.HaspInfo,
									Handle = node.Attributes["handle"].Value
								});
							}
							catch (Exception e)
							{
								Logger.Error(e, "Ошибка добавления оборудования.");
								_errors.Add("Ошибка добавления оборудования.");
							}
						}
					}
				}
			}

			var results = new List<SpecificationViewModel>();
			var rankedResult = new List<SpecificationViewModel>();
			foreach (var keyValue in specDict)
			{
				// Ranking matches UgoName, with underscores turned into hyphens, against the
				// setting keys, and the index found becomes the sort order. For example, with keys
				// A-1 and B-2, an item whose UgoName is B_2 gets Order 1.
				if (Array.IndexOf(_rankedEquipmentArray, keyValue.Value.UgoName.Replace('_', '-')) >= 0)
				{
					rankedResult.Add(new SpecificationViewModel(keyValue.Value) { Order = Array.IndexOf(_rankedEquipmentArray, keyValue.Value.UgoName.Replace('_', '-')) });
				}
				else
				{
					// Unranked items share Order 99999 and are appended after the ranked ones, in
					// dictionary order.
					results.Add(new SpecificationViewModel(keyValue.Value) { Order = 99999 });
				}
			}

			// When no item was collected, ranked or unranked, the whole devices group is dropped.
			if (rankedResult.Count > 0 || results.Count > 0)
			{
				foreach (var specificationItem in rankedResult.OrderBy(x => x.Order))
				{
					devicesResult.AddChild(specificationItem);
				}
				foreach (var specificationItem in results)
				{
					devicesResult.AddChild(specificationItem);
				}
				return devicesResult;
			}
			return null;
		}

		/// <summary>
		/// Sums cable lengths per cable id from the line segments, then describes each id from the
		/// cable catalogue. Returns null when either file fails to load or no cable is produced.
		/// </summary>
		private static SpecificationViewModel ReadAls(string pathToProject, ItemsReadRule readRule)
		{
			var lsFile = new XmlDocument();
			var cableInfo = new XmlDocument();
			var devicesResult = new SpecificationViewModel { Name = "Кабели и провода", IsCategory = true };
			try
			{
				lsFile.Load(GenXmlHelper.GetPathToBakupIfExist(Path.Combine(pathToProject, "RCPD", "db_proj_ls.xml")));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка загрузки db_proj_ls.xml/.bak");
				_errors.Add("Ошибка загрузки db_proj_ls.xml/.bak");
				return null;
			}

			try
			{
				cableInfo.Load(Path.Combine(pathToProject, "RCL", "db_cables.xml"));
			}
			catch (Exception exception)
			{
				Logger.Error(exception, "Ошибка загрузки db_cables.xml");
				_errors.Add("Ошибка загрузки db_cables.xml");
				return null;
			}

			var reserve = 0;
			try
			{
				// A single reserve value from the root Cables element applies to every cable. If
				// it cannot be read, reserve stays 0 and reading continues.
				reserve = int.Parse(cableInfo.DocumentElement?.SelectNodes("/Cables").Item(0)
					.Attributes["reserve"].Value);
			}
			catch (Exception e)
			{
				Logger.Error(e, "Ошибка чтения db_cables.xml. Аттрибут 'reserve' не может быть прочитан.");
				_errors.Add("Ошибка чтения db_cables.xml. Аттрибут 'reserve' не может быть прочитан.");
            }
			XmlNodeList xmlCables = null;
			try
			{
				xmlCables = cableInfo.DocumentElement?.SelectNodes("/Cables/Cable");
			}
			catch (Exception e)
			{
				Logger.Error(e, "Ошибка чтения /Cables/Cable");
				_errors.Add("Ошибка чтения db_cables.xml. Ошибка чтения списка кабелей.");
			}
			var cablesDict = new Dictionary<int, XmlNode>();
			// Cable nodes are indexed by integer id; a duplicate or unparsable id is recorded as
			// an error and the first entry is kept.
			foreach (XmlNode xmlCable in xmlCables)
			{
				try
				{
					cablesDict.Add(int.Parse(xmlCable.Attributes["id"].Value), xmlCable);
				}
				catch (Exception e)
				{
					Logger.Error(e, "Ошибка чтения id");
					_errors.Add("Ошибка чтения db_cables.xml. Ошибка составления словаря кабелей.");
				}
			}

			XmlNodeList nodeList = null;
			try
			{
				nodeList = lsFile.DocumentElement?.SelectNodes("/CommunicLines/CommunicLine/CableSegment");
			}
			catch (Exception e)
			{
				Logger.Error(e, "Ошибка чтения /CommunicLines/CommunicLine/CableSegment");
				_errors.Add("Ошибка считывания сегментов кабелей. db_proj_ls пуст или повреждён.");
			}
			var specDict = new Dictionary<int, int>();
			if (nodeList != null)
			{
				foreach (XmlNode node in nodeList)
				{
					try
					{
						if (!readRule.IsPermitted(node)) continue;

						// Segments with the same cable id accumulate length; a missing or
						// non-numeric id or length skips that segment.
						if (!specDict.ContainsKey(int.Parse(node.Attributes["id"].Value)))
						{
							specDict.Add(int.Parse(node.Attributes["id"].Value), int.Parse(node.Attributes["length"].Value));
						}
						else
						{
							specDict[int.Parse(node.Attributes["id"].Value)] += int.Parse(node.Attributes["length"].Value);
						}
					}
					catch (Exception e)
					{
						Logger.Error(e, "Ошибка подсчёта длинн кабелей. Вероятно, ошибка в атрибуте 'length'.");
						_errors.Add("Ошибка подсчёта длинн кабелей. Вероятно, ошибка в атрибуте 'length'.");
                    }
				}
			}
			foreach (var spec in specDict)
			{
				try
				{
					double tempWeight;
					// A comma decimal separator is turned into a dot before parsing with the
					// invariant culture, so 1,25 and 1.25 both give 1.25. If parsing fails, Mass
					// stays 0.
					double.TryParse(cablesDict[spec.Key].Attributes["weight"].Value.Replace(",", "."),
						NumberStyles.Any, CultureInfo.InvariantCulture, out tempWeight);

					// Quantity is the summed length divided by 1000, rounded up, with a minimum of
					// 1: 2500 gives 3, 1000 gives 1 and 300 gives 1. A segment id absent from
					// db_cables.xml throws on lookup and is recorded as an error.
					devicesResult.AddChild(new SpecificationViewModel
					{
						Name = cablesDict[spec.Key].Attributes["name"].Value,
						Units = "м",
						Quantity = spec.Value > 1000 ? (int)Math.Ceiling(spec.Value / (double)1000) : 1,
						IsWire = true,
						Brand = cablesDict[spec.Key].Attributes["brand"].Value + " " + cablesDict[spec.Key].Attributes["standard"].Value,
						Article = cablesDict[spec.Key].Attributes["article"].Value,
						Manufacturer = cablesDict[spec.Key].Attributes["manufacturer"].Value,
						Reserve = reserve,
						Mass = tempWeight,
						IsSpecDel = true

					});
				}
				catch (Exception e)
				{
					Logger.Error(e, "Ошибка добавления кабеля. Вероятно, проблема в атрибутах файлов db_cables.xml или db_proj_ls.xml/.bak");
					_errors.Add("Ошибка добавления кабеля. Вероятно, проблема в атрибутах файлов db_cables.xml или db_proj_ls.xml/.bak");
                }
			}
			if (devicesResult.ChildrenCount > 0)
			{
				return devicesResult;
			}
			return null;
		}

		/// <summary>
		/// Counts only equipment nodes of type "box" that pass the rule, with one child per
		/// distinct ugoName. Returns null when loading fails or no box matches.
		/// </summary>
		private static SpecificationViewModel ReadFittings(string pathToProject, ItemsReadRule readRule)
		{
			var ugoFile = new XmlDocument();
			var devicesResult = new SpecificationViewModel { Name = "Кабеленесущие системы и монтажные изделия", IsCategory = true };
			try
			{
				ugoFile.Load(GenXmlHelper.GetPathToBakupIfExist(Path.Combine(pathToProject, "RCPD", "db_proj_fittings.xml")));
			}
			catch (Exception ex)
			{
				Logger.Error(ex, "Ошибка загрузки db_proj_fittings.xml/.bak");
				_errors.Add("Ошибка загрузки db_proj_fittings.xml/.bak");
				return null;
			}
			foreach (XmlNode node in ugoFile.DocumentElement.SelectNodes("/EquipmentList/Equipment"))
			{
				if (node.Attributes["type"].Value != "box") continue;

				if (!readRule.IsPermitted(node)) continue;

				// The first box with a given ugoName creates an item with Quantity 1, named by its
				// name attribute or a default when that is empty. Later boxes with the same
				// ugoName only raise that item's Quantity, so any differing names among them are
				// ignored.
				if (devicesResult.Children.FirstOrDefault(x => x.UgoName == node.Attributes["ugoName"].Value) == null)
				{
					devicesResult.AddChild(new SpecificationViewModel
					{
						Name = node.Attributes["name"].Value == "" ? "Коробка" : node.Attributes["name"].Value,
						Quantity = 1,
						Units = "шт.",
						UgoName = node.Attributes["ugoName"].Value,
						IsSpecDel = true
					}
					);
				}
				else
				{
					devicesResult.Children
						.FirstOrDefault(x => x.UgoName == node.Attributes["ugoName"].Value).Quantity++;
				}
			}

			if (devicesResult.ChildrenCount > 0)
			{
				return devicesResult;
			}

			return null;
		}
	}
}
