/*
 * Exposes three AutoLISP-callable functions on the partial MyCommands class: one saves the
 * in-memory data to disk through GenXmlHelper, one returns two text fields of the
 * StructSchemaEquips entry matched by an entity handle, and one reads a ceiling height for a
 * handle from the equipment XML file. Each function logs exceptions and writes them to the active
 * document's editor instead of throwing them to LISP. The two lookups fall back to an empty string
 * or 0 when the input or data is unusable.
 */
using System;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.Collections.Generic;

using Autodesk.AutoCAD.Runtime;
using Autodesk.AutoCAD.Windows;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.PlottingServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ApplicationServices.Core;

using ModulesLibrary.utils;
using ModulesLibrary.Names;

namespace BRATENIX
{
   public partial class MyCommands
   {
      #region Command SaveDbMemToDisk --------------------------------------------
      [LispFunction("SaveDbMemToDisk")]
      public void SaveDbMemToDisk(ResultBuffer args)
      {
         try
         {
            // Both helper flags are passed as true.
            ModulesLibrary.utils.GenXmlHelper.SaveDbMemToDisk(true, true);
         }
         catch (System.Exception ex)
         {
            Logger.Error(ex, "Ошибка метода SaveDbMemToDisk:");
            Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода SaveDbMemToDisk: " + ex.Message + "\n");
         }
      }
      #endregion Command SaveDbMemToDisk --------------------------------------------


      #region Command GetEquipInfoByHandle -------------------------------------
      [LispFunction("GetEquipInfoByHandle")]
      public static string GetEquipInfoByHandle(ResultBuffer args)
      {
         // The empty string is returned when args is null, the argument count is not one, the
         // argument is not text, no entry matches, or an exception is caught.
         string result = string.Empty;
         if (args != null)
         {
            try
            {
               // Exactly one argument is accepted; any other count falls through to the empty
               // result.
               if (args.AsArray().Count() == 1)
               {
                  TypedValue arg = args.AsArray()[0];
                  if (arg.TypeCode == (int)LispDataType.Text)
                  {
                     var equipHandle = arg.Value.ToString();
                     // Takes the first entry whose Handle equals the text exactly, so later
                     // duplicates are ignored.
                     var structSchemaEquip = StructSchemaEquips.FirstOrDefault(x => x.Handle == equipHandle);

                     if (structSchemaEquip != null)
                     {
                        // The two fields are joined by "#", e.g. UgoName "A1" and PositName "P2"
                        // give "A1#P2".
                        result = structSchemaEquip.UgoName + "#" + structSchemaEquip.PositName;
                     }
                  }
               }
            }
            catch (System.Exception ex)
            {
               Logger.Error(ex, "Ошибка метода GetEquipInfoByHandle:", args.ToStringExtended());
               Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetEquipInfoByHandle: " + ex.Message + "\n");
            }
         }
         return result;
      }
      #endregion Command GetEquipInfoByHandle -------------------------------------


      #region Command GetCeilingHeightByHandle -------------------------------------
      [LispFunction("GetCeilingHeightByHandle")]
      public static int GetCeilingHeightByHandle(ResultBuffer args)
      {
         // Zero means no valid height and is also the result for null or malformed arguments.
         int result = 0;
         if (args != null)
         {
            try
            {
               if (args.AsArray().Count() == 1)
               {
                  TypedValue arg = args.AsArray()[0];
                  if (arg.TypeCode == (int)LispDataType.Text)
                  {
                     var equipHandle = arg.Value.ToString();
                     // Passes the handle as the key attribute and names "ceilingHeight" as the
                     // attribute to read, along with the EquipmentList and Equipment names.
                     var tmpStr = GenXmlHelper.GetAttrValueByKeyAttr(GlobalNames.EquipDbFilePath, new KeyValuePair<string, string>("handle", equipHandle), "ceilingHeight", "EquipmentList", "Equipment");

                     // Only heights 1 to 5 are kept: "3" gives 3, while "7" or "abc" gives 0; the
                     // reset is needed because TryParse leaves out-of-range numbers in result.
                     if (!int.TryParse(tmpStr, out result) || result < 1 || result > 5)
                     {
                        result = 0;
                     }
                  }
               }
            }
            catch (System.Exception ex)
            {
               Logger.Error(ex, "Ошибка метода GetCeilingHeightByHandle:", args.ToStringExtended());
               Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода GetCeilingHeightByHandle: " + ex.Message + "\n");
            }
         }
         return result;
      }
      #endregion Command GetCeilingHeightByHandle -------------------------------------
   }
}
