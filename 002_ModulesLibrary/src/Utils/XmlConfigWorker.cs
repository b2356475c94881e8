using ModulesLibrary.Names;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MessageBox = System.Windows.Forms.MessageBox;

namespace ModulesLibrary.utils
{
	/// <summary>
	/// Класс, занимающийся обработкой файлов конфигурации.
	/// Получение из них данных, сохранение и обновление.
	/// </summary>
	public static class XmlConfigWorker
	{
		private static XDocument _rcSettings;
		private static XDocument _rcSettingsGlobal;
		private static readonly List<string> GlobalKeyNames;
		private static readonly List<string> CommonSettingsNames;
		private static readonly List<string> TextSettingsNames;

		static XmlConfigWorker()
		{
			CommonSettingsNames = new List<string>
			{
				SettingsNames.KeyIsAutoUpdateLead,
				SettingsNames.KeyIsCalcAndShowLsLengths,
				SettingsNames.KeyIsZoneEnabled,
				SettingsNames.KeyZoneType,
				SettingsNames.KeyIsAimAtInsertionEnabled,
				SettingsNames.KeyIsBoxPositTextEnabled,
				SettingsNames.KeyLeadSymbol
			};
			TextSettingsNames = new List<string>
			{
				"TextName",
				"TableTextHeight",
				"FramesTextHeight",
				"BlocksTextHeight",
				"TextAngle",
				"TextCompression"
			};
			GlobalKeyNames = new List<string>
			{
				SettingsNames.KeyCurrentProject,
				SettingsNames.KeyIsManagerOpen,
				SettingsNames.KeyCatalogAplication,
				SettingsNames.KeyFavourList
			};
		}

		/// <summary>
		/// Возвращает документ глобальных настроек(RpSettingsGlobal.xml)
		/// </summary>
		/// <returns></returns>
		public static XDocument GetGlobalSettings()
		{
			XDocument globalSettings = null;
			try
			{
				globalSettings = XDocument.Load(GlobalNames.RcSettingsGlobPath);
			}
			catch (Exception)
			{
				File.Copy(GlobalNames.RcSettingsProgPath, GlobalNames.RcSettingsGlobPath, true);
				Write(SettingsNames.KeyCatalogAplication, Utils.AssemblyDirectoryParent, SettingsNames.SectionPaths);
				Write(SettingsNames.KeyCurrentProject,
					GlobalNames.CurrentProjectDirPathBackup != string.Empty
						? GlobalNames.CurrentProjectDirPathBackup
						: "none", SettingsNames.SectionPaths);
				globalSettings = XDocument.Load(GlobalNames.RcSettingsGlobPath);
			}

			return globalSettings;
		}

		/// <summary>
		/// Возвращает документ проектных настроек(RPSettings.xml)
		/// </summary>
		/// <returns></returns>
		public static XDocument GetLocalSettings()
		{
			XDocument localSEttings = null;
			try {
			localSEttings = XDocument.Load(GlobalNames.RcSettingsLocalPath);
			}
			catch (Exception) {
				UpdateLocalSettingFromBackup();
				localSEttings = XDocument.Load(GlobalNames.RcSettingsLocalPath);
			}
			return localSEttings;
		}

		/// <summary>
		/// Добавить хml-элемент (xelemName - имя) с произвольным значение (value) в каждый субэлемент секции(sectionName) 
		/// проектного документа конфигурации (filePath -полный путь к документу)
		/// </summary>
		/// <param name="filePath"></param>
		/// <param name="sectionName"></param>
		/// <param name="xelemName"></param>
		/// <param name="value"></param>

		public static void AddXelementToEachSubitemOfSection(string filePath, string sectionName, string xelemName, string value, bool isOverWriteExist = false)
		{
			if (File.Exists(filePath))
			{
				XDocument doc = XDocument.Load(filePath);
				if (doc.Root?.Element(sectionName) != null)
				{
					IEnumerable<XElement> sectionNames = doc.Root.Element(sectionName)?.Elements();
					if (sectionNames != null)
					{
						foreach (XElement si in sectionNames)
						{
							IEnumerable<XElement> elements = si.Elements();
							if (elements.All(x => x.Name != xelemName))
							{
								// A key missing from a sub-item is always added with the given
								// value; an existing one is replaced only when isOverWriteExist is
								// set, otherwise left as is.
								si.Add(new XElement(xelemName, value));
							}
							else if (isOverWriteExist)
							{
								elements.First(x => x.Name == xelemName).Value = value;
							}
						}
					}

					// The file is saved only when the root holds the named section; a missing file
					// or section leaves everything untouched.
					doc.Save(filePath);
				}
			}
		}

		/// <summary>
		/// Информация записывается в определенную секцию xml файла.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="section"></param>
		public static void Write(string key, string value, string section)
		{
			_rcSettingsGlobal = GetGlobalSettings();
			// Keys in GlobalKeyNames live only in the global file and are never stored locally, so
			// the write goes there and returns; if the global section or key is absent nothing
			// changes, but the file is still saved.
			if (GlobalKeyNames.Contains(key))
			{
				XElement globalProject = _rcSettingsGlobal.Root?.Element(section)?.Element(key);
				if (globalProject != null)
				{
					globalProject.Value = value;
				}

				_rcSettingsGlobal.Save(GlobalNames.RcSettingsGlobPath);
				return;
			}

			// Null when the global file has no such section or key, so any non-null value then
			// counts as different and is stored locally.
			string globalValue = _rcSettingsGlobal.Root?.Element(section)?.Element(key)?.Value;
			//Если существует локальный xml-файл, нужно провести манипуляции с ним.
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
				//Если записываемое значение отличается от одноименного в глобальном файле.
				if (globalValue != value)
				{
					//Если существует секция зхP-параметров.
					if ((_rcSettings.Root != null) &&
					    _rcSettings.Root.Elements().Any(nodes => nodes.Name == section))
					{
						//Если отсутствует ключ в секции зхP-параметров.
						if ((_rcSettings.Root.Element(section) != null) &&
						    _rcSettings.Root.Element(section).Elements().All(nodes => nodes.Name != key))
						{
							XElement newElement = new XElement(key);
							_rcSettings.Root.Element(section)?.Add(newElement);
							newElement.Value = value;
						}
						//Если присутствует ключ в секции зхP-параметров.
						else
						{
							if (_rcSettings.Root.Element(section)?.Element(key) != null)
							{
								XElement isExistValue = _rcSettings.Root.Element(section)?.Element(key);
								if (isExistValue != null)
								{
									isExistValue.Value = value;
								}
							}
						}
					}
					//Если не существует секции зхP-параметров.
					else
					{
						XElement newSection = new XElement(section);
						XElement newKey = new XElement(key);
						newSection.Add(newKey);
						_rcSettings.Root?.Add(newSection);
						newKey.Value = value;
					}
				}
				else if ((_rcSettings.Root != null) &&
				         _rcSettings.Root.Elements().Any(nodes => nodes.Name == section))
				{
					XElement xElement = _rcSettings.Root.Element(section);
					if (xElement != null && xElement.Elements().Any(nodes => nodes.Name == key))
					{
						_rcSettings.Root.Element(section)?.Element(key)?.Remove();
					}
				}

				// When no project file exists nothing is written for non-global keys; the project
				// file is never created here.
				_rcSettings.Save(GlobalNames.RcSettingsLocalPath);
			}
		}

		/// <summary>
		/// Сохранить словарь с параметрами ключ->(массив из 3-элементов) в документ sectionName(имя секции) проектных настроек.
		/// </summary>
		/// <param name="settings"></param>
		/// <param name="section"></param>
		public static void WriteChunkSettings(Dictionary<string, string[]> settings, string section)
		{
			// An empty dictionary returns before any file is loaded, so the local section is not
			// cleared.
			if (!settings.Any())
			{
				return;
			}
			//Если существует локальный конфигурационный файл в папке с проектом.
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}
			else
			{
				_rcSettings = null;
			}

			_rcSettingsGlobal = GetGlobalSettings();

			//Сохраним текущие настройки в словарь.
			Dictionary<string, string[]> currentSettings = new Dictionary<string, string[]>();
			List<string> sectionSubkeys = new List<string>();

			// Each key in this section holds an array of sub-elements; the names of the
			// sub-elements of the first global key become the column names used when writing every
			// key back.
			if (_rcSettingsGlobal?.Root?.Element(section) != null)
			{
				//Выделим массив лексем из каждого элемента xml документа.
				IEnumerable<XElement> elements = _rcSettingsGlobal.Root.Element(section)?.Elements();
				if (elements != null)
				{
					foreach (XElement element in elements)
					{
						List<string> subpath = element.Elements().Select(e => e.Value).ToList();
						currentSettings.Add(element.Name.ToString(), subpath.ToArray());
					}
				}

				//Пpоверим есть ли значения которые бы пpишлось записать в существующий многоуpовневый файл настроек.
				IEnumerable<XElement> sectionSubkeys1 = _rcSettingsGlobal.Root.Element(section)
					?.Elements().First().Elements();
				if (sectionSubkeys1 != null)
				{
					foreach (XElement sk in sectionSubkeys1)
					{
						if (!sectionSubkeys.Contains(sk.Name.ToString()))
						{
							sectionSubkeys.Add(sk.Name.ToString());
						}
					}
				}
			}

			//Только необходимые для записи частные настройки.
			Dictionary<string, string[]> settingsToWrite = new Dictionary<string, string[]>();
			//Пpоеходим по словарю страpых настроек. Отбирая только те случаи, когда повторяют ключи и отличаются значения.
			foreach (KeyValuePair<string, string[]> setting in currentSettings)
			{
				// Only keys present both in the global file and in the argument are considered;
				// keys known only to the caller are dropped.
				if (settings.ContainsKey(setting.Key))
				{
					bool haveChanges = false;
					for (int k = 0; k < settings[setting.Key].Length; k++)
					{
						// A different length counts as a change. Example: global {a, b, c} and new
						// {a, b, x} differ at index 2, so the key is written; new {a, b, c} is
						// skipped and no override remains.
						if (settings[setting.Key].Length != currentSettings[setting.Key].Length
						    || settings[setting.Key][k] != currentSettings[setting.Key][k])
						{
							haveChanges = true;
							break;
						}
					}

					if (!settingsToWrite.ContainsKey(setting.Key) & haveChanges)
					{
						settingsToWrite.Add(setting.Key, settings[setting.Key]);
					}
				}
			}

			if (_rcSettings?.Root?.Element(section) != null)
			{
				// The whole local section is cleared before rewriting, so overrides that now equal
				// the defaults disappear.
				_rcSettings?.Root?.Element(section)?.RemoveAll();
			}
			else if (settingsToWrite.Count != 0)
			{
				_rcSettings?.Root?.Add(new XElement(section));
			}

			//Запись новых ключей.
			foreach (KeyValuePair<string, string[]> kvp in settingsToWrite)
			{
				XElement xKey = new XElement(kvp.Key);
				// A key whose array length does not match the global column count is still added,
				// but as an empty element with no sub-values.
				if (sectionSubkeys.Count == kvp.Value.Length)
				{
					for (int i = 0; i < sectionSubkeys.Count; i++)
					{
						XElement xValue = new XElement(sectionSubkeys[i]) {Value = kvp.Value[i]};
						// ReSharper disable once AssignNullToNotNullAttribute
						xKey.Add(xValue);
					}
				}

				_rcSettings?.Root?.Element(section)?.Add(xKey);
			}

			// Without a project file _rcSettings is null and nothing is saved.
			_rcSettings?.Save(GlobalNames.RcSettingsLocalPath);
		}

		/// <summary>
		///Создает(перезаписывает) узел key и создает вложенны значение в каждый узел по полученному массиву
		///Узлы вложеные в узел key записываются в том порядке, в котором они находились в глобальном файле настроек.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="section"></param>
		public static void WriteArray(string key, string[] value, string section)
		{
			// Unlike Write, this always opens the project file, and GetLocalSettings restores it
			// from the backup or creates it empty if loading fails.
			_rcSettings = GetLocalSettings();
			_rcSettingsGlobal = GetGlobalSettings();

			//Пpеобpазуем коллекцию узлов в статический массив.
			string[] globalKeys = _rcSettingsGlobal.Root?.Element(section)?.Element(key)
				?.Elements().Select(item => item.Value).ToArray();
			//Пpеобpазуем коллекцию узлов в динамическую коллекцию.
			List<string> globalNames = _rcSettingsGlobal.Root?.Element(section)?.Element(key)
				?.Elements().Select(item => item.Name.ToString()).ToList();

			// When the key is not in the global file, globalKeys is null and the call falls to the
			// removal branch, so a key unknown globally can never be stored locally.
			if ((globalKeys != null) && (!value.SequenceEqual(globalKeys)))
			{
				if ((_rcSettings.Root != null) &&
				    _rcSettings.Root.Elements().Any(nodes => nodes.Name == section))
				{
					if ((_rcSettings.Root.Element(section) != null) &&
					    _rcSettings.Root.Element(section).Elements().All(nodes => nodes.Name != key))
					{
						XElement newElement = new XElement(key);
						// The loop runs over the global length, so value must have at least that
						// many items or indexing throws; extra items are ignored. Sub-elements
						// take the global names in the global order.
						for (int i = 0; i < globalKeys.Length; i++)
						{
							if (globalNames != null)
							{
								XElement newSubElement = new XElement(globalNames[i])
								{
									Value = value[i]
								};
								// ReSharper disable once AssignNullToNotNullAttribute
								newElement.Add(newSubElement);
							}
						}

						_rcSettings.Root.Element(section)?.Add(newElement);
					}
					else
					{
						// RemoveAll clears the existing key's children and attributes but keeps
						// the element, so it is refilled in place.
						_rcSettings.Root.Element(section)?.Element(key)?.RemoveAll();

						for (int i = 0; i < globalKeys.Length; i++)
						{
							//проверяемый узел в локальной и глобальной версиях является существующими.
							if (globalNames != null)
							{
								XElement newSubElement = new XElement(globalNames[i])
								{
									Value = value[i]
								};
								_rcSettings.Root.Element(section)?.Element(key)?.Add(newSubElement);
							}
						}
					}
				}
				else
				{
					XElement newSection = new XElement(section);
					XElement newKey = new XElement(key);

					for (int i = 0; i < globalKeys.Length; i++)
					{
						if (globalNames != null)
						{
							XElement newSubElement = new XElement(globalNames[i])
							{
								Value = value[i]
							};
							newKey.Add(newSubElement);
						}
					}

					newSection.Add(newKey);
					_rcSettings.Root?.Add(newSection);
				}
			}
			else if ((_rcSettings.Root != null) &&
			         _rcSettings.Root.Elements().Any(nodes => nodes.Name == section))
			{
				XElement xElement = _rcSettings.Root.Element(section);
				if (xElement != null && xElement.Elements().Any(nodes => nodes.Name == key))
				{
					_rcSettings.Root.Element(section)?.Element(key)?.Remove();
				}
			}

			_rcSettings.Save(GlobalNames.RcSettingsLocalPath);
		}

		/// <summary>
		/// Чтение из документа конфигурации xml, строки определнного секции
		/// </summary>
		/// <param name="key"></param>
		/// <param name="section"></param>
		/// <returns></returns>
		public static string Read(string key, string section)
		{
			string localValue;
			if (File.Exists(GlobalNames.RcSettingsLocalPath) && !GlobalKeyNames.Contains(key))
			{
				_rcSettings = GetLocalSettings();
				// Finds the key inside the named section of the project file; SingleOrDefault
				// throws if the section holds the key twice or the section appears more than once.
				localValue = _rcSettings.Root?.Elements()
					.Where(item => item.Name == section).SelectMany(item
						=>
						_rcSettings.Root?.Element(section)?.Elements()
						, (item, val)
						=> new {val})
					.Where(a => a.val.Name == key)
					.Select(a => a.val.Value).SingleOrDefault();
			}
			else
			{
				localValue = null;
			}

			_rcSettingsGlobal = GetGlobalSettings();
			string globalValue = _rcSettingsGlobal.Root?.Element(section)?.Element(key)?.Value;

			// The project value wins whenever it exists, even if it is an empty string.
			return localValue ?? globalValue;
		}

		/// <summary>
		/// Merges the text section: project values first, then global values for keys not yet
		/// present.
		/// </summary>
		public static Dictionary<string, string> ReadSectionTextSettings()
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}

			_rcSettingsGlobal = GetGlobalSettings();
			if (_rcSettings?.Root?.Element(SettingsNames.SectionText) != null)
			{
				foreach (XElement element in _rcSettings.Root.Element(SettingsNames.SectionText).Elements())
				{
					pairs.Add(element.Name.ToString(), element.Value);
				}
			}

			if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionText) != null)
			{
				foreach (XElement element in _rcSettingsGlobal.Root.Element(SettingsNames.SectionText).Elements())
				{
					if (!pairs.ContainsKey(element.Name.ToString()))
					{
						pairs.Add(element.Name.ToString(), element.Value);
					}
				}
			}

			return pairs;
		}

		/// <summary>
		/// Unlike the other readers, only keys already in the global file are taken; a local key
		/// absent globally is ignored.
		/// </summary>
		public static Dictionary<string, string[]> ReadSectionCommunicationLines()
		{
			Dictionary<string, string[]> pairs = new Dictionary<string, string[]>();
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}

			_rcSettingsGlobal = GetGlobalSettings();
			if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionCommLines) != null)
			{
				foreach (XElement element in _rcSettingsGlobal.Root.Element(SettingsNames.SectionCommLines).Elements())
				{
					if (!pairs.ContainsKey(element.Name.ToString()))
					{
						pairs.Add(element.Name.ToString(), element.Elements().Select(xElement => xElement.Value).ToArray());
					}
				}
			}

			//Замещаем локальными параметрами параметры из глобального конфигурационного файла.
			if (_rcSettings?.Root?.Element(SettingsNames.SectionCommLines) != null)
			{
				foreach (XElement element in _rcSettings.Root.Element(SettingsNames.SectionCommLines).Elements())
				{
					if (pairs.ContainsKey(element.Name.ToString()))
					{
						pairs[element.Name.ToString()] = element.Elements().Select(xElement => xElement.Value).ToArray();
					}
				}
			}

			return pairs;
		}

		/// <summary>
		/// Same merge as the text section but each key maps to the values of its sub-elements,
		/// project entries taking precedence.
		/// </summary>
		public static Dictionary<string, string[]> ReadSectionLayers()
		{
			Dictionary<string, string[]> pairs = new Dictionary<string, string[]>();
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}

			_rcSettingsGlobal = GetGlobalSettings();
			if (_rcSettings?.Root?.Element(SettingsNames.SectionLayers) != null)
			{
				foreach (XElement element in _rcSettings.Root.Element(SettingsNames.SectionLayers).Elements())
				{
					List<string> subpath = element.Elements().Select(e => e.Value).ToList();
					pairs.Add(element.Name.ToString(), subpath.ToArray());
				}
			}

			if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionLayers) != null)
			{
				foreach (XElement element in _rcSettingsGlobal.Root.Element(SettingsNames.SectionLayers).Elements())
				{
					if (!pairs.ContainsKey(element.Name.ToString()))
					{
						List<string> subpath = element.Elements().Select(e => e.Value).ToList();
						pairs.Add(element.Name.ToString(), subpath.ToArray());
					}
				}
			}

			return pairs;
		}

		/// <summary>
		/// Чтение всей секции SectionCommon.
		/// </summary>
		/// <returns></returns>
		public static Dictionary<string, string> ReadCommonSection()
		{
			Dictionary<string, string> pairs = new Dictionary<string, string>();
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}

			_rcSettingsGlobal = GetGlobalSettings();
			if (_rcSettings?.Root?.Element(SettingsNames.SectionCommon) != null)
			{
				foreach (XElement element in _rcSettings.Root.Element(SettingsNames.SectionCommon).Elements())
				{
					// Only names listed in CommonSettingsNames are read, both locally and
					// globally.
					if (CommonSettingsNames.Contains(element.Name.ToString()))
					{
						pairs.Add(element.Name.ToString(), element.Value);
					}
				}
			}

			if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionCommon) != null)
			{
				foreach (XElement element in _rcSettingsGlobal.Root.Element(SettingsNames.SectionCommon).Elements())
				{
					if (CommonSettingsNames.Contains(element.Name.ToString()) && !pairs.ContainsKey(element.Name.ToString()))
					{
						pairs.Add(element.Name.ToString(), element.Value);
					}
				}
			}

			return pairs;
		}

		/// <summary>
		/// Сохранение секции локальным настроек.
		/// </summary>
		public static void WriteTextSettingsSection(Dictionary<string, string> settings)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}
			else
			{
				_rcSettings = null;
			}

			_rcSettingsGlobal = GetGlobalSettings();

			//Определим существующие в глобальном файле настройки.
			if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionText) != null)
			{
				if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionText)?.Elements() != null)
				{
					foreach (XElement element in _rcSettingsGlobal?.Root?.Element(SettingsNames.SectionText)?.Elements())
					{
						if (TextSettingsNames.Contains(element.Name.ToString()))
						{
							dict.Add(element.Name.ToString(), element.Value);
						}
					}
				}
			}

			// Keys absent from the global section or from TextSettingsNames are never written;
			// values equal to the default are dropped so they fall back to it.
			Dictionary<string, string> settingsToWrite = settings.Where(setting => dict.ContainsKey(setting.Key))
				.Where(setting => setting.Value != dict[setting.Key])
				.ToDictionary(setting => setting.Key, setting => setting.Value);


			if (_rcSettings?.Root?.Element(SettingsNames.SectionText) != null)
			{
				// Only listed text keys are removed from the existing section; any other element
				// in it stays.
				List<string> keyArray = _rcSettings?.Root?.Element(SettingsNames.SectionText)?.Elements()
					.Select(x => x.Name.ToString()).ToList();
				foreach (string key in TextSettingsNames)
				{
					if (keyArray?.Contains(key) == true)
					{
						_rcSettings?.Root?.Element(SettingsNames.SectionText)?.Element(key)?.Remove();
					}
				}
			}
			else if (settingsToWrite.Count != 0)
			{
				_rcSettings?.Root?.Add(new XElement(SettingsNames.SectionText));
			}

			//Запись новых ключей.
			foreach (KeyValuePair<string, string> kvp in settingsToWrite)
			{
				XElement xKeyVal = new XElement(kvp.Key)
				{
					Value = kvp.Value
				};
				_rcSettings?.Root?.Element(SettingsNames.SectionText)?.Add(xKeyVal);
			}

			_rcSettings?.Save(GlobalNames.RcSettingsLocalPath);
		}

		/// <summary>
		/// Сохранение всей секции локальным настроек.
		/// </summary>
		public static void WriteCommonSection(Dictionary<string, string> settings)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				_rcSettings = GetLocalSettings();
			}
			else
			{
				_rcSettings = null;
			}

			_rcSettingsGlobal = GetGlobalSettings();

			//Определим существующие в глобальном файле настройки.
			if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionCommon) != null)
			{
				if (_rcSettingsGlobal?.Root?.Element(SettingsNames.SectionCommon)?.Elements() != null)
				{
					foreach (XElement element in _rcSettingsGlobal?.Root?.Element(SettingsNames.SectionCommon)
						?.Elements())
					{
						if (CommonSettingsNames.Contains(element.Name.ToString()))
						{
							dict.Add(element.Name.ToString(), element.Value);
						}
					}
				}
			}

			// Same filtering as the text section, against CommonSettingsNames.
			Dictionary<string, string> settingsToWrite = settings.Where(setting => dict.ContainsKey(setting.Key))
				.Where(setting => setting.Value != dict[setting.Key])
				.ToDictionary(setting => setting.Key, setting => setting.Value);


			if (_rcSettings?.Root?.Element(SettingsNames.SectionCommon) != null)
			{
				List<string> keyArray = _rcSettings?.Root?.Element(SettingsNames.SectionCommon)?.Elements()
					.Select(x => x.Name.ToString()).ToList();
				foreach (string key in CommonSettingsNames)
				{
					if (keyArray?.Contains(key) == true)
					{
						_rcSettings?.Root?.Element(SettingsNames.SectionCommon)?.Element(key)?.Remove();
					}
				}
			}
			else if (settingsToWrite.Count != 0)
			{
				_rcSettings?.Root?.Add(new XElement(SettingsNames.SectionCommon));
			}

			//Запись новых ключей.
			foreach (KeyValuePair<string, string> kvp in settingsToWrite)
			{
				XElement xKeyVal = new XElement(kvp.Key)
				{
					Value = kvp.Value
				};
				_rcSettings?.Root?.Element(SettingsNames.SectionCommon)?.Add(xKeyVal);
			}

			_rcSettings?.Save(GlobalNames.RcSettingsLocalPath);
		}

		/// <summary>
		///Считывает из документа конфигурации xml, значения узлов фиксироанной ширины определнного секции 
		///необходимо для структур XElement вносимых при помощи метода WriteArray
		///Если в локальной версии присутствует(так называемое, (не пустое)) значение соответствующее запращеваемому в качестве глобального - выдает его
		///Если нет значения(запрошеного - глобального) то выдает тоже самое из локальной версии.
		///В случае если это не списки остальное чтение файлов нужно осуществлять через метод Read
		/// </summary>
		/// <param name="key"></param>
		/// <param name="section"></param>
		/// <returns></returns>
		public static string[] ReadArray(string key, string section)
		{
			_rcSettingsGlobal = GetGlobalSettings();
			_rcSettings = GetLocalSettings();

			// Searches the whole project file by key name, ignoring section, and collects all
			// descendant values, so an equal key name in another section is picked up too.
			List<string> localValues = _rcSettings.Root?
				.Descendants().Where(item => item.Name == key).SelectMany(item => item.Descendants(),
					(item, val) => val.Value).ToList();

			List<string> globalValues = _rcSettingsGlobal.Root?.Element(section)?.Element(key)?.Descendants()
				.Select(item => item.Value).ToList();

			//Если в локальном файле настроек есть пустой элемент сoответсвующий запрошиваемому в качестве глобального(то что в конфигурационном файле),
			//то возвращаем значение globalValue.  
			return globalValues == null || localValues.Count != globalValues.Count ? globalValues?.ToArray() : localValues.ToArray();
		}

		/// <summary>
		/// Считывает имена всех ключей присутствующих в заданной секции конфигурационного файла. 
		/// </summary>
		public static string[] ReadSectionKeys(string sectionName)
		{
			_rcSettingsGlobal = GetGlobalSettings();
			// Key names come only from the global file; local-only keys are not listed. Null if
			// the global file has no root.
			return _rcSettingsGlobal.Root?
				.Elements().Where(el => el.Name == sectionName).SelectMany(el => el.Elements(),
					(el, element) => element.Name.ToString()).ToArray();
		}

		/// <summary>
		/// Возвращает словарь, где ключ это строка из glb конфигурационного файла(секции Common),
		/// но не массив значений каждый из которых соответствует заданному переопределением из локального(проектаного) файла конфигурации.   
		/// (то есть раьоту класса ReadArray),
		/// а значения это элементы глобального массива значений каждой строки.
		///(i - индекс дефолтного значения)
		/// </summary>
		public static Dictionary<string, string> ReadValueDict(string sectionName, int i)
		{
			Dictionary<string, string> dict = new Dictionary<string, string>();
			string[] keys = ReadSectionKeys(sectionName);

			foreach (string keyName in keys)
			{
				// ReadArray may return null or a shorter array; an index past its end throws.
				// Empty strings are skipped.
				string value = ReadArray(keyName, sectionName)[i];
				if (value != string.Empty && !dict.ContainsKey(keyName))
				{
					dict.Add(keyName, value);
				}
			}

			return dict;
		}

		public static Dictionary<string, List<string>> ReadSection(string sectionName)
		{
			Dictionary<string, List<string>> dict = new Dictionary<string, List<string>>();
			string[] keys = ReadSectionKeys(sectionName);

			foreach (string keyName in keys)
			{
				string[] value = ReadArray(keyName, sectionName);
				if (!dict.ContainsKey(keyName))
				{
					dict.Add(keyName, value.ToList());
				}
			}

			return dict;
		}
		/// <summary>
		/// Удалить локальный конфигурационный файл.
		/// Cоздает пустой локальный конфигурационный файл.
		/// </summary>
		public static void SetDefault()
		{
			if (File.Exists(GlobalNames.RcSettingsLocalPath))
			{
				File.Delete(GlobalNames.RcSettingsLocalPath);
			}

			// Leaves a project file holding only an empty root, so every read falls back to the
			// global values.
			AddEmptySettings(GlobalNames.RcSettingsLocalPath);
		}

		public static void AddEmptySettings(string projSettingsPath)
		{
			XDocument xdoc = new XDocument();
			xdoc.Add(new XElement("RPSettings"));
			xdoc.Save(projSettingsPath);
		}

		/// <summary>
		/// Обновление локальных настроек из локального бекап файла.
		/// </summary>
		public static void UpdateLocalSettingFromBackup()
		{
			if (File.Exists(GlobalNames.XmlBackupPathLocal))
			{
				// The backup overwrites the project file; without a backup an empty settings file
				// takes its place.
				File.Copy(GlobalNames.XmlBackupPathLocal, GlobalNames.RcSettingsLocalPath,
					true);
			}
			else
			{
				AddEmptySettings(GlobalNames.RcSettingsLocalPath);
			}
		}

		public static void CreateLocalSettingBackup()
		{
			// Throws if the project file does not exist; an existing backup is overwritten.
			File.Copy(GlobalNames.RcSettingsLocalPath, GlobalNames.XmlBackupPathLocal, true);
		}

		/// <summary>
		/// Импортирует локальный xml конфигурационный файл из другого проекта.
		/// </summary>
		public static void Import(string path)
		{
			//Если не сам себя
			if (path != GlobalNames.RcSettingsLocalPath)
			{
				if (File.Exists(path))
				{
					if (File.Exists(GlobalNames.RcSettingsLocalPath))
					{
						// The current project file is deleted before copying; if path does not
						// exist nothing changes.
						File.Delete(GlobalNames.RcSettingsLocalPath);
					}

					File.Copy(path, GlobalNames.RcSettingsLocalPath);
				}
			}
			else
			{
				MessageBox.Show(@"Импорт настроек должен производиться из другого проекта.");
			}
		}
	}
}
