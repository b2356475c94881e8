/*
 * Gathers teleport items and renumbers boxes. GetAllTeleports reads teleports from the fittings
 * and equipment XML databases, optionally limited to the given drawing ids, and returns them as
 * one list. RenumBox gives a chosen sequence of boxes new XD-prefixed position names that avoid
 * those of every other box, then applies them through SetPositNames.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.Names;

namespace ModulesLibrary.utils
{
    public static class GenFittingHelper
    {

        public static List<Point3d> AllBoxInsertPoints;

        public static List<Teleport> GetAllTeleports(List<string> dwgIds = null, Delegate del = null)
        {
            // When del is given it is called with the argument 1 before each of the two reads;
            // fitting teleports come first in the result.
            del?.DynamicInvoke(1);
            var fitTeleports = GenXmlHelper.GetTeleports(GlobalNames.FittingsDbFilePath, dwgIds);
            del?.DynamicInvoke(1);
            var equipTeleports = GenXmlHelper.GetTeleports(GlobalNames.EquipDbFilePath, dwgIds);
            return fitTeleports.Concat(equipTeleports).ToList();

        }

        public static void RenumBox(this List<Box> sequenceBox, List<Box> allBox)
        {
            if (!sequenceBox.Any() || allBox == null)
                return;
            // Duplicates are dropped so a box is not mapped twice; this replaces only the local
            // parameter, not the caller's list.
            sequenceBox = sequenceBox.Distinct().ToList();
            var dcMap = new Dictionary<string, string>();
            // Names held by boxes outside the sequence are reserved, and each box in sequence
            // order takes the lowest free XD number; if other boxes use XD1 and XD3, three boxes
            // get XD2, XD4 and XD5.
            var renum = allBox.Where(x => !(sequenceBox.Contains(x))).Select(x => x.ModelPositName("")).ToList();

            var equipPositions = new List<string>();
            for (var i = 0; i < sequenceBox.Count(); i++)
            {

                // A box gets no entry in dcMap if every number up to 99999 is taken.
                for (var j = 1; j < 100000; j++)
                {
                    var testPos = "XD" + j;
                    if (!renum.Contains(testPos) && !equipPositions.Contains(testPos))
                    {

                        dcMap.Add(sequenceBox[i].Handle, testPos);
                        equipPositions.Add(testPos);
                        break;
                    }
                }

            }

            sequenceBox.SetPositNames(dcMap);
        }
    }
}
