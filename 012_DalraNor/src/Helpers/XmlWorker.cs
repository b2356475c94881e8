/*
 * Builds rows of cable view models from three XML sources: the cable journal at a global path, the
 * project's catalogue RCL/db_cables.xml, and the global settings. It can also write such rows back
 * to an XML file. Read makes one cable per child of each communication line. ReadSe makes one
 * cable per distinct GroupId among a line's SegmsBetweenBlocks children and sums their lengths.
 * Both readers gather most failures as text messages instead of stopping, then log each one and
 * show a single message box with the count. Export works on its own and only writes the rows it is
 * given.
 */
using ModulesLibrary.utils;
using DalraNor.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using static ModulesLibrary.Names.GlobalNames;

namespace DalraNor.Helpers
{
    public static class XmlWorker
    {
        /// <summary>
        /// Walks the journal as root, then line elements, then per-cable children. Each cable's
        /// brand and core counts come from the catalogue element whose id matches the child's id.
        /// Its type display name comes from settings, and its length gets the catalogue's reserve
        /// percentage added.
        /// </summary>
        public static List<CableViewModel> Read(string pathToProject)
        {
            List<string> errors = new List<string>();
            List<CableViewModel> result = new List<CableViewModel>();
            // An empty journal (a root without lines) is the fallback when loading fails. The
            // failure is recorded in the error list instead of being thrown.
            XDocument db_cabJournals = new XDocument(new XElement("CommunicLines"));
            try
            {
                // The journal path comes from the static GlobalNames import, not from
                // pathToProject, so both readers read the same journal for any project.
                db_cabJournals = XDocument.Load(СabJournDbPath);
            }
            catch 
            { 
                errors.Add("Ошибка чтения db_cabJournal.xml");
            }
            // If loading fails, this document has no Root. Every later access to db_cables.Root
            // sits inside a try, so a missing catalogue shows up as one error per cable instead of
            // an exception.
            XDocument db_cables = new XDocument();
            try
            {
                db_cables = XDocument.Load(Path.Combine(pathToProject, "RCL", "db_cables.xml"));
            }
            catch 
            {
                errors.Add("Ошибка чтения db_cables.xml");
            }
            XDocument settings = new XDocument();
            try
            {
                settings = XmlConfigWorker.GetGlobalSettings();
            }
            catch 
            {
                errors.Add("Ошибка чтения RP_Settings.xml");
            }
			// reserve is a percentage added to each length, and it stays 0 when the catalogue or
			// its attribute is missing.
			double reserve = 0;
			try
			{
				reserve = double.Parse(
                db_cables.Root.Attribute("reserve").Value, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                errors.Add("Ошибка чтения reserve");
            }
            foreach (var communicLine in db_cabJournals.Root.Elements())
            {
                foreach (var lsTag in communicLine.Elements())
                {
                    // The id falls back to "0" and serves only as the key for catalogue lookups.
                    string segm = lsTag.Attribute("id")?.Value ?? "0";
                    // Starting every text field as "" keeps a missing attribute showing as a blank
                    // instead of null.
                    CableViewModel cvm = new CableViewModel()
                    {
                        CableEnd = "",
                        CableStart = "",
                        Note = "",
                        Label = "",
                        CableName = "",
                        Handle = ""
                    };
                    var handle = lsTag.Attribute("handle");
                    if (handle != null)
                    {
                        cvm.Handle = handle.Value;
                    }
                    else 
                    {
                        errors.Add("Ошибка чтения handle");

                    }
                    var lastEquip = lsTag.Attribute("lastEquip");
                    if (lastEquip != null)
                    {
                        cvm.CableEnd = lastEquip.Value;
                    }
                    else 
                    {
                        errors.Add("Ошибка чтения lastEquip. Handle:" + cvm.Handle);
                    }
                    var firstEquip = lsTag.Attribute("firstEquip");
                    if (firstEquip != null)
                    {
                        cvm.CableStart = firstEquip.Value;
                    }
                    else
                    {
                        errors.Add("Ошибка чтения firstEquip. Handle:" + cvm.Handle);
                    }

                    var dwgIdAttr = lsTag.Attribute("dwgId");
                    try
                    {
                        // A missing dwgId leaves dwgIdAttr null, and the resulting exception is
                        // caught and recorded.
                        cvm.DwgId = dwgIdAttr.Value;
                    }
                    catch 
                    {
                        errors.Add("Ошибка чтения dwgId. Handle:" + cvm.Handle);
                    }

                    try
                    {
                        // If no catalogue element matches, FirstOrDefault returns null and the
                        // chained Attribute call throws into the catch. The same happens when any
                        // catalogue element lacks an id.
                        cvm.CableName = db_cables.Root.Elements()
                            .FirstOrDefault(node => node.Attribute("id").Value == segm)
                            .Attribute("brand").Value;
                    }
                    catch 
                    {
                        errors.Add("Ошибка чтения brand. Handle:" + cvm.Handle);
                    }

                    try
                    {
                        // The label is read from the parent line, so every cable under one line
                        // gets the same label.
                        cvm.Label = communicLine.Attribute("userLsName").Value;
                    }
                    catch (Exception e) 
                    {
                        errors.Add("Ошибка чтения userLsName. Handle:" + cvm.Handle);
                    }

                    string groupCount = "";
                    string coreCount = "";
                    string coreSection = "";
                    try
                    {
                        // The three lookups run in order. If a later one throws, values already
                        // read stay set, so groupCount can be filled while the other two remain
                        // "".
                        groupCount = db_cables.Root.Elements()
                           .FirstOrDefault(node => node.Attribute("id").Value == segm)
                           .Attribute("groupCount").Value;
                        coreCount = db_cables.Root.Elements()
                          .FirstOrDefault(node => node.Attribute("id").Value == segm)
                          .Attribute("coresCount").Value;
                        coreSection = db_cables.Root.Elements()
                          .FirstOrDefault(node => node.Attribute("id").Value == segm)
                          .Attribute("crossSectionCore").Value;
                    }
                    catch
                    {
                        errors.Add("Ошибка чтения groupCount coresCount crossSectionCore");
                    }
                    // Example: groupCount "2", coresCount "4" and crossSectionCore "1.5" give
                    // "2x4x1.5". An empty groupCount gives "4x1.5". When all three are empty,
                    // NumCable is not assigned.
                    if (groupCount != "" || coreCount != "" || coreSection != "")
                    {
                        if (groupCount != "")
                            cvm.NumCable = groupCount + "x" + coreCount + "x" + coreSection;
                        else
                            cvm.NumCable = coreCount + "x" + coreSection;
                    }
                     
                    cvm.Type = "";
                    try
                    {
                        // This picks the child of CommunicationLines whose element name equals the
                        // line's type attribute, then takes its Visual_name text.
                        cvm.Type = settings.Root.Element("CommunicationLines").Elements()
                            .FirstOrDefault(node => node.Name == communicLine.Attribute("type").Value)
                            .Element("Visual_name").Value;
                    }
                    catch (Exception e)
                    {
                        errors.Add("Ошибка чтения Visual_name");
                    }
                   
                    double ls_len = 0;
                    try
                    {
                        ls_len = double.Parse(lsTag.Attribute("length").Value, System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        errors.Add("Ошибка чтения length");
                    }
                    
                    // Example: length 25400 gives 25.4, and reserve 10 raises it to 27.94, which
                    // rounds to 28. Any length up to 1000, including a failed parse (0), counts as
                    // 1. Math.Round uses banker's rounding, so 2.5 becomes 2.
                    double wire_length = ls_len > 1000 ? ls_len / 1000 : 1;
                    // накидываем запас на длину
                    wire_length += (wire_length / 100 * reserve);
                    cvm.Length = Math.Round(wire_length);
                    cvm.Ls = "";
                    try
                    {
                        cvm.Ls = communicLine.Attribute("type").Value;
                    }
                    catch (Exception e)
                    {
                        errors.Add("Ошибка чтения type");
                    }
                    result.Add(cvm);
                }
            }
            // Errors are reported once, after all cables are built, so the returned list is always
            // complete even when it contains blanks.
            if (errors.Count != 0)
            {
                foreach(var error in errors)
                {
                    Logger.Error(error);
                }
                MessageBox.Show("При чтении базы даннных возникли ошибки. Количество ошибок: " + 
                    errors.Count + " шт.");
            }
            return result;
        }

		/// <summary>
		/// Reads the same sources as Read, but here each child of the journal root is itself a
		/// line. Its SegmsBetweenBlocks children are split by GroupId, and each group becomes one
		/// cable.
		/// </summary>
		public static List<CableViewModel> ReadSe(string pathToProject)
		{
			List<string> errors = new List<string>();
			List<CableViewModel> result = new List<CableViewModel>();
			XDocument db_cabJournals = new XDocument(new XElement("CommunicLines"));
			try
			{
				db_cabJournals = XDocument.Load(СabJournDbPath);
			}
			catch
			{
				errors.Add("Ошибка чтения db_cabJournal.xml");
			}
			XDocument db_cables = new XDocument();
			try
			{
				db_cables = XDocument.Load(Path.Combine(Path.Combine(pathToProject, "RCL"), "db_cables.xml"));
			}
			catch
			{
				errors.Add("Ошибка чтения db_cables.xml");
			}
			XDocument settings = new XDocument();
			try
			{
				settings = XmlConfigWorker.GetGlobalSettings();
			}
			catch
			{
				errors.Add("Ошибка чтения RP_Settings.xml");
			}
			double reserve = 0;
			try
			{
				reserve = double.Parse(
			db_cables.Root.Attribute("reserve").Value, System.Globalization.CultureInfo.InvariantCulture);
			}
			catch
			{
				errors.Add("Ошибка чтения reserve");
			}
			foreach (var lsTag in db_cabJournals.Root.Elements())
			{
				// The fallback of one empty id applies when any segment lacks GroupId. A line with
				// no segments yields an empty list and therefore no cable.
				IEnumerable<string> segmGroupIds = new[] { "" };
				try
				{
					segmGroupIds = (from seTag in lsTag.Elements("SegmsBetweenBlocks")
									select seTag.Attribute("GroupId").Value
					).ToList().Distinct();
				}
				catch
				{
					errors.Add("Ошибка чтения GroupId");
				}
				foreach (string segmGroupId in segmGroupIds)
				{
					// A fresh view model is made for each group. Its fields are filled from the
					// segments of that group and then from the line itself.
					CableViewModel cvm = new CableViewModel();
					double cableLength = 0;
					string curCableStart = "";
					string curCableEnd = "";
					string curDescrId = "";
					// This loop visits every segment of the line, not only those in the current
					// group. The group filter applies only further down.
					foreach (var segBetwBlockTag in lsTag.Elements("SegmsBetweenBlocks"))
					{
						// Handle and dwgId come from the first segment of the line that has a
						// handle, whatever its group. As a result, different groups of one line
						// end up with the same handle.
						if (cvm.Handle == string.Empty)
						{
							var handle = segBetwBlockTag.Attribute("handle");
							if (handle != null)
							{
								cvm.Handle = handle.Value;
								var dwgIdAttr = segBetwBlockTag.Attribute("dwgId");
								try
								{
									cvm.DwgId = dwgIdAttr.Value;
								}
								catch
								{
									errors.Add("Ошибка чтения dwgId. Handle:" + cvm.Handle);
								}

							}
							else
							{
								errors.Add("Ошибка чтения handle");
							}

						}
						if (segBetwBlockTag.Attributes("GroupId").Any() &&
							segmGroupId == segBetwBlockTag.Attribute("GroupId").Value)
						{
							// curDescrId keeps the id of the last matching segment that has one.
							// The core-count lookups below use it, so a segment without an id
							// reuses the previous id.
							if (segBetwBlockTag.Attributes("id").Any())
							{
								curDescrId = "";
								try
								{
									curDescrId = segBetwBlockTag.Attribute("id").Value;
								}
								catch
								{
									errors.Add("Ошибка чтения id");
								}
							}
							// A value that does not parse as a number adds nothing and logs no
							// error.
							if (double.TryParse(segBetwBlockTag.Attribute("length").Value, System.Globalization.NumberStyles.Float,
								System.Globalization.CultureInfo.InvariantCulture, out double len))
							{
								cableLength += len;
							}
							// Only the presence of isFirst is checked, not its value. If several
							// segments carry it, the last one sets the start.
							if (segBetwBlockTag.Attributes("isFirst").Any())
							{
								curCableStart = "";
								try
								{
									curCableStart = segBetwBlockTag.Attribute("firstEquip").Value;
								}
								catch
								{
									errors.Add("Ошибка чтения firstEquip");
								}
							}

							// These values are recomputed for every matching segment, so the cable
							// keeps the last lookup that produced any value.
							string groupCount = "";
							string coreCount = "";
							string coreSection = "";
							try
							{
								groupCount = db_cables.Root.Elements()
								   .FirstOrDefault(node => node.Attribute("id").Value == curDescrId)
								   .Attribute("groupCount").Value;
								coreCount = db_cables.Root.Elements()
								  .FirstOrDefault(node => node.Attribute("id").Value == curDescrId)
								  .Attribute("coresCount").Value;
								coreSection = db_cables.Root.Elements()
								  .FirstOrDefault(node => node.Attribute("id").Value == curDescrId)
								  .Attribute("crossSectionCore").Value;
							}
							catch
							{
								errors.Add("Ошибка чтения groupCount coresCount crossSectionCore");
							}
							if (groupCount != "" || coreCount != "" || coreSection != "")
							{
								if (groupCount != "")
									cvm.NumCable = groupCount + "x" + coreCount + "x" + coreSection;
								else
									cvm.NumCable = coreCount + "x" + coreSection;
							}

							// CableName is reset for each matching segment and looked up by that
							// segment's own id. The final name therefore comes from the last
							// matching segment, or is "" if that lookup fails.
							cvm.CableName = "";
							try
							{
								cvm.CableName = db_cables.Root.Elements()
								.FirstOrDefault(node => node.Attribute("id").Value == segBetwBlockTag.Attribute("id").Value)
								.Attribute("brand").Value;
							}
							catch
							{
								errors.Add("Ошибка чтения cableName");
							}
						}
					}
					// Collects the distinct, non-empty lastEquip values of the group. If any
					// segment lacks GroupId or lastEquip, the single "" fallback stays in place
					// and the end becomes "".
					IEnumerable<string> lastEquips = new[] { "" };
					try
					{
						lastEquips = (from segBetwBlockTag in lsTag.Elements("SegmsBetweenBlocks")
									  where segmGroupId == segBetwBlockTag.Attribute("GroupId").Value
									  select segBetwBlockTag.Attribute("lastEquip").Value into x
									  where !string.IsNullOrEmpty(x)
									  select x).ToList().Distinct();
					}
					catch
					{
						errors.Add("Ошибка чтения lastEquip");
					}
					// ToList().Distinct() does not produce a string[], so the ToArray branch runs.
					// Last picks the last distinct value in document order.
					var nonNullLastEquips = lastEquips as string[] ?? lastEquips.ToArray();
					if (nonNullLastEquips.Any())
					{
						curCableEnd = nonNullLastEquips.Last();
					}


					// Example: segments summing to 25400 give Ceiling(25.4) = 26, and reserve 10
					// makes 28.6, which rounds up to 29. Totals up to 1000 give 1, and with any
					// positive reserve the result rounds up to 2.
					double wire_length = cableLength > 1000 ? Math.Ceiling(cableLength / 1000) : 1;
					// накидываем запас на длину
					wire_length += wire_length / 100 * reserve;
					cvm.Length = Math.Ceiling(wire_length);
					cvm.CableEnd = curCableEnd;
					cvm.CableStart = curCableStart;
					cvm.Type = "";
					try
					{
						// The type is looked up by the line's type attribute, the same way Read
						// does it.
						cvm.Type = settings.Root.Element("CommunicationLines").Elements()
						   .FirstOrDefault(node => node.Name == lsTag.Attribute("type").Value)
						   .Element("Visual_name").Value;
					}
					catch
					{
						errors.Add("Ошибка чтения CommunicationLines из RP_Settings");
					}
					// Note is always left blank by this reader.
					cvm.Note = "";
					cvm.Label = "";
					try
					{
						cvm.Label = lsTag.Attribute("userLsName").Value;
					}
					catch
					{
						errors.Add("Ошибка чтения userLsName");
					}
					cvm.Ls = "";
					try
					{
						cvm.Ls = lsTag.Attribute("type").Value;
					}
					catch
					{
						errors.Add("Ошибка чтения type");
					}
					result.Add(cvm);
				}

			}
			if (errors.Count != 0)
			{
				foreach (var error in errors)
				{
					Logger.Error(error);
				}
				MessageBox.Show("При чтении базы даннных возникли ошибки. Количество ошибок: " +
					errors.Count + " шт.");
			}
			return result;
		}

		/// <summary>
		/// Writes one CableItem element per cable, with the shown properties as attributes, under a
		/// CableItems root. SetAttributeValue adds no attribute when a value is null. Length is
		/// written in culture-invariant form.
		/// </summary>
		public static void Export(string exportPath, string fileName, IEnumerable<CableViewModel> cables)
        {
            XElement root = new XElement("CableItems");
            foreach (var cable in cables)
            {
                XElement xCable = new XElement("CableItem");
                xCable.SetAttributeValue("Label", cable.Label);
                xCable.SetAttributeValue("CableStart", cable.CableStart);
                xCable.SetAttributeValue("CableEnd", cable.CableEnd);
                xCable.SetAttributeValue("Type", cable.Type);
                xCable.SetAttributeValue("CableName", cable.CableName);
                xCable.SetAttributeValue("NumCable", cable.NumCable);
                xCable.SetAttributeValue("Length", cable.Length);
                xCable.SetAttributeValue("Note", cable.Note);

                root.Add(xCable);
            }
            // The folder is created when needed, and Save overwrites an existing file with the
            // same name.
            if (!Directory.Exists(exportPath))
                Directory.CreateDirectory(exportPath);

            XDocument xdoc = new XDocument(root);
            xdoc.Save(Path.Combine(exportPath, fileName));
        }
    }
}
