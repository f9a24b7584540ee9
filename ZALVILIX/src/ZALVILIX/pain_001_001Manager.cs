using System;
using Obbenix.EPC21708;
using System.Windows;
using System.Xml.Serialization;
using ZALVILIX;

namespace ZALVILIX {
public abstract partial class pain_001_001Manager : XmlDocumentManager {

        private IParty _client;
        private string _softwareName;
        private string _softwareVersion;

        protected abstract object CreateAccountID();
        protected abstract object CreateAmount();

        /// <summary>
        /// Create the pain.001.001 message manager for an concrete XML document using an Initating party
        /// to expedite creation of the message headers
        /// </summary>
        /// <param name="client">Initiating Party</param>
        /// <param name="document">pain.001.001 XML document</param>
        public pain_001_001Manager(IParty client, object document)
            : base(document)
        {
            // Stored first so later UpdateHeader calls can rebuild the header from the same party;
            // a null client fails on the Nm read below.
            _client = client;
            this.Document.CstmrCdtTrfInitn.GrpHdr.MsgId = GetMessageID();
            this.Document.CstmrCdtTrfInitn.GrpHdr.CreDtTm = DateTime.Now;
            this.Document.CstmrCdtTrfInitn.GrpHdr.InitgPty.Nm = SepaTextConverter.SepaConvert(client.Nm);
            // Runs after the group header fields are filled, so an override can read them.
            OnSetHeader(client);
        }

        protected void UpdateHeader()
        {
            OnSetHeader(_client);
        }

        public string MessageID
        {
            get
            {
                return this.Document.CstmrCdtTrfInitn.GrpHdr.MsgId;
            }
            set
            {
                this.Document.CstmrCdtTrfInitn.GrpHdr.MsgId = value;
            }
        }
        /// <summary>
        /// Create the pain.001.001 message manager for a dummy XML document
        /// </summary>
        /// <param name="document">pain.001.001 XML document</param>
        public pain_001_001Manager(object document) : base(document)
        {
            // No header fields are set here; an empty Party keeps Client and UpdateHeader from
            // working on null.
            _client = new Party();
        }

        public IParty Client
        {
            get { return _client; }
        }

        /// <summary>
        /// Sets the software name in the message 
        /// </summary>
        public string SoftwareName
        {
            get
            {
                // Kept raw and converted on each read, so the header gets only the allowed
                // character set.
                return SepaTextConverter.SepaConvert(_softwareName);
            }
            set
            {
                _softwareName = value;
                // Re-runs OnSetHeader so the header picks up the new value.
                UpdateHeader();
            }
        }

        /// <summary>
        /// Sets the software version for the pain.001.001 mesage
        /// </summary>
        public string SoftwareVersion
        {
            get
            {
                return _softwareVersion;
            }
            set
            {
                _softwareVersion = value;
                UpdateHeader();
            }
        }

        /// <summary>
        /// Derived managers can override this to leave out the debtor address.
        /// </summary>
        public virtual bool AddDebtorAddress
        {
            get
            {
                return true; // default behavior;
            }
        }
    }
}
