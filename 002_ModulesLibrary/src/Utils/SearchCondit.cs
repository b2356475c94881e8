using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace ModulesLibrary.utils
{
    public class SearchCondit
    {
        private string Key { get; }

        public List<string> Values { get; set; }

        private bool IsEqualVal { get; }

        /// <summary>
        /// Допускается, если отсутствует атрибут
        /// </summary>
        private bool IsMissingOk { get; }

        /// <summary>
        /// При условии, что данный ключ может входить в уже отобранный список,
        /// нельзя, чтобы факт наличия/отсутствия данного ключа, не изменял уже отобранный ключи,
        /// но при этом нельзя изменить IsMissingOk на True, так как, иначе, даже при отсутствии значения
        /// по- данному ключу, тэг будет добавлен.
        /// Решением, в данном случае, является IsUniqKey = false.
        /// Это нужно, например для условия региона, если указан конкретный,то не должны добавляться
        /// условия IsUniqKey=False
        /// </summary>
        public bool IsUniqKey { get; set; }

        public SearchCondit(string key, List<string> values = null, bool isEqualVal = true, bool isMissingOk = false,
            bool isUniqKey = true)
        {
            Key = key;
            Values = values;
            IsEqualVal = isEqualVal;
            IsMissingOk = isMissingOk;
            IsUniqKey = isUniqKey;
        }

        /// <summary>
        /// A tag without the attribute passes only when IsMissingOk is set. Otherwise, IsEqualVal
        /// decides whether a match in Values passes or fails. Values must not be null once the
        /// attribute is present.
        /// </summary>
        public bool IsOk(XElement curTag)
        {
            if (!curTag.Attributes(Key).Any())
                return IsMissingOk;

            var curVal = curTag.Attribute(Key).Value;
            if (Values.Contains(curVal))
                return IsEqualVal;
            return false == IsEqualVal;
        }
    }
}
