using System.Security.Cryptography;

namespace IxtaVik
{
    /// <summary>
    /// Values are explicit and 1 is unused, so renumbering changes what any stored integer maps to.
    /// </summary>
    public enum TzCrypthoAlgorithm
    {
        none                    = 0,                 // no crypting
        md5                     = 2,                 // md5 version
        sha1                    = 3,                 // sha1 version
        sha256                  = 4                  // sha256 version
    }
}
