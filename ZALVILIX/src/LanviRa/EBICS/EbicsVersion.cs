/*
 * Lists the EBICS protocol versions as byte values, each tagged with its XML namespace and, from
 * H001 on, a signature namespace.
 */
namespace LanviRa.EBICS
{
    public enum EbicsVersion : byte
    {
        /// <summary>
        /// H000 is the only member without an EbicsSignatureInfo attribute.
        /// </summary>
        [EbicsVersionAttribute("http://www.ebics.org/H000")]
        H000
        ,
        [EbicsVersionAttribute("http://www.ebics.org/H001")]
        [EbicsSignatureInfo("http://www.ebics.org/H001")]
        H001
        ,
        [EbicsVersionAttribute("http://www.ebics.org/H002")]
        [EbicsSignatureInfo("http://www.ebics.org/H002")]
        H002
        ,
        /// <summary>
        /// From H003 on, the signature namespace is S001 rather than the version's own namespace.
        /// </summary>
        [EbicsVersionAttribute("http://www.ebics.org/H003")]
        [EbicsSignatureInfo("http://www.ebics.org/S001")]
        H003
        ,
        [EbicsVersionAttribute("urn:org:ebics:H004")]
        [EbicsSignatureInfo("http://www.ebics.org/S001")]
        H004
    }
}
