using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;
using TelbeNix;

namespace RenvaVex
{
    public partial class SharePointFilesProxy
    {
        /// <summary>
        /// One settings item per visible document library of the site (its title as list ID and
        /// name) with its visible fields; read-only fields stay read-only except the modification
        /// date.
        /// </summary>
        public override List<IFileProxySettings> GetFileSettings(ISettings genrealSettings, List<IFileProxySettings> cachedSettings)
        {
            SharePointLoginSettings loginSettings = genrealSettings as SharePointLoginSettings;
            List<IFileProxySettings> result = new List<IFileProxySettings>();
            ClientContext clientContext = CreateContext(loginSettings);
            using (_cacheContext ? null : clientContext)
            {
                ListCollection lists = clientContext.Web.Lists;
                clientContext.Load(lists);
                clientContext.ExecuteQuery();
                List<List> libraries = lists.Where(l => !l.Hidden && l.BaseType == BaseType.DocumentLibrary).ToList();
                foreach (List library in libraries)
                    clientContext.Load(library.Fields);
                clientContext.ExecuteQuery();
                foreach (List library in libraries)
                {
                    SharePointFilesProxySettings settings = new SharePointFilesProxySettings { ListID = library.Title, ListName = library.Title };
                    foreach (Field field in library.Fields.Where(f => !f.Hidden))
                        settings.FieldValues.Add(new FieldValue() { FieldName = field.Title, FieldID = field.InternalName, FieldType = GetFieldType(field), ReadOnly = field.ReadOnlyField && field.InternalName != modifiedColumnName });
                    result.Add(settings);
                }
            }
            return result;
        }
    }
}
