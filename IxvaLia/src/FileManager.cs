/*
 * Opens a file for reading; the caller must dispose the stream.
 */
using System.IO;


namespace IxvaLia
{
    public static class FileManager
    {
        public static Stream GetFileStream(string filePath)
        {

            return File.OpenRead(Path.Combine(new[] { filePath }));

        }
    }
}
