/*
 * Stores values in a tree of nested dictionaries keyed by a sequence of objects, so a value is
 * found again only with the same keys in the same order. CacheValue walks the tree one level per
 * key and creates any missing inner dictionary on the way; the last key maps to the value.
 * GetValue walks the same path and gives null as soon as a level is missing. Both methods take the
 * same lock for the whole walk, so a reader never sees a level half built.
 */
using System;
using System.Collections.Generic;

namespace RenvaVex
{
        public class CacheDictionary<T> where T : class
    {
        /// <summary>
        /// Root level. Inner entries are either nested Dictionary&lt;object, object&gt; instances
        /// or stored T values, and only their position in the key path tells which.
        /// </summary>
        private Dictionary<Object, Object> _cache = new Dictionary<Object, Object>();
        private object _sync = new object();

        /// <summary>
        /// Storing again under the same key path overwrites the old value. For example, keys ("u",
        /// "a") give root "u" -&gt; { "a" -&gt; value }. Paths that share a prefix must use the
        /// same key count, because each key that is not the last is cast to an inner dictionary.
        /// With zero keys nothing is stored.
        /// </summary>
        public void CacheValue(T value, params object[] keys)
        {
            var dic = _cache;
            lock (_sync)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    var key = keys[i];
                    if (i == keys.Length - 1)
                    {
                        if (!dic.ContainsKey(key))
                            dic.Add(key, value);
                        else
                            dic[key] = value;
                    }
                    else
                    {
                        if (!dic.ContainsKey(key))
                        {
                            var newDic = new Dictionary<Object, object>();
                            dic.Add(key, newDic);
                            dic = newDic;
                        }
                        else
                        {
                            dic = (Dictionary<Object, object>)dic[key];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A path missing at any level gives null, and so does a call with zero keys, because the
        /// loop never runs.
        /// </summary>
        public T GetValue(params object[] keys)
        {
            var dic = _cache;
            lock (_sync)
            {
                for (int i = 0; i < keys.Length; i++)
                {
                    var key = keys[i];
                    if (i == keys.Length - 1)
                    {
                        if (dic.ContainsKey(key))
                            return (T)dic[key];
                        else
                            return default(T);
                    }
                    else
                    {
                        if (!dic.ContainsKey(key))
                            return default(T);
                        else
                        {
                            dic = (Dictionary<Object, object>)dic[key];
                        }
                    }
                }
            }
            return default(T);
        }
    }
}
