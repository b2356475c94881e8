/*
 * Static extension helpers for an AutoCAD add-in. They convert numeric ranges and position-name
 * text, compare points and segments within a fixed tolerance, check drawing handles, order line
 * and equipment lists, and write position names to drawing block attributes and XML database
 * files. The tolerance chain IsZero, IsEqual and IsToleranEqualTo underlies every point and
 * segment test here, including point counting, on-segment checks and the riser walk. The name
 * parsers LastNum, PrefixPosName, FirstNum, LastNumPrefix and TryGetInt feed the grouping and
 * sorting helpers. Line ordering follows the key order of the communication-lines settings
 * section, and equipment ordering follows categories read from an equipment tree XML file. The
 * position-name writers suspend undo recording and update attributes, then either write the XML
 * file at once or queue items in shared GenEquipHelper lists for a later write.
 */
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Equip;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using ModulesLibrary.StructSchema;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;
using AcadApp = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace ModulesLibrary.utils
{
    public static class MyExtensions
    {
        /// <summary>
        /// Gives each equipment a BuildingLocation copied from the first area that contains its
        /// InsertPoint. Teleports are tried before floors, and within each list the first
        /// containing polygon wins, so list order decides overlaps. Equipment inside no polygon
        /// keeps its current Location. All polygon tests run against the single drawing at dwgPath.
        /// </summary>
        public static void UpdateLocationInfo(this List<BaseEquipment> equips, string dwgPath, List<Items.Teleport.Teleport> typicalTeleps, List<Items.Floor> typicFloors)
        {
            foreach (BaseEquipment equip in equips)
            {
                bool isFind = false;
                foreach (Items.Teleport.Teleport telep in typicalTeleps)
                {
                    // Only a teleport whose group holds a border AreaTeleport can claim equipment,
                    // and the first such border's handle is the polygon tested. Teleports without
                    // one are skipped.
                    var conTypFlrBord = telep.Groupmate.FirstOrDefault(x => x is Items.Teleport.AreaTeleport && ((Items.Teleport.AreaTeleport)x).IsBorder);
                    if (conTypFlrBord != null && AcDbHelper.IsPointInPolygone(dwgPath, conTypFlrBord.Handle, equip.InsertPoint))
                    {
                        equip.Location = new BuildingLocation(telep.Location);
                        isFind = true;
                        break;
                    }
                }
                // The floor pass runs only when no teleport border contained the point, so a
                // teleport border takes priority over a floor outline.
                if (!isFind)
                {
                    foreach (var nTypFloor in typicFloors)
                    {
                        if (AcDbHelper.IsPointInPolygone(dwgPath, nTypFloor.Handle, equip.InsertPoint))
                        {
                            equip.Location = new BuildingLocation(nTypFloor.Location);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats integers as comma-separated text, joining runs of consecutive values with a
        /// dash. Trace [8,1,2,3,5,7]: it sorts to 1,2,3,5,7,8; 2 and 3 extend the run; 5 breaks it
        /// and appends "-3, 5"; 7 appends ", 7"; 8 follows 7 at the end, but counter is still 1, so
        /// ", 8" is added, giving "1-3, 5, 7, 8". Duplicates are kept: [3,3] gives "3, 3". An empty
        /// list gives "" and a single value gives its own text.
        /// </summary>
        public static string IntRangeToStr(this List<int> range)
        {
            string rezStr = string.Empty;
            if (!range.Any())
            {
                return rezStr;
            }
            if (range.Count == 1)
            {
                return range.First().ToString();
            }
            // Reassigning the parameter to a sorted copy leaves the caller's list order untouched.
            range = range.OrderBy(x => x).ToList();
            int prevInt = range[0];
            rezStr = range[0].ToString();
            // counter is the length of the current run. When a break or the last element closes
            // the run, a run longer than one is closed with "-" and a lone value with ", ".
            int counter = 1;
            for (int i = 1; i < range.Count; i++)
            {
                if (range[i] - 1 == prevInt)
                {
                    if (i == range.Count - 1)
                    {
                        if (counter == 1)
                        {
                            rezStr += ", " + range[i];
                        }
                        else
                        {
                            rezStr += "-" + range[i];
                        }
                    }
                    counter++;
                }
                else
                {
                    if (counter == 1)
                    {
                        rezStr += ", " + range[i];
                        counter = 1;
                    }
                    else
                    {
                        rezStr += "-" + prevInt + ", " + range[i];
                        counter = 1;
                    }
                }
                prevInt = range[i];
            }
            return rezStr;
        }

        /// <summary>
        /// Reverses IntRangeToStr: it drops spaces, splits on commas, and treats each piece as one
        /// number or a "from-to" pair expanded inclusively. "1-3, 5" gives [1,2,3,5], while "5,1-2"
        /// gives [5,1,2], so first-seen order is kept rather than sorted. Pieces that fail to parse
        /// are skipped without error, including negative numbers such as "-2", which splits into ""
        /// and "2".
        /// </summary>
        public static List<int> StrRangeToInt(this string strRange)
        {
            var rezRange = new List<int>();
            if (strRange == string.Empty)
            {
                return rezRange;
            }
            strRange = strRange.Replace(" ", "");
            string[] allRange = strRange.Split(new[] { "," }, StringSplitOptions.None);
            foreach (string item in allRange)
            {
                string[] one = item.Split(new[] { "-" }, StringSplitOptions.None);
                if (one.Length == 1)
                {
                    if (int.TryParse(one.First(), out int num))
                    {
                        rezRange.Add(num);
                    }
                }
                else if (one.Length == 2 && int.TryParse(one.First(), out int num1) && int.TryParse(one.Last(), out int num2))
                {
                    // A reversed pair such as "5-3" goes through Utils.Swap before the loop. The
                    // loop counts upward from num1 to num2 and adds nothing when num1 exceeds
                    // num2.
                    if (num1 > num2)
                    {
                        Utils.Swap(ref num1, ref num2);
                    }
                    for (int i = num1; i <= num2; i++)
                    {
                        if (!rezRange.Contains(i))
                        {
                            rezRange.Add(i);
                        }
                    }
                }
            }

            return rezRange.Distinct().ToList();
        }

        /// <summary>
        /// Builds a new dictionary. When two keys become equal after the replacement, the first in
        /// enumeration order keeps its value and later ones are dropped, so the result can be
        /// smaller than the input.
        /// </summary>
        public static Dictionary<string, string> ReplaceCharInKeys(this Dictionary<string, string> dict, char oldChar, char newChar)
        {
            Dictionary<string, string> rezDict = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> item in dict)
            {
                var newKey = item.Key.Replace(oldChar, newChar);
                if (!rezDict.ContainsKey(newKey))
                {
                    rezDict.Add(newKey, item.Value);
                }

            }
            return rezDict;
        }

        /// <summary>
        /// Collapses each run of keyChar to one occurrence while keeping other repeated characters:
        /// with '-', "a--b" becomes "a-b" and "aa" stays "aa". A character is dropped only when it
        /// equals keyChar and also equals the character before it.
        /// </summary>
        public static string ReplaceManySequenCharToOne(this string baseStr, char keyChar)
        {
            StringBuilder tempSb = new StringBuilder();
            char prevC = (char)38;
            foreach (var c in baseStr)
            {
                if (c != keyChar || (c != prevC))
                {
                    tempSb.Append(c);
                }
                prevC = c;
            }

            return tempSb.ToString();

        }

        /// <summary>
        /// Lazily yields the first element for each key produced by keySelector, in source order.
        /// Later elements with a key already seen are skipped, and keys are compared with the
        /// default equality of TKey.
        /// </summary>
        public static IEnumerable<TSource> DistinctBy<TSource, TKey>
                   (this IEnumerable<TSource> source, Func<TSource, TKey> keySelector)
        {
            HashSet<TKey> seenKeys = new HashSet<TKey>();
            foreach (TSource element in source)
            {
                if (seenKeys.Add(keySelector(element)))
                {
                    yield return element;
                }
            }
        }

        /// <summary>
        /// Removes every entry for which match(key, value) is true. The keys are copied to an array
        /// first, so removing entries does not disturb an enumeration of the live Keys collection.
        /// </summary>
        public static void RemoveAll<K, V>(this IDictionary<K, V> dict, Func<K, V, bool> match)
        {
            foreach (K key in dict.Keys.ToArray().Where(key => match(key, dict[key])))
                dict.Remove(key);
        }

        /// <summary>
        /// Treats the text of equipInfo as parts joined by "||" and returns the first part. "a||b"
        /// gives "a", text without "||" is returned whole, and null gives "".
        /// </summary>
        public static string PathToLibDb(this object equipInfo)
        {
            if (equipInfo == null || !equipInfo.ToString().Split(new string[] { "||" }, StringSplitOptions.None).Any())
            {
                return "";
            }
            return equipInfo.ToString().Split(new string[] { "||" }, StringSplitOptions.None)[0];
        }

        /// <summary>
        /// Returns the second "||"-separated part of equipInfo's text, or "" for null or for text
        /// with fewer than two parts; "a||b||c" gives "b".
        /// </summary>
        public static string Article(this object equipInfo)
        {
            if (equipInfo == null || equipInfo.ToString().Split(new string[] { "||" }, StringSplitOptions.None).Count() <= 1)
            {
                return "";
            }
            return equipInfo.ToString().Split(new string[] { "||" }, StringSplitOptions.None)[1];
        }

        /// <summary>
        /// Collects the values of every cell in one row whose column header text matches exactly.
        /// The list is empty when no header matches and holds several values when several columns
        /// share the header.
        /// </summary>
        public static List<object> GetCellsValueFromColumnHeader(this DataGridViewCellCollection CellCollection, string HeaderText)
        {
            return CellCollection.Cast<DataGridViewCell>()
              .Where(c => c.OwningColumn.HeaderText == HeaderText)
              .Select(y => y.Value)
              .ToList();
        }

        /// <summary>
        /// Compares after ToLower, which uses the current culture; a null first argument throws.
        /// </summary>
        public static bool IsCaseIgnoreEqual(this string firslStr, string secondStr)
        {
            return firslStr.ToLower() == secondStr.ToLower();
        }

        /// <summary>
        /// Parses text shaped as year-month-day, one space, then hour_minute_second; a third
        /// space-separated part is accepted and ignored. Any other number of parts yields
        /// default(DateTime). Numeric parts that fail int.Parse throw FormatException, and
        /// out-of-range values throw from the DateTime constructor.
        /// </summary>
        public static DateTime ToDate(this string strDate)
        {
            string[] dateTimeSplit = strDate.Split(new[] { ' ' });
            if (dateTimeSplit.Length == 2 || dateTimeSplit.Length == 3)
            {
                string[] dateSplit = dateTimeSplit[0].Split(new[] { '-' });
                string[] timeSplit = dateTimeSplit[1].Split(new[] { '_' });
                if (dateSplit.Length == 3 && timeSplit.Length == 3)
                {
                    return new DateTime(int.Parse(dateSplit[0]), int.Parse(dateSplit[1]), int.Parse(dateSplit[2]), int.Parse(timeSplit[0]), int.Parse(timeSplit[1]), int.Parse(timeSplit[2]));
                }
            }
            return default(DateTime);
        }

        /// <summary>
        /// Pairs a point in a given drawing with the number of segment ends that fell on it;
        /// PointFrequence fills it.
        /// </summary>
        public class PointCntInfo
        {
            public PointCntInfo(Point3d insertPoint, string dwgId, int cnt)
            {
                InsertPoint = insertPoint;
                DwgId = dwgId;
                Cnt = cnt;
            }

            public Point3d InsertPoint { get; set; }
            public string DwgId { get; set; }
            public int Cnt { get; set; }
        }

        /// <summary>
        /// Counts segment end points per drawing, merging points that IsToleranEqualTo matches.
        /// Each segment adds two hits, so segments (0,0)-(1,0) and (1,0)-(2,0) in one drawing give
        /// counts 1, 2 and 1. A new point is compared with the stored entries and the first one
        /// within tolerance absorbs it, so the stored coordinate is the first one seen. The linear
        /// search makes the cost grow with the square of the segment count.
        /// </summary>
        public static List<PointCntInfo> PointFrequence(this List<LsSegment> segments)
        {
            List<PointCntInfo> cntInfoes = new List<PointCntInfo>();
            foreach (LsSegment segment in segments)
            {
                var pointsInfo1 = cntInfoes.FirstOrDefault(x => x.DwgId == segment.DwgId && x.InsertPoint.IsToleranEqualTo(segment.Line.StartPoint));
                if (pointsInfo1 == null)
                {
                    cntInfoes.Add(new PointCntInfo(segment.Line.StartPoint, segment.DwgId, 1));
                }
                else
                {
                    pointsInfo1.Cnt++;
                }

                var pointsInfo2 = cntInfoes.FirstOrDefault(x => x.DwgId == segment.DwgId && x.InsertPoint.IsToleranEqualTo(segment.Line.EndPoint));
                if (pointsInfo2 == null)
                {
                    cntInfoes.Add(new PointCntInfo(segment.Line.EndPoint, segment.DwgId, 1));
                }
                else
                {
                    pointsInfo2.Cnt++;
                }
            }

            return cntInfoes;
        }

        /// <summary>
        /// Clears IsWatched on every teleport in the sequence; the overload below does the same for
        /// segments.
        /// </summary>
        public static void ResetIsWatched(this IEnumerable<Items.Teleport.Teleport> items)
        {
            foreach (var item in items)
            {
                item.IsWatched = false;
            }
        }

        public static void ResetIsWatched(this List<LsSegment> items)
        {
            foreach (var item in items)
            {
                item.IsWatched = false;
            }
        }


        /// <summary>
        /// Проверка, что handle из полного Handle строки и корректен
        /// </summary>
        /// <param name="fullHandle"></param>
        /// <param name="id">ObjectId объекта с заданным Handle</param>
        /// <param name="db"></param>
        /// <returns></returns>
        public static bool IsHandleValid(this string fullHandle, out ObjectId id, Database db = null, bool enableIdIfErase = true)
        {
            bool res = false;
            id = ObjectId.Null;
            if (db == null)
            {
                // When no database is given, the working database is used, and it also supplies
                // the file name in the log messages.
                db = HostApplicationServices.WorkingDatabase;
            }
            try
            {
                // Only the text before the first '#' is used, read as hexadecimal: "1A2F#x" gives
                // handle 0x1A2F. Text that is not hex raises FormatException, which is caught
                // below and logged, leaving the result false.
                long numHandle = Convert.ToInt64(fullHandle.Split('#')[0], 16);
                Handle acHandle = new Handle(numHandle);
                // res needs a found, non-null and valid id, and an erased object counts only when
                // enableIdIfErase is true. TryGetObjectId sets the out id even when res ends up
                // false.
                res = db.TryGetObjectId(acHandle, out id) && id != ObjectId.Null && id.IsValid && (enableIdIfErase || !id.IsErased);
                // Any object that is not a block reference, Line or Polyline makes the method
                // return false here, before the logging below and regardless of res.
                if (id.ObjectClass != RXObject.GetClass(typeof(BlockReference)) &&
                    id.ObjectClass != RXObject.GetClass(typeof(Line)) &&
                    id.ObjectClass != RXObject.GetClass(typeof(Polyline)))
                {
                    return false;
                }
                if (!res)
                {
                    // With enableIdIfErase false, an erased object is a rejection that is not
                    // logged; other failures are logged.
                    if (enableIdIfErase || !id.IsErased)
                    {
                        // Frame 0 is this method itself, so the collected names are IsHandleValid
                        // and up to three callers, each followed by ", ".
                        StackFrame[] callStack = new StackTrace().GetFrames();
                        string callerMethodsName = null;
                        if (callStack != null)
                        {
                            int cnt = 0;
                            foreach (StackFrame st in callStack)
                            {
                                MethodBase mb = st.GetMethod();
                                if (mb != null)
                                {
                                    callerMethodsName += mb.Name + ", ";
                                }
                                cnt++;
                                if (cnt == 4)
                                {
                                    break;
                                }
                            }
                        }

                        Logger.Error("Ошибка чтения handle = " + fullHandle + " из файла " + db.Filename + " enableIdIfErase = " + enableIdIfErase
                            + " callMethodName = " + callerMethodsName);
                    }
                }
            }
            catch (Autodesk.AutoCAD.Runtime.Exception ex)
            {
                // AutoCAD runtime errors are logged and also echoed on the active document's
                // command line. The format, argument and overflow errors caught below come from
                // Convert.ToInt64 and are only logged.
                Logger.Error(ex, "Ошибка метода IsHandleValid:", fullHandle, db.Filename);
                AcadApp.DocumentManager.MdiActiveDocument.Editor.WriteMessage("Ошибка метода IsHandleValid: " + ex.Message + "\n");
            }
            catch (System.Exception ex) when (ex is FormatException || ex is ArgumentException || ex is OverflowException)
            {
                Logger.Error(ex, "Ошибка метода IsHandleValid:", fullHandle, db.Filename);
            }
            return res;
        }

        /// <summary>
        /// Joins the Value of every buffer item, each followed by a space, so values 1 and "A" give
        /// "1 A ".
        /// </summary>
        public static string ToStringExtended(this ResultBuffer rezBuf)
        {
            string rezStr = "";
            for (int i = 0; i < rezBuf.AsArray().Count(); i++)
            {
                rezStr = rezStr + rezBuf.AsArray()[i].Value + " ";
            }

            return rezStr;
        }

        /// <summary>
        /// Joins the items' text, each followed by ", ", so {1, "a"} gives "1, a, " and an empty
        /// array gives "".
        /// </summary>
        public static string ToStringExtended(this object[] objects)
        {
            string rezStr = "";
            foreach (var item in objects)
            {
                rezStr = rezStr + item + ", ";
            }

            return rezStr;
        }


        /// <summary>
        /// Absolute tolerance for all point and segment comparisons in this class: values strictly
        /// below 0.0002 in magnitude count as zero.
        /// </summary>
        public static bool IsZero(double a)
        {
            double res = Math.Abs(a);
            return res < 0.0002;
        }

        /// <summary>
        /// Two doubles are equal when their difference passes IsZero: 1.0001 and 1.0002 match,
        /// while 1.0 and 1.0003 do not.
        /// </summary>
        public static bool IsEqual(double a, double b)
        {
            return IsZero(b - a);
        }

        /// <summary>
        /// Проверка сравнения двух точек 3д с учетом толерантности
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static bool IsToleranEqualTo(this Point3d a, Point3d b)
        {
            // Each axis is tested separately, so the tolerance region is a box, not a sphere.
            // (0,0,0) matches (0.00015,0.00015,0.00015) even though their distance is about
            // 0.00026.
            return IsEqual(a.X, b.X) && IsEqual(a.Y, b.Y) && IsEqual(a.Z, b.Z);
        }

        /// <summary>
        /// Builds a StructSchemaEquip from the attributes of one element. ConnectedLsNames (split
        /// on ';'), brand and GroupId are optional and default to an empty list or "". location,
        /// article, handle, positName, ugoName, lsNamesIsLastItemOnBranch, IsAlsConnectible and
        /// idCat must exist, because Attribute returns null for a missing name and .Value then
        /// throws.
        /// </summary>
        public static StructSchemaEquip ToStructSchemaEquip(this XElement xelement, string parentUserLsName = null)
        {
            var connectedLsNames = xelement.Attributes("ConnectedLsNames").Any() ? xelement.Attribute("ConnectedLsNames").Value.Split(new[] { ";" }, StringSplitOptions.None).ToList() : new List<string>();
            var brand = xelement.Attributes("brand").Any() ? xelement.Attribute("brand").Value : string.Empty;
            var groupId = xelement.Attributes("GroupId").Any() ? xelement.Attribute("GroupId").Value : string.Empty;
            return new StructSchemaEquip(xelement.Attribute("location").Value, xelement.Attribute("article").Value,
                xelement.Attribute("handle").Value, xelement.Attribute("positName").Value,
                xelement.Attribute("ugoName").Value, xelement.Attribute("lsNamesIsLastItemOnBranch").Value,
                connectedLsNames, xelement.Attribute("IsAlsConnectible").Value,
                xelement.Attribute("idCat").Value, brand, parentUserLsName, groupId);
        }

        /// <summary>
        /// Segments match regardless of direction: (0,0)-(1,0) equals (1,0)-(0,0) when both ends
        /// meet within tolerance.
        /// </summary>
        public static bool IsToleranEqualTo(this LineSegment3d a, LineSegment3d b)
        {
            return (a.StartPoint.IsToleranEqualTo(b.StartPoint) && a.EndPoint.IsToleranEqualTo(b.EndPoint)) ||
                   (a.StartPoint.IsToleranEqualTo(b.EndPoint) && a.EndPoint.IsToleranEqualTo(b.StartPoint));
        }


        /// <summary>
        /// Лежит ли точка на отрезке: расстояние до ближайшей точки отрезка в пределах той же
        /// толерантности, что у IsToleranEqualTo.
        /// </summary>
        public static bool IsPointOnLine(this LineSegment3d line, Point3d point)
        {
            // Projects the point onto the segment. t is the position along it, 0 at the start and
            // 1 at the end, and clamping keeps the nearest point on the segment rather than on the
            // infinite line. For (0,0,0)-(10,0,0), point (5,0.0001,0) gives t 0.5 and matches,
            // while (12,0,0) clamps to t 1 and fails.
            Point3d a = line.StartPoint, b = line.EndPoint;
            double dx = b.X - a.X, dy = b.Y - a.Y, dz = b.Z - a.Z;
            double lengthSq = dx * dx + dy * dy + dz * dz;
            // A zero-length segment takes t 0, which avoids dividing by zero, so the point is
            // compared with the start point.
            double t = lengthSq == 0 ? 0 : ((point.X - a.X) * dx + (point.Y - a.Y) * dy + (point.Z - a.Z) * dz) / lengthSq;
            t = Math.Max(0, Math.Min(1, t));
            return new Point3d(a.X + t * dx, a.Y + t * dy, a.Z + t * dz).IsToleranEqualTo(point);
        }

        /// <summary>
        /// Проверка для IEnumerable что одна из точек хоть одного из отрезков  совпадает с конечными точками линий
        /// </summary>
        /// <param name="lines"></param>
        /// <param name="points"></param>
        /// <returns></returns>
        public static bool IsAnyPointOnEnd(this IEnumerable<LineSegment3d> lines, List<Point3d> points)
        {
            // Only end points count, never interior points. The method returns at the first match,
            // and an empty lines or points collection yields false.
            foreach (LineSegment3d line in lines)
            {
                foreach (Point3d point in points)
                {
                    if (line.StartPoint.IsToleranEqualTo(point) || line.EndPoint.IsToleranEqualTo(point))
                    {
                        return true;
                    }
                }
            }
            return false;
        }




        /// <summary>
        /// Finds each dictionary entry holding a teleport whose DwgId equals conPointInfo.Value and
        /// one of whose ConnectionPoints(connectPoints) matches conPointInfo.Key within tolerance.
        /// For each such entry, it returns ConnectionPoints() of all that entry's teleports, each
        /// paired with the entry key. A match on one teleport therefore brings in the points of its
        /// whole list.
        /// </summary>
        public static List<KeyValuePair<Point3d, string>> GetConnectionPoints<T>(this Dictionary<string, List<T>> itelepDict, KeyValuePair<Point3d, string> conPointInfo,
            List<Point3d> connectPoints = null)
            where T : ITeleport
        {
            var rezList = new List<KeyValuePair<Point3d, string>>();
            if (connectPoints == null)
            {
                // A null list is replaced by an empty one before it is passed to ConnectionPoints.
                connectPoints = new List<Point3d>();
            }
            foreach (var itelep in itelepDict.Where(x => x.Value.Any(y => y.ConnectionPoints(connectPoints).Any(z => conPointInfo.Value == y.DwgId && z.IsToleranEqualTo(conPointInfo.Key)))))
            {
                rezList.AddRange(itelep.Value.SelectMany(x => x.ConnectionPoints()).Select(x => new KeyValuePair<Point3d, string>(x, itelep.Key)));
            }

            return rezList;
        }

        /// <summary>
        /// Stop followed by Start restarts the interval countdown from zero; a null timer is
        /// ignored.
        /// </summary>
        public static void Reset(this System.Timers.Timer timer)
        {
            if (timer != null)
            {
                timer.Stop();
                timer.Start();
            }
        }

        /// <summary>
        /// Removes one trailing copy of suffix: "Pos12" with "12" gives "Pos". An empty suffix
        /// leaves the string unchanged, and EndsWith(string) here compares with the current
        /// culture.
        /// </summary>
        public static string RemoveFromEnd(this string s, string suffix)
        {
            if (s.EndsWith(suffix))
            {
                return s.Substring(0, s.Length - suffix.Length);
            }
            return s;
        }

        /// <summary>
        /// Reads the run of digit characters at the end of str: "ABC123" gives 123. Pushing from
        /// the end and reading the stack top-first restores the original digit order. It returns
        /// null when there are no trailing digits, when the run is too large for int, or when
        /// Char.IsNumber accepts characters that int.TryParse rejects.
        /// </summary>
        public static int? LastNum(this string str)
        {
            Stack<char> stakForLastNum = new Stack<char>();
            for (int i = str.Length - 1; i >= 0; i--)
            {
                if (!Char.IsNumber(str[i]))
                {
                    break;
                }
                stakForLastNum.Push(str[i]);
            }
            return new string(stakForLastNum.ToArray()).TryGetInt();
        }

        /// <summary>
        /// Strips the number that LastNum reads: "ABC123" gives "ABC". The number is turned back
        /// into text, so leading zeros stay: "A007" gives "A00". With no trailing number, the null
        /// formats as "" and the name is returned unchanged.
        /// </summary>
        public static string PrefixPosName(this string posName)
        {
            return posName.RemoveFromEnd((posName.LastNum()).ToString());
        }

        /// <summary>
        /// Returns the leading digits, plus dots when isDouble is set: "12.5kg" gives "12", or
        /// "12.5" with isDouble. Text that does not start with a digit gives "".
        /// </summary>
        public static string FirstNum(this string str, bool isDouble = false)
        {
            return new string(str.TakeWhile(x => char.IsDigit(x) || (isDouble && x == '.')).ToArray());
        }

        /// <summary>
        /// Reads the trailing run of digits and dots. With isAddressEquip, the scan stops at the
        /// second dot from the end, so "KA1.2.15" gives "2.15"; without it, the result is "1.2.15".
        /// The dot is counted before the check, so the second dot itself is excluded.
        /// </summary>
        public static string LastNumPrefix(this string str, bool isAddressEquip = false)
        {
            Stack<char> stakForLastNumPrefix = new Stack<char>();
            int pointCnt = 0;
            for (int i = str.Length - 1; i >= 0; i--)
            {
                if (str[i] == '.')
                {
                    pointCnt++;
                }
                if ((!Char.IsNumber(str[i]) && str[i] != '.') || (pointCnt > 1 & isAddressEquip))
                {
                    break;
                }
                stakForLastNumPrefix.Push(str[i]);
            }
            var res = new string(stakForLastNumPrefix.ToArray());
            return res;
        }


        /// <summary>
        /// Replaces the first element equal to oldValue under IndexOf's equality and returns its
        /// index. If there is no such element, it returns -1 and leaves the list unchanged.
        /// </summary>
        public static int Replace<T>(this IList<T> source, T oldValue, T newValue)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            int index = source.IndexOf(oldValue);

            if (index != -1)
                source[index] = newValue;

            return index;
        }

        /// <summary>
        /// Moves count items starting at startIndex so they end up just before the item that was at
        /// targetIndex, keeping their order. Items are taken from the block's end backward, and
        /// each is inserted in front of the one placed before it. Example: [a,b,c,d,e] with start
        /// 0, count 2 and target 4 gives [c,d,a,b,e]; start 3, count 2 and target 0 gives
        /// [d,e,a,b,c].
        /// </summary>
        public static void MoveRange<T>(this List<T> list, int startIndex, int count, int targetIndex)
        {
            int startAt = startIndex;
            int toPosition = targetIndex;
            // since we are removing first, shift the index before we start
            for (int i = count - 1; i >= 0; i--)
            {
                T tempObj = list[startAt + i];
                list.RemoveAt(startAt + i);

                if (toPosition > startAt + i)
                    toPosition--;

                list.Insert(toPosition, tempObj);

                // if we are moving the group forward, we push back by one for each insert
                // inserting at the same toPosition places them in reverse order
                if (startAt > toPosition)
                    startAt++;
            }
        }

        /// <summary>
        /// Failure, including null or empty text, gives null instead of 0, so OrderBy on the result
        /// puts unparsable values before all numbers.
        /// </summary>
        public static int? TryGetInt(this string item)
        {
            return int.TryParse(item, out int res) ? (int?)res : null;
        }


        /// <summary>
        /// Shortens a list of names by collapsing runs of consecutive trailing numbers that share a
        /// prefix. L1, L2, L3, L5 give "L1...L3" and "L5", and a run of exactly two stays as two
        /// items. sortedUserNames receives every name, grouped by prefix and ordered by trailing
        /// number, with names lacking a number first in their group.
        /// </summary>
        public static List<string> GroupUserLsNames(this List<string> userLsNames, out List<string> sortedUserNames)
        {
            sortedUserNames = new List<string>();
            // Two or fewer names are only sorted, and the same list object serves as both the out
            // value and the result.
            if (userLsNames.Count() <= 2)
            {
                sortedUserNames = userLsNames.OrderBy(x => x.LastNum()).ToList();
                return sortedUserNames;
            }
            List<string> rezList = new List<string>();
            Dictionary<string, List<string>> userLsNameGroup = userLsNames.GroupBy(x => x.PrefixPosName()).ToDictionary(x => x.Key, x => x.ToList());
            var mapIndex = new Dictionary<int, List<string>>();
            int keyIndex = 0;
            foreach (var keyVal in userLsNameGroup)
            {
                var isFirstLess = true;
                var orderedValues = keyVal.Value.OrderBy(x => x.LastNum()).ToList();
                sortedUserNames.AddRange(orderedValues);
                var prevNum = -1000;
                foreach (var userLsName in orderedValues)
                {
                    int? curNum = userLsName.LastNum();
                    // A new run starts at the first name of each prefix, at any name without a
                    // number, and wherever the number does not follow the previous one. keyIndex
                    // is never reset, so runs from different prefixes never merge, and duplicates
                    // such as L1, L1 split into separate runs.
                    if (!curNum.HasValue || isFirstLess || curNum != prevNum + 1)
                    {
                        isFirstLess = false;
                        keyIndex++;
                    }

                    if (curNum is int cur)
                    {
                        prevNum = cur;
                    }

                    if (!mapIndex.ContainsKey(keyIndex))
                    {
                        mapIndex.Add(keyIndex, new List<string>() { userLsName });
                    }
                    else
                    {
                        mapIndex[keyIndex].Add(userLsName);
                    }
                }
            }

            foreach (var item in mapIndex)
            {
                // Runs longer than two are written as "first...last"; shorter runs keep each name.
                if (item.Value.Count > 2)
                {
                    rezList.Add(item.Value.First() + "..." + item.Value.Last());
                }
                else
                {
                    rezList.AddRange(item.Value);
                }
            }
            return rezList;
        }


        /// <summary>
        /// Orders segments by the line types listed in the communication-lines settings section, in
        /// that section's order; segments of an unlisted type are left out. For "address", names
        /// without a dot follow the earlier types, ordered by the trailing number of UserLsName.
        /// Dotted names, sorted by LsName, are inserted at index 0 of the whole result, ahead of
        /// everything added so far, including earlier types. Other types are sorted descending with
        /// LsSegmentUserNameComparer.
        /// </summary>
        public static List<LsSegment> SortByTypeAndSystemLsNum(this IEnumerable<LsSegment> lsSegms)
        {
            List<LsSegment> rezList = new List<LsSegment>();
            if (lsSegms.Any())
            {
                foreach (string type in XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionCommLines))
                {
                    var curLsSegs = new List<LsSegment>();
                    foreach (LsSegment lsSeg in lsSegms)
                    {
                        if (lsSeg.LsType == type)
                        {
                            curLsSegs.Add(lsSeg);
                        }
                    }

                    if (curLsSegs.Count > 0)
                    {
                        if (curLsSegs.First().LsType == "address")
                        {
                            rezList.AddRange(curLsSegs.Where(y => !y.LsName.Contains('.')).OrderBy(x => x.UserLsName.LastNum()));
                            rezList.InsertRange(0, curLsSegs.Where(y => y.LsName.Contains('.')).OrderBy(x => x.LsName));
                        }
                        else
                        {
                            rezList.AddRange(curLsSegs.OrderByDescending(x => x, new LsSegmentUserNameComparer()));
                        }
                    }
                }
            }

            return rezList;
        }

        /// <summary>
        /// Orders schema items the same way, except that firstLsType is moved to the front of the
        /// type list. If firstLsType is not a configured key, Remove does nothing and Insert still
        /// adds it, so its items still come first. Dotted address names are still inserted at index
        /// 0, ahead of them.
        /// </summary>
        public static List<StructSchemaLsItem> SortByTypeAndSystemLsNum(this IEnumerable<StructSchemaLsItem> lsItems, string firstLsType)
        {
            List<StructSchemaLsItem> rezList = new List<StructSchemaLsItem>();
            if (lsItems.Any())

            {
                var orderedLsTypes = XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionCommLines).ToList();
                orderedLsTypes.Remove(firstLsType);
                orderedLsTypes.Insert(0, firstLsType);
                foreach (string type in orderedLsTypes)
                {
                    var curLsSegs = new List<StructSchemaLsItem>();
                    foreach (StructSchemaLsItem lsItem in lsItems)
                    {
                        if (lsItem.LsType == type)
                        {
                            curLsSegs.Add(lsItem);
                        }
                    }

                    if (curLsSegs.Count > 0)
                    {
                        if (curLsSegs.First().LsType == "address")
                        {
                            rezList.AddRange(curLsSegs.Where(y => !y.LsName.Contains('.')).OrderBy(x => x.UserLsName.LastNum()));
                            rezList.InsertRange(0, curLsSegs.Where(y => y.LsName.Contains('.')).OrderBy(x => x.LsName));
                        }
                        else
                        {
                            rezList.AddRange(curLsSegs.OrderByDescending(x => x, new SsUserLsNameComperers()));
                        }
                    }
                }
            }

            return rezList;
        }


        /// <summary>
        /// Orders Ls objects the same way, but the address branch is chosen when the first item of
        /// a type is an Als. Dotted names are sorted descending with LsUserNameComparer instead of
        /// by name.
        /// </summary>
        public static List<Ls> SortByTypeAndSystemLsNum(this IEnumerable<Ls> lsList)
        {
            List<Ls> rezList = new List<Ls>();
            if (lsList.Any())
            {

                foreach (string type in XmlConfigWorker.ReadSectionKeys(SettingsNames.SectionCommLines))
                {
                    var curLsSegs = new List<Ls>();
                    foreach (Ls lsSeg in lsList)
                    {
                        if (lsSeg.Type == type)
                        {
                            curLsSegs.Add(lsSeg);
                        }
                    }

                    if (curLsSegs.Count > 0)
                    {
                        if (curLsSegs.First() is Als)
                        {
                            rezList.AddRange(curLsSegs.Where(y => !y.Name.Contains('.')).OrderBy(x => x.UserName.LastNum()));
                            rezList.InsertRange(0, curLsSegs.Where(y => y.Name.Contains('.')).OrderByDescending(x => x, new LsUserNameComparer()));
                        }
                        else
                        {
                            rezList.AddRange(curLsSegs.OrderByDescending(x => x, new LsUserNameComparer()));
                        }
                    }
                }
            }

            return rezList;
        }

        /// <summary>
        /// Gives every address equipment its default position name. Duplicates by Handle are
        /// removed first because ToDictionary throws on a repeated key. The names go to the drawing
        /// when isSetDwg is set and to the equipment XML file, not to the deferred lists.
        /// </summary>
        public static void SetDefaultPositNames(this IEnumerable<BaseFullEquipment> equipments, bool isSetDwg = true)
        {
            equipments = equipments.Where(x => x.IsAddress).DistinctBy(x => x.Handle).ToList();
            Dictionary<string, string> equipResult = equipments.ToDictionary(equip => equip.Handle, equip => equip.GetDefaultPositName());
            SetPositNames(equipments, equipResult, false, isSetDwg);
        }

        /// <summary>
        /// Applies position names keyed by handle and skips equipment whose handle is absent. Undo
        /// recording is turned off during the writes and restored afterwards:
        /// DisableUndoRecording(!isUndo) re-enables it only if it was on before. In deferred mode
        /// (isPostWriteInDb), equipment is queued in the GenEquipHelper lists instead of being
        /// written to the XML file.
        /// </summary>
        public static void SetPositNames(this IEnumerable<BaseNamedEquipment> equipments, Dictionary<string, string> posNamesDict,
            bool isPostWriteInDb = false, bool isSetDwg = true)
        {
            if (!posNamesDict.Any())
            {
                return;
            }
            var db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            bool isUndo = db.UndoRecording;
            db.DisableUndoRecording(true);

            foreach (var equipment in equipments)
            {
                if (!posNamesDict.ContainsKey(equipment.Handle))
                {
                    continue;
                }
                // A SpeachColumn does its own naming through SetPositName, so none of the
                // attribute, queue or image-mate steps below apply to it.
                if (equipment is SpeachColumn column)
                {
                    column.SetPositName(posNamesDict[column.Handle], true);
                }
                else
                {
                    equipment.FirstPositionName = posNamesDict[equipment.Handle];
                    // The attribute text comes from ModelPositName after FirstPositionName is set,
                    // so it may differ from the raw dictionary value.
                    var attrTextVal = equipment.ModelPositName("");
                    if (isSetDwg)
                    {
                        AcDbHelper.SetBlockAttr(equipment.Handle, AcDbHelper.AttrNamePositName, attrTextVal, DwgHelper.GetDwgPathById(equipment.DwgId));
                    }

                    // The handle check runs against EquipToUpdatePosName only, but the item is
                    // added to both lists together, so a repeated call does not queue it twice.
                    if (isPostWriteInDb && GenEquipHelper.EquipToUpdatePosName.All(x => x.Handle != equipment.Handle))
                    {
                        GenEquipHelper.EquipToUpdatePosName.Add(equipment);
                        GenEquipHelper.EquipMainPosNameInfos.Add(equipment);
                    }

                    if (equipment.HasImage)
                    {
                        // Image mates receive the main equipment's attribute text, written through
                        // the main equipment's drawing path.
                        foreach (var imagEquip in equipment.ImageMate.OfType<BaseFullEquipment>())
                        {
                            if (isSetDwg)
                            {
                                AcDbHelper.SetBlockAttr(imagEquip.Handle, AcDbHelper.AttrNamePositName, attrTextVal, DwgHelper.GetDwgPathById(equipment.DwgId));
                            }

                            if (isPostWriteInDb)
                            {
                                if (GenEquipHelper.EquipToUpdatePosName.All(x => x.Handle != imagEquip.Handle))
                                {
                                    imagEquip.FirstPositionName = equipment.FirstPositionName;
                                    GenEquipHelper.EquipToUpdatePosName.Add(imagEquip);
                                }
                            }
                            else
                            {
                                // Outside deferred mode, the mates' handles are added to the
                                // caller's dictionary, so the XML write below also stores their
                                // names. Adding entries is safe here because the loop enumerates
                                // equipments, not the dictionary.
                                if (!posNamesDict.ContainsKey(imagEquip.Handle))
                                    posNamesDict.Add(imagEquip.Handle, equipment.FirstPositionName);

                            }
                        }
                    }
                }
            }

            if (!isPostWriteInDb)
            {
                // One bulk XML update writes positName for every handle in posNamesDict into the
                // equipment database file.
                GenXmlHelper.SetGroupAttrByKey(GlobalNames.EquipDbFilePath, "handle", "positName", posNamesDict, "EquipmentList", "Equipment", false);
            }
            db.DisableUndoRecording(!isUndo);
        }

        /// <summary>
        /// Writes each box's name from posNamesDict into its block attribute and skips boxes absent
        /// from the dictionary. It then updates the fittings database file in one bulk call. Undo
        /// recording is suspended and restored as in the equipment overload.
        /// </summary>
        public static void SetPositNames(this IEnumerable<Box> boxes, Dictionary<string, string> posNamesDict)
        {
            if (!posNamesDict.Any())
            {
                return;
            }
            var db = Autodesk.AutoCAD.DatabaseServices.HostApplicationServices.WorkingDatabase;
            bool isUndo = db.UndoRecording;
            db.DisableUndoRecording(true);

            foreach (Box boxItem in boxes)
            {
                if (posNamesDict.ContainsKey(boxItem.Handle))
                {
                    var posNameAttr = posNamesDict[boxItem.Handle];
                    AcDbHelper.SetBlockAttr(boxItem.Handle, AcDbHelper.AttrNamePositName, posNameAttr, DwgHelper.GetDwgPathById(boxItem.DwgId));
                }
            }
            GenXmlHelper.SetGroupAttrByKey(GlobalNames.FittingsDbFilePath, "handle", "positName", posNamesDict, "EquipmentList", "Equipment", false);
            db.DisableUndoRecording(!isUndo);
        }


        public static bool IsContainEquip(this IEnumerable<BaseItemDb> equipPosNameInfos, string equipHandle)
        {
            return equipPosNameInfos.Any(equipPosNameInfo => equipPosNameInfo.Handle == equipHandle);
        }

        public static Point3d Clone(this Point3d pt)
        {
            return new Point3d(pt.X, pt.Y, pt.Z);
        }


        /// <summary>
        /// Lists the teleports that carry lsName, walking down from curTelep and then up from it;
        /// each entry's dist is the Distance gap to the teleport visited before it. Example:
        /// curTelep at 10 with others at 7, 3, 10 and 15 gives 7 (3), 3 (4), then 10 (0), 15 (5),
        /// because the upward pass restarts from 10. Teleports at the same point in the same
        /// drawing appear once.
        /// </summary>
        public static List<Items.Teleport.TeleportInfo> GetSortedRiserInfo(this List<Items.Teleport.Teleport> teleports,
            Items.Teleport.Teleport curTelep, string lsName)
        {
            List<Items.Teleport.TeleportInfo> teleInfoes = new List<Items.Teleport.TeleportInfo>();

            Point3d prevPoint = curTelep.InsertPoint.Clone();
            double prevDist = curTelep.Distance;
            // The downward pass uses descending Distance, so the nearest lower teleport comes
            // first.
            foreach (Items.Teleport.Teleport lowerTeleport in teleports.OrderByDescending(x => x.Distance).Where(x => x.Distance < curTelep.Distance && x.ConnectedLsSegments.Any(y => y.LsName == lsName)).ToList())
            {
                double dist = 0;
                dist += Math.Abs(prevDist - lowerTeleport.Distance);

                if (!teleInfoes.Any(x => x.InsertPoint.IsToleranEqualTo(lowerTeleport.InsertPoint) && x.DwgId == lowerTeleport.DwgId))
                {
                    teleInfoes.Add(new Items.Teleport.TeleportInfo(lowerTeleport.InsertPoint, lowerTeleport.DwgId, dist));
                }
                else
                {
                    // The duplicate is logged with curTelep's id and position, and prevDist still
                    // advances past it.
                    Logger.Error("Ошибка: Два стояка " + curTelep.TelepId + " размещены в одной точке. " +
                        curTelep.DwgId + " " + curTelep.InsertPoint);
                }

                prevDist = lowerTeleport.Distance;

                // PrevTeleportInsPoint is filled only while it is still the default origin, so a
                // link set earlier is kept. prevPoint moves on only when a link is made.
                if (lowerTeleport.PrevTeleportInsPoint.IsToleranEqualTo(default(Point3d)))
                {
                    lowerTeleport.PrevTeleportInsPoint = prevPoint.Clone();
                    prevPoint = lowerTeleport.InsertPoint.Clone();
                }
            }

            prevPoint = curTelep.InsertPoint.Clone();
            // The >= test includes curTelep itself when it is in the list and carries lsName,
            // which gives it an entry with dist 0.
            var higherTeleports = teleports.OrderBy(x => x.Distance).Where(x => x.Distance >= curTelep.Distance && x.ConnectedLsSegments.Any(y => y.LsName == lsName)).ToList();
            prevDist = curTelep.Distance;
            foreach (Items.Teleport.Teleport higherTeleport in higherTeleports)
            {
                double dist = 0;
                dist += Math.Abs(prevDist - higherTeleport.Distance);

                if (!teleInfoes.Any(x => x.InsertPoint.IsToleranEqualTo(higherTeleport.InsertPoint) && x.DwgId == higherTeleport.DwgId))
                {
                    teleInfoes.Add(new Items.Teleport.TeleportInfo(higherTeleport.InsertPoint, higherTeleport.DwgId, dist));
                }
                else
                {
                    Logger.Error("Ошибка: Два стояка " + curTelep.TelepId + " размещены в одной точке." +
                        curTelep.DwgId + " " + curTelep.InsertPoint);
                }

                prevDist = higherTeleport.Distance;

                if (higherTeleport.PrevTeleportInsPoint.IsToleranEqualTo(default(Point3d)))
                {
                    higherTeleport.PrevTeleportInsPoint = prevPoint.Clone();
                    prevPoint = higherTeleport.InsertPoint.Clone();
                }
            }

            return teleInfoes;
        }

        /// <summary>
        /// Сортировка localEquipsForTableAdresses согласно тому же принципу, что на вкладке "Адреса"
        /// </summary>
        /// <param name="equipments"></param>
        /// <returns></returns>
        public static List<BaseNamedEquipment> SortEquipForAddressTab(this IEnumerable<BaseNamedEquipment> equipments)
        {
            // Orders equipment for the address table in a fixed sequence of blocks, with
            // categories taken from EquipmentTreeView.xml under Utils.AssemblyDirectoryParent.
            var resultEquips = new List<BaseNamedEquipment>();
            if (equipments.Any())
            {
                XDocument doc = XDocument.Load(Utils.AssemblyDirectoryParent + "\\EquipmentTreeView.xml");

                // The control and indication device categories come first, each in numeric idCat
                // order with items sorted descending by EquipPositNameComparer.
                foreach (string idCat in GetCatIds(doc, "Приборы управления и блоки индикации").OrderBy(x => x.TryGetInt()))
                {
                    resultEquips.AddRange(equipments.Where(x => x.IdCat == idCat).OrderByDescending(x => x, new EquipPositNameComparer()));
                }

                // Next comes every address equipment, ordered by the first number of its position
                // name, then by the first number of LastNumPrefix(true), then by the trailing
                // number; for "1.2.15" the keys are 1, 2 and 15.
                resultEquips.AddRange(equipments.Where(x => x.IsAddress).OrderBy(x => x.FirstPositionName.FirstNum().TryGetInt()).ThenBy(x => x.FirstPositionName.LastNumPrefix(true).FirstNum().TryGetInt()).ThenBy(x => x.FirstPositionName.LastNum()));
                // Except is deferred and re-evaluated each time equipments is enumerated, so each
                // later step skips whatever resultEquips holds at that moment. Except also yields
                // each equal item only once.
                equipments = equipments.Except(resultEquips);
                // The middle blocks follow in turn: non-address fire and security detectors, 12 V
                // and 24 V power supplies, notification, then smoke removal and extinguishing
                // automation.
                foreach (string idCat in GetCatIds(doc, "Извещатели пожарные неадресные").Concat(GetCatIds(doc, "Извещатели охранные неадресные")).OrderBy(x => x.TryGetInt()))
                {
                    resultEquips.AddRange(equipments.Where(x => x.IdCat == idCat).OrderByDescending(x => x, new EquipPositNameComparer()));
                }

                foreach (string idCat in GetCatIds(doc, "Источник питания 12В").Concat(GetCatIds(doc, "Источник питания 24В")).OrderBy(x => x.TryGetInt()))
                {
                    resultEquips.AddRange(equipments.Where(x => x.IdCat == idCat).OrderByDescending(x => x, new EquipPositNameComparer()));
                }

                foreach (string idCat in GetCatIds(doc, "Оповещение").OrderBy(x => x.TryGetInt()))
                {
                    resultEquips.AddRange(equipments.Where(x => x.IdCat == idCat).OrderByDescending(x => x, new EquipPositNameComparer()));
                }

                foreach (string idCat in GetCatIds(doc, "Автоматика дымоудаления").Concat(GetCatIds(doc, "Автоматика пожаротушения")).OrderBy(x => x.TryGetInt()))
                {
                    resultEquips.AddRange(equipments.Where(x => x.IdCat == idCat).OrderByDescending(x => x, new EquipPositNameComparer()));
                }

                // Categories left over after the named blocks come last, in numeric idCat order.
                foreach (string idCat in equipments.Select(x => x.IdCat).Distinct().OrderBy(x => x.TryGetInt()))
                {
                    resultEquips.AddRange(equipments.Where(x => x.IdCat == idCat).OrderByDescending(x => x, new EquipPositNameComparer()));
                }

            }

            return resultEquips;
        }

        /// <summary>
        /// Получение всех idCat определенной категории
        /// </summary>
        /// <param name="equipTree"></param>
        /// <param name="categoryName"></param>
        /// <returns></returns>
        public static List<string> GetCatIds(XDocument equipTree, string categoryName)
        {
            List<string> idCatList = new List<string>();
            foreach (XElement el in equipTree.Elements())
            {
                idCatList.AddRange(RecursyGetCatIds(categoryName, el));
            }

            return idCatList.Distinct().ToList();
        }

        /// <summary>
        /// Once an element's name matches, isFind is passed down, so every descendant's idCat is
        /// collected along with the matching element's own. isFind is passed by value, so siblings
        /// of the match are not affected.
        /// </summary>
        public static List<string> RecursyGetCatIds(string categoryName, XElement curXelem, bool isFind = false)
        {
            List<string> idCatList = new List<string>();
            if (curXelem.Attributes("name").Any() && curXelem.Attribute("name").Value == categoryName)
            {
                isFind = true;
            }
            if (isFind && curXelem.Attributes("idCat").Any())
            {
                var atrVal = curXelem.Attribute("idCat").Value;
                idCatList.Add(atrVal);
            }

            foreach (XElement childEl in curXelem.Elements())
            {
                idCatList.AddRange(RecursyGetCatIds(categoryName, childEl, isFind));
            }

            return idCatList;
        }

    }

}
