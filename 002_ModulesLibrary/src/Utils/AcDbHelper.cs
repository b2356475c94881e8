using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using ModulesLibrary.DWG;
using ModulesLibrary.Interfaces;
using ModulesLibrary.Items;
using ModulesLibrary.Items.Teleport;
using ModulesLibrary.LsItems;
using ModulesLibrary.Names;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;
using Exception = System.Exception;
using LispDataType = Autodesk.AutoCAD.Runtime.LispDataType;

namespace ModulesLibrary.utils
{
    /// <summary>
    /// Работа с объектами чертежей. Объекты программы несут xdata приложения "selvetra": строку
    /// типа (ugo, box, riser, break, unit..., cabinet..., cable..., lead, "area##имя",
    /// "floor##здание##типовая область##номер##высота##маски") и число первой вставки; в базах
    /// проекта объект записан под ключом "хэндл#число первой вставки". Чертеж, который не открыт,
    /// читается в отдельную базу, а после изменения сохраняется обратно в файл.
    /// </summary>
    public static class AcDbHelper
    {
        /// <summary>
        /// Тег атрибута блока УГО с позиционным обозначением.
        /// </summary>
        public const string AttrNamePositName = "POSITNAME";

        private const string AppName = "selvetra";

        /// <summary>
        /// Скопированное оборудование, которое после копирования надо включить в линии, на которые
        /// оно попало (InsertEquipOnLs).
        /// </summary>
        public static List<ObjectId> InsertEquipObjectIds { get; } = new List<ObjectId>();

        /// <summary>
        /// Новые имена телепортов, которые надо перенести в чертеж (UpdateTelepsNames).
        /// </summary>
        public static Dictionary<ObjectId, string> TelepNamesToUpdate { get; } = new Dictionary<ObjectId, string>();

        private static int _timeFirstInsertCounter;

        #region Базы чертежей

        /// <summary>
        /// База чертежа: база открытого документа или, если чертеж не открыт, файл, прочитанный в
        /// отдельную базу. Null, если файла нет или он не читается.
        /// </summary>
        public static Database GetDb(string dwgPath)
        {
            if (string.IsNullOrEmpty(dwgPath))
                return null;

            var doc = GetOpenDocument(dwgPath);
            if (doc != null)
                return doc.Database;

            if (!File.Exists(dwgPath))
                return null;

            var db = new Database(false, true);
            try
            {
                db.ReadDwgFile(dwgPath, FileOpenMode.OpenForReadAndAllShare, true, "");
                db.CloseInput(true);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка чтения чертежа:", dwgPath);
                db.Dispose();
                return null;
            }

            return db;
        }

        /// <summary>
        /// Document of an open drawing; paths are compared whole, without regard to case or to the
        /// kind of separator.
        /// </summary>
        private static Document GetOpenDocument(string dwgPath)
        {
            foreach (Document doc in Application.DocumentManager)
            {
                if (string.Equals(NormalizePath(doc.Name), NormalizePath(dwgPath), StringComparison.OrdinalIgnoreCase))
                    return doc;
            }

            return null;
        }

        private static string NormalizePath(string path)
        {
            return string.IsNullOrEmpty(path) ? string.Empty : Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
        }

        /// <summary>
        /// Runs the action in a transaction on the drawing's database. A written side database is
        /// saved back to its file; a side database is always disposed afterwards.
        /// </summary>
        private static T RunOnDwg<T>(string dwgPath, bool isWrite, Func<Database, Transaction, T> action)
        {
            var db = GetDb(dwgPath);
            if (db == null)
                return default(T);

            var doc = Application.DocumentManager.GetDocument(db);
            try
            {
                var result = RunOnDb(db, isWrite, action);
                if (isWrite && doc == null)
                    db.SaveAs(dwgPath, DwgVersion.Current);
                return result;
            }
            finally
            {
                if (doc == null)
                    db.Dispose();
            }
        }

        private static T RunOnDb<T>(Database db, bool isWrite, Func<Database, Transaction, T> action)
        {
            var doc = Application.DocumentManager.GetDocument(db);
            using (isWrite ? doc?.LockDocument() : null)
            using (var tr = db.TransactionManager.StartTransaction())
            {
                var result = action(db, tr);
                tr.Commit();
                return result;
            }
        }

        /// <summary>
        /// Entity by the handle as stored in the databases ("хэндл#число"); null when the handle is
        /// not valid in this drawing or the entity is of another type.
        /// </summary>
        private static T GetEntity<T>(Transaction tr, Database db, string fullHandle, OpenMode mode, bool isEnableIfErased = false) where T : Entity
        {
            if (string.IsNullOrEmpty(fullHandle) || !fullHandle.IsHandleValid(out ObjectId id, db, isEnableIfErased))
                return null;
            return tr.GetObject(id, mode, isEnableIfErased) as T;
        }

        private static IEnumerable<T> ModelSpace<T>(Database db, Transaction tr) where T : Entity
        {
            var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(db), OpenMode.ForRead);
            foreach (ObjectId id in modelSpace)
            {
                if (tr.GetObject(id, OpenMode.ForRead) is T ent)
                    yield return ent;
            }
        }

        /// <summary>
        /// Type string of a program object (lower case), or empty for any other object.
        /// </summary>
        private static string GetItemType(DBObject obj)
        {
            if (!XData.Get(obj, XDataTypeCode.ProjectInfo, AppName).Trim().Equals(AppName, StringComparison.OrdinalIgnoreCase))
                return string.Empty;
            return XData.Get(obj, XDataTypeCode.SomeXdata).Trim().ToLower();
        }

        /// <summary>
        /// Key of the object in the project databases: its handle and its first-insert number.
        /// </summary>
        private static string GetFullHandle(DBObject obj)
        {
            return obj.Handle + "#" + XData.Get(obj, XDataTypeCode.TimeFirstInsert);
        }

        #endregion

        #region Блоки и атрибуты

        public static Point3d BlockInsertionPoint(string handle, string dwgPath)
        {
            return RunOnDwg(dwgPath, false, (db, tr) => GetEntity<BlockReference>(tr, db, handle, OpenMode.ForRead)?.Position ?? new Point3d());
        }

        /// <summary>
        /// Имена блоков УГО по ключам объектов; ключи сгруппированы по id чертежа, каждый чертеж
        /// (из dwgInfos) читается один раз. Блоки, которых нет на чертеже, в ответ не попадают.
        /// </summary>
        public static Dictionary<string, string> GetBlocksUgoName(Dictionary<string, List<string>> dwgHandles, List<DwgInfo> dwgInfos)
        {
            var result = new Dictionary<string, string>();
            foreach (var dwgHandle in dwgHandles)
            {
                var dwgInfo = dwgInfos.FirstOrDefault(x => x.Id == dwgHandle.Key);
                if (dwgInfo == null)
                    continue;
                RunOnDwg(dwgInfo.Path, false, (db, tr) =>
                {
                    foreach (var handle in dwgHandle.Value)
                    {
                        var block = GetEntity<BlockReference>(tr, db, handle, OpenMode.ForRead);
                        if (block != null)
                            result[handle] = block.Name;
                    }

                    return true;
                });
            }

            return result;
        }

        public static void SetBlockAttr(string handle, string attrName, string value, string dwgPath)
        {
            SetBlocksAttr(attrName, dwgPath, new Dictionary<string, string> { { handle, value } });
        }

        /// <summary>
        /// Sets the attribute with the tag attrName (any case) of each block, keyed by handle, in
        /// one drawing. Blocks that are not found are skipped.
        /// </summary>
        public static void SetBlocksAttr(string attrName, string dwgPath, Dictionary<string, string> handleValues)
        {
            if (!handleValues.Any())
                return;

            RunOnDwg(dwgPath, true, (db, tr) =>
            {
                foreach (var handleValue in handleValues)
                {
                    var blockRef = GetEntity<BlockReference>(tr, db, handleValue.Key, OpenMode.ForRead);
                    if (blockRef != null)
                        SetAttr(tr, blockRef, attrName, handleValue.Value);
                }

                return true;
            });
        }

        private static void SetAttr(Transaction tr, BlockReference blockRef, string attrName, string value)
        {
            foreach (ObjectId attId in blockRef.AttributeCollection)
            {
                var attr = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                if (attr.Tag.Equals(attrName, StringComparison.OrdinalIgnoreCase) && attr.TextString != value)
                {
                    attr.UpgradeOpen();
                    attr.TextString = value;
                }
            }
        }

        /// <summary>
        /// Erases a block of the current drawing.
        /// </summary>
        public static void EraseBlock(string handle)
        {
            RunOnDb(HostApplicationServices.WorkingDatabase, true, (db, tr) =>
            {
                GetEntity<BlockReference>(tr, db, handle, OpenMode.ForWrite)?.Erase();
                return true;
            });
        }

        /// <summary>
        /// Переносит в чертеж новые имена телепортов из TelepNamesToUpdate (атрибут позиции у
        /// блоков) и очищает очередь. С isReturnToLisp возвращает список пар (объект имя) для
        /// LISP-части, которая обновляет подписи; иначе null.
        /// </summary>
        public static ResultBuffer UpdateTelepsNames(bool isReturnToLisp)
        {
            var result = new ResultBuffer();
            result.Add(new TypedValue((int)LispDataType.ListBegin));
            foreach (var dbTelepNames in TelepNamesToUpdate.Where(x => x.Key.IsValid && !x.Key.IsErased).GroupBy(x => x.Key.Database))
            {
                RunOnDb(dbTelepNames.Key, true, (db, tr) =>
                {
                    foreach (var telepName in dbTelepNames)
                    {
                        if (tr.GetObject(telepName.Key, OpenMode.ForRead) is BlockReference blockRef)
                            SetAttr(tr, blockRef, AttrNamePositName, telepName.Value);

                        result.Add(new TypedValue((int)LispDataType.ListBegin));
                        result.Add(new TypedValue((int)LispDataType.ObjectId, telepName.Key));
                        result.Add(new TypedValue((int)LispDataType.Text, telepName.Value));
                        result.Add(new TypedValue((int)LispDataType.ListEnd));
                    }

                    return true;
                });
            }

            result.Add(new TypedValue((int)LispDataType.ListEnd));
            TelepNamesToUpdate.Clear();
            return isReturnToLisp ? result : null;
        }

        #endregion

        #region Линии и полилинии

        /// <summary>
        /// Отрезок линии кабеля; null, если линии нет (или она удалена, а isEnableIfErased не
        /// задан).
        /// </summary>
        public static LineSegment3d GetLineByHandle(string handle, string dwgPath, bool isEnableIfErased = true)
        {
            return RunOnDwg(dwgPath, false, (db, tr) =>
            {
                var line = GetEntity<Line>(tr, db, handle, OpenMode.ForRead, isEnableIfErased);
                return line == null ? null : new LineSegment3d(line.StartPoint, line.EndPoint);
            });
        }

        /// <summary>
        /// Binds every segment to its drawing line, reading each drawing once; a segment whose line
        /// is not found gets a null line.
        /// </summary>
        public static void InitLines(IEnumerable<LsSegment> segments)
        {
            foreach (var dwgSegments in segments.GroupBy(x => x.DwgId).ToList())
            {
                dwgSegments.ToList().ForEach(x => x._line = null);
                RunOnDwg(DwgHelper.GetDwgPathById(dwgSegments.Key), false, (db, tr) =>
                {
                    foreach (var segment in dwgSegments)
                    {
                        var line = GetEntity<Line>(tr, db, segment.Handle, OpenMode.ForRead, segment.IsEnableLineIfErased);
                        segment._line = line == null ? null : new LineSegment3d(line.StartPoint, line.EndPoint);
                    }

                    return true;
                });
            }
        }

        /// <summary>
        /// Сегменты линий связи чертежа, у которых конец линии лежит в точке. Без filterSegments
        /// берутся все сегменты этого чертежа из базы.
        /// </summary>
        public static List<LsSegment> GetLsSegmentInPoint(string dwgId, Point3d point, List<LsSegment> filterSegments = null)
        {
            var segments = filterSegments ?? GetDwgSegments(dwgId);
            return segments.Where(x => x.DwgId == dwgId && x.Line != null &&
                                       (x.Line.StartPoint.IsToleranEqualTo(point) || x.Line.EndPoint.IsToleranEqualTo(point)))
                .ToList();
        }

        /// <summary>
        /// Ключи сегментов кабелей чертежа (по id), проходящих через точку.
        /// </summary>
        public static List<string> GetLsSegmentHandlesInPoint(string dwgId, Point3d point)
        {
            return GetLsSegmentInPoint(dwgId, point).Select(x => x.Handle).ToList();
        }

        private static List<LsSegment> GetDwgSegments(string dwgId)
        {
            return GenXmlHelper.GetLsList(null, true, true, null, new List<string> { dwgId })
                .SelectMany(x => x.Segments).Where(x => x.DwgId == dwgId).ToList();
        }

        /// <summary>
        /// Сегменты, линии которых пересекают полилинию (рамку) или касаются ее, и точки
        /// пересечения (без повторов).
        /// </summary>
        public static List<LsSegment> GetAllLinesAndPointsIntersectPolyline(string dwgId, string handle, out List<Point3d> points, List<LsSegment> filterSegments = null)
        {
            points = new List<Point3d>();
            var result = new List<LsSegment>();
            var border = GetPolylineSides(DwgHelper.GetDwgPathById(dwgId), handle, false);
            if (!border.Any())
                return result;

            var segments = filterSegments ?? GetDwgSegments(dwgId);
            foreach (var segment in segments.Where(x => x.DwgId == dwgId && x.Line != null))
            {
                var isCrossing = false;
                foreach (var side in border)
                {
                    var point = Intersect(segment.Line, side);
                    if (point == null)
                        continue;
                    isCrossing = true;
                    if (!points.Any(x => x.IsToleranEqualTo(point.Value)))
                        points.Add(point.Value);
                }

                if (isCrossing)
                    result.Add(segment);
            }

            return result;
        }

        public static bool IsPointOnPolyline(string dwgPath, string handle, Point3d point)
        {
            return GetPolylineSides(dwgPath, handle, false).Any(x => x.IsPointOnLine(point));
        }

        /// <summary>
        /// Лежит ли точка (по X и Y) внутри замкнутого контура полилинии или на нем.
        /// </summary>
        public static bool IsPointInPolygone(string dwgPath, string handle, Point3d point)
        {
            return IsPointInOutline(GetPolylineSides(dwgPath, handle, true), point);
        }

        private static bool IsPointInOutline(List<LineSegment3d> sides, Point3d point)
        {
            if (sides.Count < 3)
                return false;
            if (sides.Any(x => x.IsPointOnLine(new Point3d(point.X, point.Y, x.StartPoint.Z))))
                return true;

            // Even-odd rule: a ray to the right of the point crosses the outline an odd number of
            // times when the point is inside.
            var isInside = false;
            foreach (var side in sides)
            {
                Point3d a = side.StartPoint, b = side.EndPoint;
                if ((a.Y > point.Y) != (b.Y > point.Y) &&
                    point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    isInside = !isInside;
            }

            return isInside;
        }

        /// <summary>
        /// Sides of a polyline as segments; with isClose the outline is closed even when the
        /// polyline is not.
        /// </summary>
        private static List<LineSegment3d> GetPolylineSides(string dwgPath, string handle, bool isClose)
        {
            return RunOnDwg(dwgPath, false, (db, tr) => GetPolylineSides(db, tr, handle, isClose)) ?? new List<LineSegment3d>();
        }

        private static List<LineSegment3d> GetPolylineSides(Database db, Transaction tr, string handle, bool isClose)
        {
            var sides = new List<LineSegment3d>();
            var pline = GetEntity<Polyline>(tr, db, handle, OpenMode.ForRead);
            if (pline == null)
                return sides;
            var vertices = Enumerable.Range(0, pline.NumberOfVertices).Select(pline.GetPoint3dAt).ToList();
            if ((isClose || pline.Closed) && vertices.Count > 2 && !vertices.First().IsToleranEqualTo(vertices.Last()))
                vertices.Add(vertices.First());

            for (int i = 1; i < vertices.Count; i++)
                sides.Add(new LineSegment3d(vertices[i - 1], vertices[i]));
            return sides;
        }

        /// <summary>
        /// Point where the two segments cross in plan (X, Y), taken on the first one; null when
        /// they do not meet or are parallel.
        /// </summary>
        private static Point3d? Intersect(LineSegment3d first, LineSegment3d second)
        {
            Point3d p = first.StartPoint, q = second.StartPoint;
            double rX = first.EndPoint.X - p.X, rY = first.EndPoint.Y - p.Y;
            double sX = second.EndPoint.X - q.X, sY = second.EndPoint.Y - q.Y;
            double denominator = rX * sY - rY * sX;
            if (MyExtensions.IsZero(denominator))
                return null;

            double t = ((q.X - p.X) * sY - (q.Y - p.Y) * sX) / denominator;
            double u = ((q.X - p.X) * rY - (q.Y - p.Y) * rX) / denominator;
            double tolT = 0.0002 / Math.Max(first.Length, 0.0002), tolU = 0.0002 / Math.Max(second.Length, 0.0002);
            if (t < -tolT || t > 1 + tolT || u < -tolU || u > 1 + tolU)
                return null;

            t = Math.Min(1, Math.Max(0, t));
            return new Point3d(p.X + t * rX, p.Y + t * rY, p.Z + t * (first.EndPoint.Z - p.Z));
        }

        /// <summary>
        /// Erases a polyline (a border) of the given drawing.
        /// </summary>
        public static void ErasePolyline(string handle, string dwgPath)
        {
            RunOnDwg(dwgPath, true, (db, tr) =>
            {
                GetEntity<Polyline>(tr, db, handle, OpenMode.ForWrite)?.Erase();
                return true;
            });
        }

        /// <summary>
        /// Обнуляет высоту (Z) у объектов текущего чертежа из GlobalNames.HandlesToFlattenZ
        /// (скопированные объекты) и очищает список.
        /// </summary>
        public static void FlattenZToObjects()
        {
            var handles = GlobalNames.HandlesToFlattenZ.ToList();
            GlobalNames.HandlesToFlattenZ.Clear();
            RunOnDb(HostApplicationServices.WorkingDatabase, true, (db, tr) =>
            {
                foreach (var handle in handles)
                {
                    var ent = GetEntity<Entity>(tr, db, handle, OpenMode.ForWrite);
                    if (ent is Line line)
                    {
                        line.StartPoint = new Point3d(line.StartPoint.X, line.StartPoint.Y, 0);
                        line.EndPoint = new Point3d(line.EndPoint.X, line.EndPoint.Y, 0);
                    }
                    else if (ent is BlockReference blockRef)
                        blockRef.Position = new Point3d(blockRef.Position.X, blockRef.Position.Y, 0);
                    else if (ent is Polyline pline)
                        pline.Elevation = 0;
                }

                return true;
            });
        }

        /// <summary>
        /// Обновляет выноски текущего чертежа, указывающие на измененные линии: текст выноски -
        /// пользовательские имена линий связи в точке выноски; выноска, под которой не осталось
        /// кабеля, удаляется.
        /// </summary>
        public static void UpdateOrDeleteMLeaders(IEnumerable<LineSegment3d> lines)
        {
            var changedLines = lines.Where(x => x != null).ToList();
            if (!changedLines.Any())
                return;

            var dwgId = DwgHelper.GetDwgId();
            var segments = GetDwgSegments(dwgId);
            RunOnDb(HostApplicationServices.WorkingDatabase, true, (db, tr) =>
            {
                foreach (var leader in ModelSpace<MLeader>(db, tr).ToList())
                {
                    if (GetItemType(leader) != ItemTypes.Lead)
                        continue;
                    var lineIndexes = leader.GetLeaderLineIndexes();
                    if (lineIndexes.Count == 0)
                        continue;
                    var point = leader.GetFirstVertex((int)lineIndexes[0]);
                    if (!changedLines.Any(x => x.IsPointOnLine(point)))
                        continue;

                    var userLsNames = segments.Where(x => x.Line != null && x.Line.IsPointOnLine(point))
                        .SortByTypeAndSystemLsNum().Select(x => x.UserLsName).Distinct().ToList();
                    leader.UpgradeOpen();
                    if (userLsNames.Any())
                    {
                        var mText = leader.MText;
                        mText.Contents = string.Join(", ", userLsNames);
                        leader.MText = mText;
                    }
                    else
                        leader.Erase();
                }

                return true;
            });
        }

        #endregion

        #region Области, этажи, телепорты

        /// <summary>
        /// Области (Area) или этажи (Floor) чертежа: полилинии программы с типом itemType; с
        /// непустым areaName - только с этим именем (у этажа - имя здания).
        /// </summary>
        public static List<BaseItemDwg> GetDwgAreas(string dwgPath, string itemType, string areaName = "")
        {
            var dwgId = DwgHelper.GetDwgId(dwgPath);
            return RunOnDwg(dwgPath, false, (db, tr) => GetDwgAreas(db, tr, dwgPath, dwgId, itemType, areaName)) ?? new List<BaseItemDwg>();
        }

        private static List<BaseItemDwg> GetDwgAreas(Database db, Transaction tr, string dwgPath, string dwgId, string itemType, string areaName)
        {
            var areas = new List<BaseItemDwg>();
            foreach (var pline in ModelSpace<Polyline>(db, tr))
            {
                var param = GetItemType(pline).Split(new[] { "##" }, StringSplitOptions.None);
                if (param[0] != itemType.ToLower())
                    continue;
                // The type string is stored lower-cased, so names are taken from the original.
                param = XData.Get(pline, XDataTypeCode.SomeXdata).Trim().Split(new[] { "##" }, StringSplitOptions.None);
                string Param(int i) => param.Length > i ? param[i] : string.Empty;
                if (!string.IsNullOrEmpty(areaName) && Param(1) != areaName)
                    continue;

                if (itemType == ItemTypes.Area && param.Length >= 2)
                    areas.Add(new Area(param[1], dwgPath, pline.Handle.ToString()));
                else if (itemType == ItemTypes.Floor && param.Length >= 5 && int.TryParse(param[3], out var floorNum) &&
                         double.TryParse(param[4], NumberStyles.Any, CultureInfo.InvariantCulture, out var height))
                    areas.Add(new Floor(floorNum, height, param[1], param[2], dwgId, pline.Handle.ToString(),
                        Param(5), Param(6), Param(7), Param(8)));
            }

            return areas;
        }

        /// <summary>
        /// Удаляет область или этаж (itemType) чертежа: полилинию этого типа, если она еще не
        /// удалена (isErased - уже удалена пользователем). У этажа записью служит место установки
        /// (location "здание#типовая область#номер") оборудования этого чертежа на нем: оно
        /// снимается, и оборудование оказывается вне рамок этажей.
        /// </summary>
        public static void EraseArea(string handle, string dwgPath, string itemType = "area", bool isErased = false)
        {
            var param = RunOnDwg(dwgPath, !isErased, (db, tr) =>
            {
                var pline = GetEntity<Polyline>(tr, db, handle, isErased ? OpenMode.ForRead : OpenMode.ForWrite, isErased);
                if (pline == null || GetItemType(pline).Split(new[] { "##" }, StringSplitOptions.None)[0] != itemType.ToLower())
                    return null;
                if (!isErased)
                    pline.Erase();
                return XData.Get(pline, XDataTypeCode.SomeXdata).Trim().Split(new[] { "##" }, StringSplitOptions.None);
            });
            if (param == null || itemType != ItemTypes.Floor || param.Length < 4)
                return;

            var location = new BuildingLocation(param[1], param[2], int.TryParse(param[3], out var num) ? num : 0).ToString();
            var handles = GenXmlHelper.GetAttrListTagByKeyPairs(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment",
                new List<KeyValuePair<string, string>>
                {
                    new KeyValuePair<string, string>("dwgId", DwgHelper.GetDwgId(dwgPath)),
                    new KeyValuePair<string, string>("location", location)
                }, "handle");
            if (handles.Any())
                GenXmlHelper.AddAttrsByKey(GlobalNames.EquipDbFilePath, handles.Distinct().ToDictionary(x => x, x => string.Empty),
                    "handle", "location", "EquipmentList", "Equipment", true);
        }

        /// <summary>
        /// Переименовывает область чертежа: имя - вторая часть строки xdata "area##имя".
        /// </summary>
        public static void RenameArea(string dwgPath, string handle, string newName)
        {
            RunOnDwg(dwgPath, true, (db, tr) =>
            {
                var pline = GetEntity<Polyline>(tr, db, handle, OpenMode.ForWrite);
                var items = pline?.GetXDataForApplication(AppName)?.AsArray();
                if (items == null)
                    return false;
                for (var i = 0; i < items.Length; i++)
                {
                    if (items[i].TypeCode != (int)XDataTypeCode.SomeXdata)
                        continue;
                    var param = items[i].Value.ToString().Split(new[] { "##" }, StringSplitOptions.None);
                    if (param.Length < 2)
                        continue;
                    param[1] = newName;
                    items[i] = new TypedValue(items[i].TypeCode, string.Join("##", param));
                }

                pline.XData = new ResultBuffer(items);
                return true;
            });
        }

        /// <summary>
        /// Кабели (линии) и оборудование (блоки УГО), лежащие в контуре этажа, ключами баз
        /// проекта; чертеж ищется среди открытых по имени файла.
        /// </summary>
        public static void GetFloorCabEquipHandles(string floorHandle, out List<string> cabHandles, out List<string> equipHandles, string dwgName)
        {
            var cabs = new List<string>();
            var equips = new List<string>();
            var doc = Application.DocumentManager.Cast<Document>()
                .FirstOrDefault(x => Path.GetFileName(x.Name).Equals(dwgName, StringComparison.OrdinalIgnoreCase));
            var dwgPath = doc?.Name ?? Path.Combine(GlobalNames.ProjectDwgDirectoryPath, dwgName);
            var cabEnds = new Dictionary<string, Point3d[]>();
            var equipPoints = new Dictionary<string, Point3d>();
            // The outline and the objects are read in one pass over the drawing.
            var outline = RunOnDwg(dwgPath, false, (db, tr) =>
            {
                var sides = GetPolylineSides(db, tr, floorHandle, true);
                if (sides.Count < 3)
                    return sides;
                foreach (var ent in ModelSpace<Entity>(db, tr))
                {
                    var itemType = GetItemType(ent);
                    if (ent is Line line && itemType.StartsWith("cable"))
                        cabEnds[GetFullHandle(line)] = new[] { line.StartPoint, line.EndPoint };
                    else if (ent is BlockReference blockRef && itemType == "ugo")
                        equipPoints[GetFullHandle(blockRef)] = blockRef.Position;
                }

                return sides;
            }) ?? new List<LineSegment3d>();
            if (outline.Count >= 3)
            {
                cabs.AddRange(cabEnds.Where(x => x.Value.All(pt => IsPointInOutline(outline, pt))).Select(x => x.Key));
                equips.AddRange(equipPoints.Where(x => IsPointInOutline(outline, x.Value)).Select(x => x.Key));
            }

            cabHandles = cabs;
            equipHandles = equips;
        }

        /// <summary>
        /// Узлы и сборные шкафы чертежа, не являющиеся рамками (нетиповые области), с
        /// расположением по этажу, в контуре которого они стоят.
        /// </summary>
        public static List<Teleport> GetDwgNoTypicalTeleps(string dwgPath)
        {
            // The floors and their outlines are read in one pass over the drawing.
            var dwgId = DwgHelper.GetDwgId(dwgPath);
            var floors = RunOnDwg(dwgPath, false, (db, tr) => GetDwgAreas(db, tr, dwgPath, dwgId, ItemTypes.Floor, "").OfType<Floor>()
                .Select(x => new KeyValuePair<Floor, List<LineSegment3d>>(x, GetPolylineSides(db, tr, x.Handle, true))).ToList())
                ?? new List<KeyValuePair<Floor, List<LineSegment3d>>>();
            var teleps = GenFittingHelper.GetAllTeleports(new List<string> { dwgId })
                .OfType<AreaTeleport>().Where(x => !x.IsBorder).OfType<Teleport>().ToList();
            foreach (var telep in teleps)
            {
                var floor = floors.FirstOrDefault(x => IsPointInOutline(x.Value, telep.InsertPoint)).Key;
                if (floor != null)
                    telep.Location = new BuildingLocation(floor.Location);
            }

            return teleps;
        }

        /// <summary>
        /// Точки вставки устройств текущего чертежа, подключенных к линии связи, которой
        /// принадлежит кабель с этим хэндлом; пусто, если кабеля нет в базе линий.
        /// </summary>
        public static List<Point3d> GetEquipInsertPoints(string lsHandle)
        {
            var segment = GenXmlHelper.GetLsSegmByCableHandle(GlobalNames.LsDbFilePath, lsHandle);
            if (segment == null)
                return new List<Point3d>();
            var dwgId = DwgHelper.GetDwgId("");
            return GenXmlHelper.GetEquipmentByLsName(segment.LsName).Where(x => x.DwgId == dwgId).Select(x => x.InsertPoint).ToList();
        }

        /// <summary>
        /// Точки вставки телепортов (стояков, разрывов, узлов, шкафов) текущего чертежа.
        /// </summary>
        public static List<Point3d> GetTelepInsertPoints()
        {
            return GenFittingHelper.GetAllTeleports(new List<string> { DwgHelper.GetDwgId("") }).Select(x => x.InsertPoint).ToList();
        }

        /// <summary>
        /// Точки вставки коробок текущего чертежа.
        /// </summary>
        public static List<Point3d> GetBoxInsertPoints()
        {
            return GenXmlHelper.GetBoxPositionInfos(GlobalNames.FittingsDbFilePath, DwgHelper.GetDwgId("")).Select(x => x.InsertPoint).ToList();
        }

        #endregion

        #region Документы

        /// <summary>
        /// COM-документ хоста (AcadDocument) для SendCommand.
        /// </summary>
        public static dynamic GetMyAcadDocument(Document doc)
        {
            return doc?.GetAcadDocument();
        }

        /// <summary>
        /// Очищает историю отмен хоста: UNDO Control None, затем UNDO All.
        /// </summary>
        public static void ClearAcadUndoStack()
        {
            Application.DocumentManager.MdiActiveDocument?.SendStringToExecute("_.UNDO _C _N _.UNDO _ALL ", false, false, false);
        }

        /// <summary>
        /// Открывает чертежи, которые еще не открыты, и возвращает активным прежний документ.
        /// False, если какой-то чертеж не найден или не открылся.
        /// </summary>
        public static bool OpenAllDwg(List<string> dwgPaths, bool isReadOnly)
        {
            var docs = Application.DocumentManager;
            var activeDoc = docs.MdiActiveDocument;
            try
            {
                foreach (var dwgPath in dwgPaths.Distinct())
                {
                    if (GetOpenDocument(dwgPath) != null)
                        continue;
                    if (!File.Exists(dwgPath))
                    {
                        Logger.Error("Не найден чертеж проекта " + dwgPath);
                        return false;
                    }

                    docs.Open(dwgPath, isReadOnly);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Ошибка открытия чертежей проекта:");
                return false;
            }
            finally
            {
                if (activeDoc != null && docs.MdiActiveDocument != activeDoc)
                    docs.MdiActiveDocument = activeDoc;
            }

            return true;
        }

        /// <summary>
        /// Запоминает чертежи (кроме текущего), которые надо регенерировать, когда они станут
        /// текущими (GlobalNames.DwgIdsToRegen).
        /// </summary>
        public static void SubscribeToRegenDwgs(IEnumerable<string> dwgIds)
        {
            var curDwgId = DwgHelper.GetDwgId();
            foreach (var dwgId in dwgIds)
            {
                if (dwgId != curDwgId && !GlobalNames.DwgIdsToRegen.Contains(dwgId))
                    GlobalNames.DwgIdsToRegen.Add(dwgId);
            }
        }

        #endregion

        #region Удаление и копирование

        /// <summary>
        /// Обработчик удаления объекта программы: ключ объекта попадает в список удаленных
        /// кабелей, оборудования или фитингов (GlobalNames.Erase*), при отмене удаления - убирается
        /// из него.
        /// </summary>
        public static void EntOnErased(object sender, ObjectErasedEventArgs e)
        {
            var itemType = GetItemType(e.DBObject);
            List<string> eraseList;
            if (itemType.StartsWith("cable"))
                eraseList = GlobalNames.EraseSegmentHandles;
            else if (itemType == "ugo" || itemType.StartsWith(ItemTypes.Cabinet))
                eraseList = GlobalNames.EraseEquipHandles;
            else if (itemType == ItemTypes.Box || itemType == ItemTypes.Break || itemType.StartsWith(ItemTypes.Riser) || itemType.StartsWith(ItemTypes.Unit))
                eraseList = GlobalNames.EraseFittingHandles;
            else
                return;

            var fullHandle = GetFullHandle(e.DBObject);
            if (!e.Erased)
                eraseList.Remove(fullHandle);
            else if (!eraseList.Contains(fullHandle))
                eraseList.Add(fullHandle);
        }

        /// <summary>
        /// Удаляет из чертежа (по умолчанию текущего) объекты программы, которых нет в базах
        /// проекта (например, после неудачного копирования).
        /// </summary>
        public static void EraseBadObjDwg(Database db = null)
        {
            db = db ?? HostApplicationServices.WorkingDatabase;
            var dbKeys = new HashSet<string>(
                GenXmlHelper.GetAttrListTag(GlobalNames.EquipDbFilePath, "EquipmentList", "Equipment", "handle")
                    .Concat(GenXmlHelper.GetAttrListTag(GlobalNames.FittingsDbFilePath, "EquipmentList", "Equipment", "handle"))
                    .Concat(GenXmlHelper.GetAttrListTag(GlobalNames.LsDbFilePath, "CommunicLines", "CableSegment", "handle")));

            RunOnDb(db, true, (d, tr) =>
            {
                foreach (var ent in ModelSpace<Entity>(d, tr).ToList())
                {
                    var itemType = GetItemType(ent);
                    var isDbItem = itemType == "ugo" || itemType == ItemTypes.Box || itemType == ItemTypes.Break ||
                                   itemType.StartsWith("cable") || itemType.StartsWith(ItemTypes.Riser) ||
                                   itemType.StartsWith(ItemTypes.Unit) || itemType.StartsWith(ItemTypes.Cabinet);
                    if (isDbItem && !dbKeys.Contains(GetFullHandle(ent)))
                    {
                        ent.UpgradeOpen();
                        ent.Erase();
                    }
                }

                return true;
            });
        }

        /// <summary>
        /// Скопированное оборудование из InsertEquipObjectIds, вставленное на середину кабеля,
        /// включается в линию: кабель делится в точке вставки на два сегмента (в чертеже и в базе),
        /// а линия занимает свободный порт устройства, поддерживающий ее тип.
        /// </summary>
        public static void InsertEquipOnLs()
        {
            var equipIds = InsertEquipObjectIds.Where(x => x.IsValid && !x.IsErased).ToList();
            InsertEquipObjectIds.Clear();
            if (!equipIds.Any())
                return;

            var db = HostApplicationServices.WorkingDatabase;
            foreach (var equipId in equipIds)
            {
                string equipHandle = null;
                var splitCables = new List<KeyValuePair<string, string>>();
                RunOnDb(db, true, (d, tr) =>
                {
                    var blockRef = (BlockReference)tr.GetObject(equipId, OpenMode.ForRead);
                    equipHandle = GetFullHandle(blockRef);
                    var point = blockRef.Position;
                    var modelSpace = (BlockTableRecord)tr.GetObject(SymbolUtilityServices.GetBlockModelSpaceId(d), OpenMode.ForWrite);
                    foreach (var line in ModelSpace<Line>(d, tr).ToList())
                    {
                        var segment = new LineSegment3d(line.StartPoint, line.EndPoint);
                        if (!GetItemType(line).StartsWith("cable") || !segment.IsPointOnLine(point) ||
                            segment.StartPoint.IsToleranEqualTo(point) || segment.EndPoint.IsToleranEqualTo(point))
                            continue;

                        var newLine = (Line)line.Clone();
                        newLine.StartPoint = point;
                        line.UpgradeOpen();
                        line.EndPoint = point;
                        modelSpace.AppendEntity(newLine);
                        tr.AddNewlyCreatedDBObject(newLine, true);
                        var items = newLine.XData.AsArray();
                        for (int i = 0; i < items.Length; i++)
                        {
                            if (items[i].TypeCode == (int)XDataTypeCode.TimeFirstInsert)
                                items[i] = new TypedValue(items[i].TypeCode, NewTimeFirstInsert());
                        }

                        newLine.XData = new ResultBuffer(items);
                        splitCables.Add(new KeyValuePair<string, string>(GetFullHandle(line), GetFullHandle(newLine)));
                    }

                    return true;
                });

                if (!splitCables.Any())
                    continue;

                var equip = GenXmlHelper.GetItemByHandle(equipHandle, GlobalNames.EquipDbFilePath) as IPortConnectible;
                var portLsInfo = new Dictionary<string, string>();
                foreach (var splitCable in splitCables)
                {
                    var segment = GenXmlHelper.GetLsSegmByCableHandle(GlobalNames.LsDbFilePath, splitCable.Key);
                    if (segment == null)
                        continue;
                    GenXmlHelper.SplitCable(GlobalNames.LsDbFilePath, segment.LsName, splitCable.Key,
                        new List<string> { splitCable.Key, splitCable.Value });
                    var port = equip?.GetPorts().FirstOrDefault(x => x.IsFree && x.SupportedLsTypes.Contains(segment.LsType) && !portLsInfo.ContainsKey(x.Name));
                    if (port != null)
                        portLsInfo.Add(port.Name, segment.LsName);
                }

                if (portLsInfo.Any())
                    equip.SetLsOnPort(portLsInfo);
            }
        }

        /// <summary>
        /// Удаляет из текущего чертежа объекты по ключам баз ("хэндл#число"), разделенным "||".
        /// </summary>
        public static void EraseByHandles(string handles)
        {
            RunOnDb(HostApplicationServices.WorkingDatabase, true, (db, tr) =>
            {
                foreach (var handle in handles.Split(new[] { "||" }, StringSplitOptions.RemoveEmptyEntries))
                    GetEntity<Entity>(tr, db, handle, OpenMode.ForWrite)?.Erase();
                return true;
            });
        }

        /// <summary>
        /// Удаляет отрезки кабелей нулевой длины (начало совпадает с концом) в чертеже проекта с
        /// этим id или, при пустом id, во всех чертежах проекта, а с ними их сегменты в базе линий.
        /// </summary>
        public static void EraseZeroLengthLineInProject(string dwgId)
        {
            var erased = new List<string>();
            foreach (var dwg in DwgHelper.GetProjectDwgsInfo(dwgId == string.Empty ? null : new List<string> { dwgId }))
            {
                erased.AddRange(RunOnDwg(dwg.Path, true, (db, tr) =>
                {
                    var handles = new List<string>();
                    foreach (var line in ModelSpace<Line>(db, tr).ToList())
                    {
                        if (!GetItemType(line).StartsWith("cable") || !line.StartPoint.IsToleranEqualTo(line.EndPoint))
                            continue;
                        handles.Add(GetFullHandle(line));
                        line.UpgradeOpen();
                        line.Erase();
                    }

                    return handles;
                }) ?? new List<string>());
            }

            if (erased.Any())
                GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.LsDbFilePath, "handle", erased, "CommunicLines", "CommunicLine", true);
        }

        /// <summary>
        /// Удаляет из баз проекта записи объектов чертежей (по id), которых в чертеже нет:
        /// оборудование, фитинги и сегменты кабелей.
        /// </summary>
        public static void EraseBadObjDb(List<string> dwgIds)
        {
            foreach (var dwg in DwgHelper.GetProjectDwgsInfo(dwgIds))
            {
                var present = RunOnDwg(dwg.Path, false, (db, tr) => new HashSet<string>(
                    ModelSpace<Entity>(db, tr).Where(x => GetItemType(x) != string.Empty).Select(GetFullHandle)));
                if (present == null)
                    continue;

                foreach (var dbPath in new[] { GlobalNames.EquipDbFilePath, GlobalNames.FittingsDbFilePath })
                {
                    var bad = GenXmlHelper.GetAttrListTagByKey(dbPath, "EquipmentList", "Equipment",
                        new KeyValuePair<string, string>("dwgId", dwg.Id), "handle").Where(x => !present.Contains(x)).ToList();
                    if (bad.Any())
                        GenXmlHelper.RemoveAllXelementsFromXmlByKey(dbPath, "handle", bad);
                }

                var badSegments = GenXmlHelper.GetLsList(null, true, false, null, new List<string> { dwg.Id })
                    .SelectMany(x => x.Segments).Where(x => x.DwgId == dwg.Id && !present.Contains(x.Handle))
                    .Select(x => x.Handle).ToList();
                if (badSegments.Any())
                    GenXmlHelper.RemoveAllXelementsFromXmlByKey(GlobalNames.LsDbFilePath, "handle", badSegments, "CommunicLines", "CommunicLine", true);
            }
        }

        /// <summary>
        /// A fresh first-insert number for an object made by splitting; unique within the session.
        /// </summary>
        private static int NewTimeFirstInsert()
        {
            return (int)(DateTime.Now.Ticks / TimeSpan.TicksPerSecond % 10000000) * 100 + _timeFirstInsertCounter++ % 100;
        }

        #endregion
    }
}
