using System;
using System.Xml.Serialization;
using LanviRa.EBICS.Keys;

namespace LanviRa.EBICS
{
    /// <summary>
    /// Connection settings and keys for one bank. The constructor sets the defaults: port 443,
    /// X002, E002, A005, H004, "de" and "CH".
    /// </summary>
    public class EBICSBankSettings
    {
        static string aplhanum = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        /// <summary>
        /// These bound the base-36 order ID counter: 466560 = 10·36³ encodes "A000", and 1679615 =
        /// 36⁴−1 encodes "ZZZZ". The first character is therefore always a letter.
        /// </summary>
        const int OrderIdMin = 466560;
        const int OrderIdMax = 1679615;

        public EBICSBankSettings()
        {
            Port = 443;
            AuthenticationVersion = SecurityVersion.X002;
            EncryptionVersion = SecurityVersion.E002;
            SignatureVersion = SecurityVersion.A005;
            Version = EbicsVersion.H004;
            // The first ID issued is one above the minimum: 466561 → "A001".
            LastOrderID = 466560;
            UseAuthenticationSerfForEncryption = false;
            LanguageCode = "de";
            CountryCode = "CH";
            SendX509Data = false;
        }

        public EbicsVersion Version { get; set; }
        public bool SendX509Data { get; set; }
        public string Url { get; set; }
        public int Port { get; set; }
        public string HostID { get; set; }
        public string PartnerID { get; set; }
        public string UserID { get; set; }
        public string LanguageCode { get; set; }
        public string CountryCode { get; set; }

        [EbicsPubKeyCustomSerializer]
        public EbicsPubKey AuthenticationPubKey { get; set; }
        [EbicsPubKeyCustomSerializer]
        public EbicsPubKey EncryptionPubKey { get; set; }

        /// <summary>
        /// The version of the authentication certificate that is used expressed as a string (e.g. "X002").
        /// If the field is missing the authentication process will be made with the version "X002".
        /// </summary>
        public SecurityVersion AuthenticationVersion { get; set; }

        /// <summary>
        /// The version of the encryption certificate that is used expressed as string (e.g. "E002").
        /// If the field is missing the encryption will be made with the version "E002".
        /// </summary>
        public SecurityVersion EncryptionVersion { get; set; }

        /// <summary>
        /// When true, the EncryptionKey getter returns AuthenticationKey and ignores any value set
        /// on EncryptionKey.
        /// </summary>
        public bool UseAuthenticationSerfForEncryption { get; set; }

        public SecurityVersion SignatureVersion { get; set; }
        public string SequrityMedium { get { return "0000"; } } //Raiffeisen Cards and VR smart cards must be addressed using the SecurityMedium value "1000". All other cards use the value "0000".

        [EbicsKeyCustomSerializer]
        public IKey SignKey { get; set; }
        //Ako se sifruje pomocu authentication kljuca (automatski, bez dodavanja kljuca u xml)
        //onda se u EncryptionKey ne specificira posebni kljuc za sifriranje,nego se u UseAuthentciationKeyForEncryption
        //specificira da se sifriranje vrsi pomocu authentication kljuca
        [EbicsKeyCustomSerializer]
        public IKey EncryptionKey
        {
            get
            {
                if (UseAuthenticationSerfForEncryption)
                    return AuthenticationKey;
                else
                    return _encryptionKey;
            }
            set
            {
                _encryptionKey = value;
            }
        }
        private IKey _encryptionKey;

        [EbicsKeyCustomSerializer]
        public IKey AuthenticationKey { get; set; }


        public int LastOrderID { get; set; }

        /// <summary>
        /// Increments, then encodes LastOrderID as four base-36 digits. Past "ZZZZ" the counter
        /// wraps to OrderIdMin, so the next ID is "A000". A stored value below OrderIdMin−1 yields
        /// an ID starting with a digit.
        /// </summary>
        public string GetNextOrderId()
        {
            char[] result = { 'A', 'A', 'A', 'A' };
            LastOrderID++;


            if (LastOrderID > OrderIdMax)
            {
                LastOrderID = OrderIdMin;
            }
            // Worked example: 466561 gives digits 10, 0, 0, 1, which is "A001".
            result[3] = aplhanum[LastOrderID % 36];
            result[2] = aplhanum[(LastOrderID / 36) % 36];
            result[1] = aplhanum[(LastOrderID / 36 / 36) % 36];
            result[0] = aplhanum[(LastOrderID / 36 / 36 / 36)];

            return new string(result);
        }
    }
}
