/*
 * Assigns process-wide integer ids to string keys. The first new key gets 1, the next gets 2, and
 * a repeated key gets its earlier id, so "a", "b", "a" yield 1, 2, 1. Clear restarts numbering at
 * 1.
 */
using System.Collections.Generic;

namespace ModulesLibrary.utils
{
    public static class UidHelper
    {
        private static Dictionary<string, int> _uidDict = new Dictionary<string, int>();
        private static int _curUid;
        public static void Clear()
        {
            _uidDict = new Dictionary<string, int>();
            _curUid = 0;
        }

        public static int GetUid(string key)
        {
            int rs;
            if (_uidDict.ContainsKey(key))
            {
                rs = _uidDict[key];
            }
            else
            {
                _curUid++;
                _uidDict.Add(key, _curUid);
                rs = _curUid;
            }

            return rs;
        }
    }
}
