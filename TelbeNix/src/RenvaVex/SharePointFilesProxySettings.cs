using System.Linq;

namespace RenvaVex
{
    public partial class SharePointFilesProxySettings
    {
        /// <summary>
        /// Same list and same list item: the item is named by the "ID" field that the upload adds,
        /// or by the file name while no ID field is set.
        /// </summary>
        public bool AreSameID(IFileProxySettings fileSettings)
        {
            SharePointFilesProxySettings other = fileSettings as SharePointFilesProxySettings;

            if (other == null || ListID != other.ListID)
                return false;

            string id = FieldValues.Where(f => f.FieldName == "ID").Select(f => f.Value).FirstOrDefault();
            string otherID = other.FieldValues.Where(f => f.FieldName == "ID").Select(f => f.Value).FirstOrDefault();

            return id != null || otherID != null ? id == otherID : FileName == other.FileName;
        }
    }
}
