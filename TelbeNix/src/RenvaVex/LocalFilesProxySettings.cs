/*
 * Describes a locally stored file as an ordered list of path parts. Flags choose the client root
 * and a dates subfolder. Two settings count as the same file when their client-root flags and
 * parts match.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
namespace RenvaVex
{
    public class LocalFilesProxySettings : Settings, IFileProxySettings
    {
        public LocalFilesProxySettings()
        {
            // New instances start with an empty parts list and UseClientRoot set to true.
            FileParts = new List<string>();
            UseClientRoot = true;
        }
        public bool UseClientRoot { get; set; }
        public bool UseDatesSubFolder { get; set; }

        public List<string> FileParts
        {
            get;
            set;
        }

        /// <summary>
        /// The parts are compared in order, so ["A","B"] and ["B","A"] differ. UseDatesSubFolder is
        /// not compared.
        /// </summary>
        public bool AreSameID(IFileProxySettings fileSettings) => fileSettings is LocalFilesProxySettings other && UseClientRoot == other.UseClientRoot && System.Linq.Enumerable.SequenceEqual(FileParts, other.FileParts);
    }
}
