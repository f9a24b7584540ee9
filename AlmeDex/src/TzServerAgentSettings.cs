/*
 * Extends TzClientManagerSettings for the server agent, giving it its own registry key, XML
 * settings path, ID and default system login. It adds a per-user autostart flag that is kept out
 * of XML and stored instead as a value in the current user's 32-bit Run key. OnLoad reads that
 * value after the base load, and Save writes it only after the base save succeeds. Registry errors
 * in both places are swallowed and never affect what the methods return.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Microsoft.Win32;
using IxtaVik;

namespace AlmeDex
{
    public class TzServerAgentSettings : TzClientManagerSettings
    {
        [XmlIgnore]
        public bool AutoStart;

        public int MaxCountVisibleCommands = 1000;

        public override string DefLoginName => TzTypesSettings.SysLogin;
        public override string DefPassword => TzTypesSettings.SysPassword;
        public override SettingsKind Type => SettingsKind.Server;
        public override string LoginApp => "AlmeDex";

        protected override string REG_KEY => @"Software\Obbenix Software\Obbenix\AlmeDex";
        protected override string SettingsPath => TzTypesSettings.ObbenixAgentSettingsXML;
        protected override Guid ID => new Guid("88C3ECB8-35A5-4A02-B404-BF14710E7709");



        /// <summary>
        /// Runs the base reset first, then switches system-login mode back on.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            IsSysLogin = true;
        }
        protected override void Init()
        {
            base.Init();
            AutoStart = false;
        }
        public override void OnLoad()
        {
            base.OnLoad();
            try
            {
                using (var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                using (var subKey = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", false))
                if (subKey != null)
                {
                    // Autostart is on exactly when a value named AlmeDex exists in the Run key;
                    // its data is not checked.
                    var names = new List<string>(subKey.GetValueNames());
                    AutoStart = names.Contains("AlmeDex");
                    subKey.Close();
                }

            }
            catch { }
        }
        public override bool Save(bool throwException = false)
        {
            // The Run key is only touched when the base save succeeded, and its outcome never
            // changes the returned result.
            bool result = base.Save(throwException);
            if (result)
            {
                try
                {
                    using (var root = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))

                    using (var subKey = root.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
                    if (subKey != null)
                    {
                        if (AutoStart)
                        {
                            // The path is quoted so that Windows reads a path containing spaces as
                            // one executable.
                            subKey.SetValue("AlmeDex", "\"" + TzTypesSettings.AlmeDexPath + "\"");
                        }
                        else
                        {
                            // Passing false avoids an exception when the value is absent, so
                            // turning autostart off twice is harmless.
                            subKey.DeleteValue("AlmeDex", false);
                        }
                    }
                }
                catch { }
            }
            return result;
        }
        protected override bool LoadValue(RegistryKey key, string keyValueName)
        {
            switch (keyValueName)
            {
                case "MAXCOUNTVISIBLECOMMANDS":
                    // If the value is missing, the current field value is kept as the default. A
                    // value not stored as an integer fails the cast.
                    MaxCountVisibleCommands = (int)key.GetValue(keyValueName, MaxCountVisibleCommands);
                    return true;
                default:
                    // Any other value name is passed on to the base class.
                    return base.LoadValue(key, keyValueName);
            }
        }
    }
}
