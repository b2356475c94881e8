/*
 * Reads and writes AutoCAD extended data on drawing objects. Get scans every xdata item on an
 * object for a type code, without regard to application. Set opens the object for write in its own
 * transaction on the working database, rewrites the matching items of the "selvetra" application,
 * and commits.
 */
namespace ModulesLibrary.utils
{
    using System;
    using Autodesk.AutoCAD.ApplicationServices;
    using Autodesk.AutoCAD.DatabaseServices;
    using Autodesk.AutoCAD.Geometry;

    public static class XData
    {
        /// <summary>
        /// With no expectedValue, returns the value of the first item with the type code. Otherwise
        /// it keeps scanning for an equal value, and if none is found it returns the last item with
        /// that code. For items "a", "b" with expected "c", the result is "b". It returns empty
        /// when there is no xdata or no item with the code.
        /// </summary>
        public static string Get(DBObject obj, XDataTypeCode typeCode, string expectedValue = "")
        {
            string result = string.Empty;

            // Disposes the buffer that XData returns once scanning ends.
            using (ResultBuffer resultBuffer = obj.XData)
            {
                if (resultBuffer != null)
                {
                    var itemsEnumerator = resultBuffer.GetEnumerator();

                    while (itemsEnumerator.MoveNext())
                    {
                        var item = itemsEnumerator.Current;
                        if (((XDataTypeCode)item.TypeCode == typeCode))
                        {
                            result = item.Value.ToString();
                            if (expectedValue == string.Empty || result == expectedValue)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Replaces the value of every item of the given type code with newValue, only in the
        /// "selvetra" application's xdata. If that application has no xdata, nothing changes, but
        /// the transaction is still committed.
        /// </summary>
        public static void Set(ObjectId objectId, XDataTypeCode typeCode, int newValue)
        {
            using (var trans = HostApplicationServices.WorkingDatabase.TransactionManager.StartTransaction())
            {
                try
                {
                    DBObject dbObject = trans.GetObject(objectId, OpenMode.ForWrite);

                    // The object must be an Entity; otherwise the cast throws and the catch below
                    // aborts.
                    Entity ent = (Entity)trans.GetObject(dbObject.ObjectId, OpenMode.ForWrite);

                    ResultBuffer resultBuffer = ent.GetXDataForApplication("selvetra");
                    if (resultBuffer != null)
                    {
                        var items = resultBuffer.AsArray();

                        for (int i = 0; i < items.Length; i++)
                        {
                            TypedValue item = items[i];

                            if (item.TypeCode == (int)typeCode)
                            {
                                // The new item keeps the type code but always holds an int,
                                // whatever type the old value had.
                                items[i] = new TypedValue((int)item.TypeCode, newValue);
                            }
                        }

                        resultBuffer = new ResultBuffer(items);

                        ent.XData = resultBuffer;

                        // Disposed after assignment.
                        resultBuffer.Dispose();
                    }
                    trans.Commit();
                    
                }
                catch (Exception exception)
                {
                    // Rolls back any change and logs the error; the exception is not rethrown, so
                    // the caller gets no signal.
                    trans.Abort();
                    Logger.Error(exception);
                }
            }
        }

    }
}
