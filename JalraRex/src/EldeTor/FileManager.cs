/*
 * Manages files and directories under a root directory held in _mappedPath, and every public
 * method resolves its arguments against that root. Callers pass paths as arrays of parts, which
 * GeneratePath joins with the directory separator before they are combined with the root. The same
 * parts then serve existence checks, copies, moves, renames and deletes. Names are cleaned with a
 * regex and made unique with numeric suffixes. ChangeRoot copies the whole tree elsewhere and
 * switches _mappedPath, so all later calls resolve against the new root, and FindFiles returns zip
 * files as relative part arrays that the other methods accept again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using IxtaVik;

namespace EldeTor
{
    public class FileManager
    {
        private string _mappedPath;
        /// <summary>
        /// Upper bound on tries in GenerateUniqueAlias: suffixes run from none up to incrementCount
        /// - 1, that is 999.
        /// </summary>
        public readonly int incrementCount = 1000;
        /// <summary>
        /// Character class built from '.', the invalid file-name characters and the invalid path
        /// characters of the current platform, all escaped so that none acts as a regex operator;
        /// each match is removed, not replaced.
        /// </summary>
        private Regex _illegalRegexp = new Regex(string.Format("[{0}]", Regex.Escape(new string('.', 1) + new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars()))));

        public FileManager(string mappedPath)
        {
            _mappedPath = mappedPath;
        }

        /// <summary>
        /// Remove dots and characters that are invalid in file names or paths from string, then trim it
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public string RemoveIllegalCharacters(string name)
        {
            // Removal comes before trimming, so spaces exposed by removed characters are trimmed
            // too: " .a.b. " becomes "ab".
            return _illegalRegexp.Replace(name, "").Trim();
        }


        /// <summary>
        /// Generates a unique alias.
        /// </summary>
        /// <param name="alias">The alias.</param>
        /// <param name="existingCodes">The existing aliases.</param>
        /// <returns></returns>
        public string GenerateUniqueAlias(string alias, List<string> existingCodes)
        {
            // Every candidate is built from the cleaned alias, so the returned value is clean too;
            // the check against existingCodes is case-sensitive, because List.Contains uses
            // default string equality.
            alias = RemoveIllegalCharacters(alias);

            for (int i = 0; i < incrementCount; i++)
            {
                // An empty cleaned alias is never returned: the first try is bumped to suffix 1,
                // so the candidates become "1", "2" and so on.
                if (i == 0 && alias == string.Empty)
                {
                    i++;
                }

                // Example: alias "doc" with existingCodes ["doc", "doc1"] tries "doc", then
                // "doc1", and returns "doc2".
                string tryName = i == 0 ? alias : alias + i;

                if (!existingCodes.Contains(tryName))
                {
                    return tryName;
                }
            }

            // Reached only when every candidate is already taken.
            throw new ArgumentException("Can't generate unique alias with such parameters");
        }

        /// <summary>
        /// True only for an existing directory; a file at the same relative path gives false.
        /// </summary>
        public bool IsPathExists(params string[] pathParts)
        {
            var path = GeneratePath(pathParts);
            var fullpath = Path.Combine(_mappedPath, path);
            return Directory.Exists(fullpath);
        }

        public void ChangePath(string oldname, string newname)
        {
            var path = Path.Combine(_mappedPath, oldname);
            var newPath = Path.Combine(_mappedPath, newname);
            // A missing source directory is ignored; Directory.Move itself throws if newname
            // already exists.
            if (Directory.Exists(path))
            {
                Directory.Move(path, newPath);
            }
        }

        public void CopyPath(string oldname, string newname)
        {
            var oldPath = Path.Combine(_mappedPath, oldname);
            var newPath = Path.Combine(_mappedPath, newname);
            if (Directory.Exists(oldPath))
            {
                // Copies recursively, replacing files of the same name already under newname;
                // nothing happens when oldname does not exist.
                DirectoryCopy(oldPath, newPath, true);
            }
        }

        public void DeletePath(string name)
        {
            var path = Path.Combine(_mappedPath, name);
            // Deletes the directory with all its contents; a missing directory is not an error.
            if (Directory.Exists(path))
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Example: ("a", "b", "c.zip") gives "a\b\c.zip" on Windows; the result is relative and
        /// carries no root.
        /// </summary>
        public string GeneratePath(params string[] pathParts)
        {
            // Parts are joined with the directory separator, not Path.Combine, so a rooted part does
            // not discard the earlier parts.
            return string.Join(Path.DirectorySeparatorChar.ToString(), pathParts);
        }

        public string GenerateFullPath(params string[] pathParts)
        {
            return Path.Combine(_mappedPath, GeneratePath(pathParts));
        }

        /// <summary>
        /// Resolves parts to an existing file under the root, or null. When the last part has no
        /// extension, it is treated as a base name and any file named base.* in that directory
        /// matches, e.g. ("reports", "q1") can return reports/q1.zip; Directory.GetFiles throws if
        /// that directory does not exist.
        /// </summary>
        public string FindFilePath(params string[] pathParts)
        {
            string relPath = GeneratePath(pathParts);

            string fileName = Path.GetFileName(relPath);

            var path = Path.Combine(_mappedPath, relPath);

            if (Path.GetFileNameWithoutExtension(fileName) == fileName)
            {
                string directory = Path.GetDirectoryName(path);

                // If the base name exists with several extensions, the first entry from
                // Directory.GetFiles is taken, and that order is not specified.
                var files = Directory.GetFiles(directory, fileName + ".*");

                if (files.Length > 0)
                {
                    return Path.Combine(directory, files[0]);
                }
                else
                {
                    return null;
                }
            }
            else if (File.Exists(path))
            {
                return path;
            }
            else
            {
                return null;
            }
        }

        public void CreatePath(params string[] pathParts)
        {
            string path = _mappedPath;
            // Each pass makes sure the path built so far exists before the next part is appended,
            // so the root itself is created on the first pass.
            foreach (var part in pathParts)
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                path = Path.Combine(path, part);
            }
        }


        public string SaveFile(string sourcePath, params string[] pathParts)
        {
            var path = Path.Combine(_mappedPath, GeneratePath(pathParts));

            string fileName = Path.GetFileNameWithoutExtension(path);
            string directory = Path.GetDirectoryName(path);

            var extension = Path.GetExtension(sourcePath);

            var newPath = Path.Combine(directory, fileName + extension);

            // A target whose last part already has an extension keeps it; otherwise the source
            // extension is appended, e.g. parts ("docs", "report") with source "x.pdf" give
            // <root>/docs/report.pdf.
            if (Path.GetFileNameWithoutExtension(path) != Path.GetFileName(path))
            {
                newPath = path;
            }

            // File.Copy runs without overwrite, so an existing target throws; the target directory
            // is not created here.
            File.Copy(sourcePath, newPath);
            return newPath;
        }

        /// <summary>
        /// Rename file or make backup
        /// </summary>
        /// <param name="newName">если = Null, просто добавляет к текущему имени .bak</param>
        /// <param name="pathParts"></param>
        public string RenameFile(string newName, params string[] pathParts)
        {
            // Cloned because a params array can be the caller's own array, and its last element is
            // overwritten below.
            pathParts = (string[])pathParts.Clone();
            // Renaming to the same name, ignoring case, returns null before the source is even
            // checked.
            if (newName != null && string.Compare(pathParts[pathParts.Length - 1], newName, true) == 0)
            {
                return null;
            }

            var path = Path.Combine(_mappedPath, GeneratePath(pathParts));
            // With a null newName the last part gets ".bak" appended, e.g. ("a", "b.txt") becomes
            // a/b.txt.bak.
            if (newName != null)
                pathParts[pathParts.Length - 1] = newName;
            else
                pathParts[pathParts.Length - 1] = pathParts[(pathParts.Length - 1)] + ".bak";
            var newPath = Path.Combine(_mappedPath, GeneratePath(pathParts));
            // A missing source returns null before anything on disk is touched.
            if (!File.Exists(path))
            {
                return null;
            }
            // An existing target is handed to IxtaVik.TzUtils.DeleteFile first, since File.Move
            // throws when the destination exists.
            if (File.Exists(newPath))
            {
                IxtaVik.TzUtils.DeleteFile(newPath, false);
            }

            File.Move(path, newPath);
            return newPath;
        }

        public void DeleteFile(params string[] pathParts)
        {
            // Goes through FindFilePath, so an extensionless last part deletes the first file
            // matching base.*; when nothing matches, nothing happens.
            var path = FindFilePath(pathParts);
            if (path != null)
            {
                File.Delete(path);
            }
        }

        private bool IsLegal(string alias)
        {
            // True only when cleaning would change nothing, e.g. "a.b" fails because of the dot.
            return RemoveIllegalCharacters(alias) == alias;
        }

        /// <summary>
        /// Relocates the root by copying the whole tree to newPath and only then pointing
        /// _mappedPath at it.
        /// </summary>
        public void ChangeRoot(string newPath, bool removeOld)
        {
            if (Directory.Exists(_mappedPath))
            {
                DirectoryCopy(_mappedPath, newPath, true);
                if (removeOld)
                {
                    // Any failure while deleting the old tree is swallowed, so the switch to
                    // newPath still happens and the old files may remain.
                    try
                    {
                        //Try to delete old location
                        Directory.Delete(_mappedPath, true);
                    }
                    catch
                    {
                    }
                }
            }
            else
            {
                // With no old tree there is nothing to copy, so only the new root directory is
                // created.
                Directory.CreateDirectory(newPath);
            }

            _mappedPath = newPath;
        }

        /// <summary>
        /// Recursive copy that replaces files in the destination: an existing file is deleted
        /// before CopyTo runs without overwrite.
        /// </summary>
        private static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            DirectoryInfo[] dirs = dir.GetDirectories();


            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }


            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {

                string temppath = Path.Combine(destDirName, file.Name);
                if (File.Exists(temppath))
                {
                    File.Delete(temppath);
                }

                file.CopyTo(temppath, false);
            }



            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Each subdirectory is copied into a same-named directory under destDirName,
                    // recursing to any depth while copySubDirs is true.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

        /// <summary>
        /// Returns full paths of files directly in the directory, not in its subdirectories; a
        /// missing directory gives an empty array.
        /// </summary>
        public string[] GetFileList(params string[] pathParts)
        {
            var path = GeneratePath(pathParts);

            List<string> fileList = new List<string>();
            var fullPath = Path.Combine(_mappedPath, path);
            if (Directory.Exists(fullPath))
            {
                foreach (var item in Directory.GetFiles(fullPath))
                {
                    fileList.Add(item);
                }
            }

            return fileList.ToArray();
        }


        /// <summary>
        /// Finds zip files below the given path.
        /// </summary>
        /// <param name="pathParts"></param>
        /// <returns>File relative path parts</returns>
        public List<string[]> FindFiles(params string[] pathParts)
        {
            List<string[]> files = new List<string[]>();

            var path = Path.Combine(_mappedPath, GeneratePath(pathParts));

            // GetFiles yields paths that begin with _mappedPath because path was built from it,
            // which the Substring below relies on.
            foreach (var item in GetFiles(path))
            {
                // The root prefix is cut off and the rest split on directory separators, giving path
                // parts relative to the root that the other methods accept again.
                var parts = item.Substring(_mappedPath.Length).Split(new[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);

                // Example: root C:\data and item C:\data\a\b.zip give ["a", "b.zip"].
                files.Add(parts);
            }

            return files;

        }

        /// <summary>
        /// Collects *.zip files depth-first through all subdirectories. If path names a file
        /// instead of a directory, that file is returned whatever its extension, and a missing path
        /// gives an empty list.
        /// </summary>
        private List<string> GetFiles(string path)
        {
            List<string> fileList = new List<string>();
            if (Directory.Exists(path))
            {
                fileList.AddRange(Directory.GetFiles(path, "*.zip"));

                foreach (var item in Directory.GetDirectories(path))
                {
                    fileList.AddRange(GetFiles(item));
                }
            }
            else if (File.Exists(path))
            {
                fileList.Add(path);
            }



            return fileList;
        }

    }
}
