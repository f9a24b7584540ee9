/*
 * Fills a dynamic account's identifier, using the IBAN when one is set and otherwise wrapping the
 * source's plain Id in an object from CreateAccountID.
 */
using System.Xml.Schema;
using System.Xml.Serialization;
namespace ZALVILIX
{
    public abstract partial class pain_001_001Manager : XmlDocumentManager
    {
        private void FillAccount(dynamic account, IAccount sourceAccount)
        {
            if (!string.IsNullOrEmpty(sourceAccount.IBAN))
                account.Id.Item = sourceAccount.IBAN;
            else
            {
                // Reached for a null or empty IBAN; Item then holds an object rather than a
                // string.
                dynamic id = this.CreateAccountID();
                id.Id= sourceAccount.Id;
                account.Id.Item = id;
            }
        }
    }
}
