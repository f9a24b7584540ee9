/*
 * Holds a source folder and the settings object that describes the file proxy to copy with.
 */
using System.Xml.Serialization;

namespace RenvaVex
{
    public class CopyFilesSettings : Settings
    {
        public CopyFilesSettings():base()
        {
        }
        public string SourceFolder { get; set; }
        
        public ISettings FileProxySettings { get; set; } 
    }
}
