using System;
using System.Collections.Generic;
using System.IO;
using EldeTor;
using Xunit;

namespace Obbenix.Tests.JalraRex
{
    /// <summary>The local document archive (EldeTor.FileManager) under the DMS's local provider.</summary>
    public class DocumentArchiveTests
    {
        [Fact]
        public void StoresAFileUnderItsNameWithTheSourceExtensionAndFindsItByName()
        {
            string root = Path.Combine(Path.GetTempPath(), "dms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            try
            {
                string source = Path.Combine(root, "scan.pdf");
                File.WriteAllText(source, "%PDF");
                var archive = new FileManager(root);

                string stored = archive.SaveFile(source, "Receipt 7");

                Assert.Equal(Path.Combine(root, "Receipt 7.pdf"), stored);
                Assert.Equal(stored, archive.FindFilePath("Receipt 7"));
                archive.DeleteFile("Receipt 7");
                Assert.Null(archive.FindFilePath("Receipt 7"));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void UniqueAliasIsCleanedAndNumberedPastTheTakenOnes()
        {
            var archive = new FileManager(Path.GetTempPath());
            Assert.Equal("doc2", archive.GenerateUniqueAlias("d.oc", new List<string> { "doc", "doc1" }));
            Assert.Equal("1", archive.GenerateUniqueAlias("..", new List<string>()));
        }
    }
}
