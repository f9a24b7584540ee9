/*
 * Caches localized strings under case-insensitive keys and runs one import of the localization
 * table for the configured language per cache lifetime. Entries are write-once: a set on a key
 * that already exists is ignored. Clear empties the entries and re-arms the import, so the next
 * matching ImportLocalizations call runs again.
 */
using System;
using System.Collections.Generic;
using IxtaVik;

namespace JalraRex
{
    internal class LocalizationCache
    {
        private Dictionary<string, string> dictData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        internal string this[string index]
        {
            get
            {
                lock (TzSQLHelper.syncLocalizationCache)
                {
                    // A missing key returns null, while a null key makes the dictionary throw.
                    return dictData.ContainsKey(index) ? dictData[index] : null;
                }
            }
            set
            {
                lock (TzSQLHelper.syncLocalizationCache)
                {
                    // The first value stored for a key wins, and later writes are dropped even
                    // when their text differs.
                    if (dictData.ContainsKey(index))
                        return;

                    dictData.Add(index, value);
                }
            }
        }

        private object syncImport = new object();
        private volatile bool isImport = true;
        
        internal void ImportLocalizations(string locLanguageName, TzDataTable dt_Localization)
        {
            // Calls for any other language do nothing, as do calls made after the import has
            // already run since the last Clear.
            if(locLanguageName == TzTypesSettings.LocLanguage && isImport)
            {
                lock (syncImport)
                {
                    isImport = false; //muss vorm Import aus Laufzeitgründen schon auf false stehen
                    TzLocalization.ImportLocalizations(dt_Localization);
                }
            }
        }

        internal void Clear()
        {
            lock (TzSQLHelper.syncLocalizationCache)
            {
                isImport = true;
                dictData.Clear();
            }
        }
    }
}
