/*
 * Holds an EBICS public RSA key: its modulus and exponent, its security version (A005, A006, E002
 * or X002), an optional timestamp and, when built from an IKey, that key for certificate data.
 * GeratePublicKeyXML writes the key as an EBICS *PubKeyInfo element, and ParsePublicKeyXML reads
 * such an element back into the same fields. GetDigest hashes the exponent and modulus as text
 * with SHA-256. GenerateXml and ToHexString output that hash in place of the raw key. GetKey turns
 * the same modulus and exponent into an RSA provider for encryption.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using LanviRa.EBICS.Keys;

namespace LanviRa.EBICS
{
    public class EbicsPubKey
    {
        public bool IsCertificate
        {
            get {
                // Only a key built from an IKey that also implements ICertificateData counts; keys
                // filled in by ParsePublicKeyXML have no wrapped key, so they are never
                // certificates.
                return _key != null && _key is ICertificateData;
            }

        }
        public EbicsPubKey() { }
        /// <summary>
        /// Timestamp is set to MinValue, which means GeratePublicKeyXML writes no TimeStamp element
        /// for this key.
        /// </summary>
        public EbicsPubKey(IKey key,SecurityVersion version)
        {
            _key = key;
            _version = version;
            if (key == null) throw new ArgumentException("Wrong certificate");

            Modulus = _key.Modulus;
            Exponent = _key.Exponent;
            Timestamp = DateTime.MinValue;
        }

        /// <summary>
        /// Set only by FromBase64String and read only by ToBase64String; Modulus and Exponent are
        /// not affected by it.
        /// </summary>
        byte[] _bytes;
        SecurityVersion _version;

        IKey _key;
        public RSACryptoServiceProvider GetKey()
        {
            // Only the public modulus and exponent are imported, and the caller owns the provider
            // and must dispose of it, as Encrypt does.
            var rsa = new RSACryptoServiceProvider();
            rsa.PersistKeyInCsp = false;
            RSAParameters rsaPars = new RSAParameters();
            rsaPars.Modulus = Modulus;
            rsaPars.Exponent = Exponent;
            rsa.ImportParameters(rsaPars);


            return rsa;
        }

        public byte[] Modulus { get; private set; }
        public byte[] Exponent { get; private set; }

        /// <summary>
        /// Places the exponent at the right end of an array as long as the modulus. For example, a
        /// 256-byte modulus and the exponent 01 00 01 give 253 zero bytes followed by 01 00 01.
        /// </summary>
        public byte[] GetPublicExponent()
        {
            var publicExpoenent = new byte[Modulus.Length];
            for (int i = Exponent.Length - 1; i >= 0; i--)
                publicExpoenent[publicExpoenent.Length - (Exponent.Length - i)] = Exponent[i];
            return publicExpoenent;
        }
        public DateTime Timestamp
        {
            get;
            private set;
        }
        public SecurityVersion Version
        {
            get
            {
                return this._version;
            }
            set
            {
                this._version = value;
            }
        }
        public void FromBase64String(string base64String)
        {
            _bytes = Convert.FromBase64String(base64String);
        }
        public string ToBase64String()
        {
            return Convert.ToBase64String(_bytes);
        }

        public string GetAlgorithm()
        {
            // The name comes from the AlgorithmAttribute on the version enum member, and the
            // method returns null when that member has none.
            var attribute = Helper.GetAttribute< AlgorithmAttribute>(this._version);
            if (attribute != null)
                return attribute.Name;
            else return null;
        }

        /// <summary>
        /// The element text is the Base64 of the SHA-256 digest from GetDigest, not the key itself.
        /// </summary>
        public XmlElement GenerateXml(XmlDocument xmlDocument,string tagName,string @namespace)
        {
            XmlElement xmlElement;
            xmlElement = xmlDocument.CreateElement(tagName, @namespace);
            xmlElement.SetAttribute("Version", _version.ToString());
            xmlElement.SetAttribute("Algorithm", GetAlgorithm());
            xmlElement.InnerText = Convert.ToBase64String(GetDigest());
            return xmlElement;
        }

        public XmlElement GeratePublicKeyXML(XmlDocument xmlDocument, EbicsVersion ebicsVersion, bool inCludeX509Data)
        {
            var elemementName = string.Empty;
            var versionTagName = string.Empty;
            // Starts from the namespace of the EBICS version, but the switch below replaces it
            // with the S001 namespace for signature keys.
            string ebicsNamespace = Helper.GetAttribute<EbicsVersionAttribute>(ebicsVersion).Namespace;

            switch (Version)
            {
                case SecurityVersion.A005:
                case SecurityVersion.A006:
                    elemementName = "SignaturePubKeyInfo";
                    versionTagName = "SignatureVersion";
                    ebicsNamespace = "http://www.ebics.org/S001"; break;
                case SecurityVersion.E002:
                    elemementName = "EncryptionPubKeyInfo";
                    versionTagName = "EncryptionVersion"; break;
                case SecurityVersion.X002:
                    elemementName = "AuthenticationPubKeyInfo";
                    versionTagName = "AuthenticationVersion"; break;
                default: throw new Exception("wrong key version");
            }

            string xDsNamespace = "http://www.w3.org/2000/09/xmldsig#";


            var xmlElement = xmlDocument.CreateElement(elemementName, ebicsNamespace);

            // The X.509 block is written only when the key wraps a certificate and the caller asks
            // for it; it comes before PubKeyValue.
            if (this.IsCertificate & inCludeX509Data)
            {
                ICertificateData certificate = this._key as ICertificateData;
                if (certificate == null)
                    throw new ArgumentNullException("Certificate is null");

                XmlElement xmlElementCertX509Data = xmlDocument.CreateElement("ds:X509Data", xDsNamespace);
                xmlElement.AppendChild(xmlElementCertX509Data);

                XmlElement xmlElementCertIssuerSerial = xmlDocument.CreateElement("ds:X509IssuerSerial", xDsNamespace);
                xmlElementCertX509Data.AppendChild(xmlElementCertIssuerSerial);

                XmlElement xmlElementCertIssuerName = xmlDocument.CreateElement("ds:X509IssuerName", xDsNamespace);
                xmlElementCertIssuerName.InnerText = certificate.X509IssuerName;
                xmlElementCertIssuerSerial.AppendChild(xmlElementCertIssuerName);

                XmlElement xmlElementCertSerialNumber = xmlDocument.CreateElement("ds:X509SerialNumber", xDsNamespace);
                // The certificate gives the serial number in hex, and it is written in decimal;
                // for example "1F" becomes "31".
                xmlElementCertSerialNumber.InnerText =
                        System.Numerics.BigInteger.Parse(certificate.X509SerialNumber, System.Globalization.NumberStyles.HexNumber).ToString();
                xmlElementCertIssuerSerial.AppendChild(xmlElementCertSerialNumber);


                XmlElement xmlElementCertificate = xmlDocument.CreateElement("ds:X509Certificate", xDsNamespace);
                xmlElementCertificate.InnerText = Convert.ToBase64String(certificate.RawData);
                xmlElementCertX509Data.AppendChild(xmlElementCertificate);
            }


            //add pub key
            XmlElement xmlElementModulusChild = xmlDocument.CreateElement("PubKeyValue", ebicsNamespace);
            xmlElement.AppendChild(xmlElementModulusChild);

            var xmlElementRSAKeyValue = xmlDocument.CreateElement("ds:RSAKeyValue", xDsNamespace);
            xmlElementModulusChild.AppendChild(xmlElementRSAKeyValue);
            if (this.Modulus != null)
            {
                var xmlElementModulus = xmlDocument.CreateElement("ds:Modulus", xDsNamespace);
                xmlElementModulus.InnerText = Convert.ToBase64String(this.Modulus);
                xmlElementRSAKeyValue.AppendChild(xmlElementModulus);
            }

            if (this.Exponent != null)
            {
                var xmlElementExponent = xmlDocument.CreateElement("ds:Exponent", xDsNamespace);
                xmlElementExponent.InnerText = Convert.ToBase64String(this.Exponent);
                xmlElementRSAKeyValue.AppendChild(xmlElementExponent);
            }


            // TimeStamp is written only when one was parsed or set, and it is written in UTC form.
            if (Timestamp != DateTime.MinValue)
            {
                var xmlElementTimeStamp = xmlDocument.CreateElement("TimeStamp", ebicsNamespace);
                xmlElementTimeStamp.InnerText = XmlConvert.ToString(this.Timestamp, XmlDateTimeSerializationMode.Utc);
                xmlElementModulusChild.AppendChild(xmlElementTimeStamp);
            }


            // The version element is always the last child, and its text is the enum member name,
            // such as "E002".
            var xmlElementVerion = xmlDocument.CreateElement(versionTagName, ebicsNamespace);
            xmlElementVerion.InnerText = this.Version.ToString();
            xmlElement.AppendChild(xmlElementVerion);

            return xmlElement;
        }
        public string ToHexString()
        {
            // The hex text of the same digest that GenerateXml writes as Base64: 32 bytes give 64
            // hex characters.
            byte[] data = GetDigest();
            var hex = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(data);

            return hex.ToString();
        }
        public void ParsePublicKeyXML(XmlElement xmlElement)
        {
            if (xmlElement == null)
                throw new ArgumentNullException("xmlElement");

            string versionTagName;
            // The element's local name decides which child holds the version, so any namespace
            // prefix is accepted; any other name is rejected.
            switch (xmlElement.LocalName)
            {
                case "SignaturePubKeyInfo": versionTagName = "SignatureVersion"; break;
                case "AuthenticationPubKeyInfo": versionTagName = "AuthenticationVersion"; break;
                case "EncryptionPubKeyInfo": versionTagName = "EncryptionVersion"; break;
                default: throw new Exception("Unkwown public key tag name");
            }

            XmlElement xmlElementModulusChild = xmlElement["PubKeyValue"];
            if (xmlElementModulusChild != null)
            {
                // RSAKeyValue and its children are found by local name, so they match whatever
                // prefix the xmldsig namespace uses.
                var xmlElementRSAKeyValue = XmlHelper.FindChildByLocalName(xmlElementModulusChild, "RSAKeyValue");
                if (xmlElementRSAKeyValue != null)
                {
                    XmlElement xmlElementModulus = XmlHelper.FindChildByLocalName(xmlElementRSAKeyValue, "Modulus");
                    if (xmlElementModulus != null)
                    {
                        // A leading zero byte that Base64 may carry is removed by FixModulus
                        // before the modulus is stored.
                        Modulus = FixModulus(Convert.FromBase64String(xmlElementModulus.InnerText));
                    }
                    XmlElement xmlElementExponent = XmlHelper.FindChildByLocalName(xmlElementRSAKeyValue, "Exponent");
                    if (xmlElementExponent != null)
                    {
                        Exponent = new EbicsData(Convert.FromBase64String(xmlElementExponent.InnerText)).Data;
                    }
                }

                XmlElement xmlElementTimeStamp = xmlElementModulusChild["TimeStamp"];
                if (xmlElementTimeStamp != null)
                {
                    // RoundtripKind keeps the time kind or offset written in the text and does not
                    // convert it to local time.
                    Timestamp = XmlConvert.ToDateTime(xmlElementTimeStamp.InnerText, System.Xml.XmlDateTimeSerializationMode.RoundtripKind);
                }
            }
            // The version element is required: when it is missing, the indexer returns null and
            // reading InnerText throws.
            _version = Helper.GetEnumFromName<SecurityVersion>(xmlElement[versionTagName].InnerText);
        }
        public byte[] GetDigest()
        {
            // The exponent and modulus are written as lowercase hex with leading zeros removed,
            // joined as "exponent modulus" with one space, and the ASCII of that is hashed. For
            // example, exponent 01 00 01 gives "10001", and a modulus starting 00 C1 gives text
            // starting "c1".
            using (var provider = SHA256.Create())
            {
                var hex = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(Modulus);
                string modulus = hex.ToString().ToLower();
                modulus = modulus.TrimStart(new char[] { '0' });


                hex = new System.Runtime.Remoting.Metadata.W3cXsd2001.SoapHexBinary(Exponent);
                string exponent = hex.ToString().ToLower();
                exponent = exponent.TrimStart(new char[] { '0' });


                byte[] bytesToHash = Encoding.ASCII.GetBytes(exponent + " " + modulus);
                return provider.ComputeHash(bytesToHash);
            }
        }

        public byte[] FixModulus(byte[] modulus)
        {
            // Removes one leading zero byte only when the length is one more than a multiple of 8.
            // For example, 257 bytes starting with 00 become 256 bytes, while a 256-byte modulus
            // is returned unchanged.
            if (modulus.Length % 8 == 1 && modulus[0] == 0)
            {
                var result = new byte[modulus.Length - 1];
                Buffer.BlockCopy(modulus, 1, result, 0, modulus.Length - 1);
                return result;
            }
            else
                return modulus;
        }
    }
}
