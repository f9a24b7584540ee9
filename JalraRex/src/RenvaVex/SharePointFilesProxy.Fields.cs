using System;
using System.Globalization;
using Microsoft.SharePoint.Client;
using TelbeNix;

namespace RenvaVex
{
    public partial class SharePointFilesProxy
    {
        /// <summary>
        /// Writes the settings' field values into the list item of the file (by the field's
        /// internal name FieldID, else its name); read-only fields and the item's "ID" are left
        /// as they are, blank values clear the field, dates and numbers go as their type.
        /// </summary>
        private void FillFieldValues(File file, SharePointFilesProxySettings settings, ClientContext clientContext)
        {
            ListItem item = file.ListItemAllFields;
            foreach (FieldValue fv in settings.FieldValues)
            {
                if (fv.ReadOnly || fv.FieldName == "ID")
                    continue;
                string name = fv.FieldID ?? fv.FieldName;
                if (string.IsNullOrWhiteSpace(fv.Value))
                    item[name] = null;
                else if (fv.FieldType != null && fv.Type == typeof(DateTime))
                    item[name] = DateTime.Parse(fv.Value);
                else if (fv.FieldType != null && fv.Type == typeof(decimal))
                    item[name] = decimal.Parse(fv.Value, NumberStyles.Number, CultureInfo.CurrentCulture);
                else
                    item[name] = fv.Value;
            }
        }
    }
}
