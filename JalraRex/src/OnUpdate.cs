/*
 * Serves update requests by reporting the setup version on hand and sending the setup file,
 * optionally zipped, to the caller. Both setup commands turn off config saving and choose the
 * setup path by an optional is64 flag, which is false when absent. They act only when the setup
 * file's version equals the running file version. Three of the commands return eInternalError at
 * once, and GetRelativePath strips a shared path prefix.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using IxtaVik;
using System.Net.Http.Headers;

namespace JalraRex
{
    internal static class OnUpdate
    {
        internal static TzCommandError GetDirectoryList(TzNetClient TZ_CI)
        {
            return TzCommandError.eInternalError;
        }

        internal static TzCommandError GetVersionList(TzNetClient TZ_CI)
        {
            TZ_CI.CanSaveConfigs = false;

            bool is64 = false;
            // is64 stays false when the Version table lacks a boolean is64 value.
            if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Version", 1, "is64", typeof(bool).ToString()) == TzCommandError.eNone)
            {
                is64 = (bool)TZ_CI.ds_in.Tables["Version"].Rows[0]["is64"];
            }
            DataTable table = new DataTable("Versions");
            table.Columns.Add("version", typeof(string));

            // A missing path or file returns eSetupNotFound before any table is added to the
            // output.
            string setupPath = TzTypesSettings.GetSetupPath(is64);
            if ((setupPath == null) || (!File.Exists(setupPath)))
            {
                return TzCommandError.eSetupNotFound;
            }
            TzVersion version;
            // On a version mismatch the Versions table is still returned, just with no rows.
            if (TzVersionUtils.GetVersion(setupPath, out version) &&
                (version.Value == new Version(TzUtils.GetFileVersion())))
            {
                DataRow row = table.NewRow();
                row["version"] = version.Value.ToString();
                table.Rows.Add(row);
            }

            TZ_CI.AddOutTable(table);
            return TzCommandError.eNone;
        }

        internal static TzCommandError GetSetupFile(TzNetClient TZ_CI)
        {
            TZ_CI.CanSaveConfigs = false;

            TzCommandError terror = SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Version", 1, "version", typeof(string).ToString(), -1);
            if (terror != TzCommandError.eNone) { return terror; }

            string updateVersion = System.IO.Path.GetDirectoryName(TZ_CI.ds_in.Tables["Version"].Rows[0]["version"].ToString().Trim());
            bool is64 = false;
            if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Version", 1, "is64", typeof(bool).ToString()) == TzCommandError.eNone)
            {
                is64 = (bool)TZ_CI.ds_in.Tables["Version"].Rows[0]["is64"];
            }

            TzVersion version;
            string setupPath = TzTypesSettings.GetSetupPath(is64);
            if ((setupPath == null) || (!File.Exists(setupPath)))
            {
                return TzCommandError.eSetupNotFound;
            }

            // All three versions must agree. Otherwise the command still returns eNone but
            // attaches nothing.
            if ((TzVersionUtils.GetVersion(setupPath, out version)) &&
                ((Version)version == new Version(TzUtils.GetFileVersion())) &&
                (new Version(updateVersion) == new Version(TzUtils.GetFileVersion())))
            {
                // withZip is optional. When it is true, the setup is zipped into a temp file and
                // that file is attached instead of the setup itself.
                if (SQLTransaction.CheckOnInputValues(TZ_CI.ds_in, "Version", 1, "withZip", typeof(bool).ToString()) == TzCommandError.eNone &&
                    (bool)TZ_CI.ds_in.Tables["Version"].Rows[0]["withZip"])
                {
                    String zipFilePath = TzTypesSettings.GetTempFileName(false);
                    TzUtils.ZipFile(1, setupPath, zipFilePath);
                    TzQueryAttachment attachment = new TzQueryAttachment("updateFile", zipFilePath, false, 0);
                    attachment.removable = true;
                    TZ_CI.sendQuery.Attachments.Add(attachment);
                }
                else
                {
                    TZ_CI.sendQuery.Attachments.Add(new TzQueryAttachment("updateFile", setupPath, false, 0));
                }
            }
            return TzCommandError.eNone;
        }

        internal static TzCommandError GetFileList(TzNetClient TZ_CI)
        {
            return TzCommandError.eInternalError;
        }

        internal static TzCommandError GetFile(TzNetClient TZ_CI)
        {
            return TzCommandError.eInternalError;
        }

        /// <summary>
        /// Removes from absolutePath the leading part that matches initPath character by character,
        /// treating \ and / as equal, and then one leading separator. For example, "C:\app" with
        /// "C:/app\bin\x.dll" gives "bin\x.dll".
        /// </summary>
        private static string GetRelativePath(string initPath, string absolutePath)
        {
            for (int i = 0; i < initPath.Length; ++i)
            {
                // Stops at the first position where the characters differ, unless both of them are
                // separators.
                if ((initPath[i] != absolutePath[0]) && 
                    (((initPath[i].ToString() != @"\") && 
                        (!(initPath[i].ToString() == @"/"))) || 
                            ((absolutePath[0].ToString() != @"\") && 
                                (!(absolutePath[0].ToString() == @"/")))))
                {
                    break;
                }
                absolutePath = absolutePath.Remove(0, 1);
                // Stops once absolutePath is used up, which covers an initPath longer than
                // absolutePath.
                if (absolutePath.Length == 0)
                {
                    break;
                }
            }

            if (absolutePath.StartsWith("\\") || absolutePath.StartsWith("/"))
            {
                absolutePath = absolutePath = absolutePath.Remove(0, 1);
            }

            return absolutePath;
        }
    }
}
