/*
 * Converts automation task lists to and from indented XML text, reads the FrequencyResolver
 * attribute attached to an enum member, and builds a companion object for a settings object. The
 * companion's type name is the settings type's full name with its trailing "Settings" swapped for
 * "Action" or "Setup". That name is resolved through ReflectionHelper and instantiated with its
 * parameterless constructor.
 */
namespace RenvaVex
{
	using System;
	using System.IO;
	using System.Collections.Generic;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Text;

	public class AutomationHelper
	{
        /// <summary>
        /// These are the suffixes GetSubSettingsFromSettings swaps, and the first must end the
        /// settings type's full name for any swap to happen.
        /// </summary>
        public const string _settingsName = "Settings";
        public const string _actionName = "Action";
        public const string _setupName = "Setup";

        #region Frequency Helpers

        public static FrequencyResolver GetFrequencyAttribute (Enum enumField)
        {
            // Looks up the enum field whose name matches the value's text and returns its
            // FrequencyResolver attribute, or null when that member carries none.
            return System.Attribute.GetCustomAttribute(enumField.GetType().GetField(enumField.ToString()),
                    typeof(FrequencyResolver)) as FrequencyResolver;
        }

        #endregion

        public static string SaveTasks (List<AutomationTask> tasks)
        {
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<AutomationTask>));

            using (StringWriter stringwriter = new StringWriter())
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;

                // The writer is disposed before the StringWriter is read, so everything it
                // buffered has reached the string.
                using (XmlWriter writer = XmlWriter.Create(stringwriter, settings)) 
                {
                    mySerializer.Serialize(writer, tasks);
                }

                return stringwriter.ToString();
            }
        }


        public static List<AutomationTask> LoadTasks (String tasks)
        {
            XmlSerializer ser = new XmlSerializer(typeof(List<AutomationTask>));
            using (StringReader reader = new StringReader(tasks))
            {
                return ser.Deserialize(reader) as List<AutomationTask>;
            }
        }

        #region Settings Helpers

        public static object GetActionFromSettings(AutomationTask task)
        {
            return GetActionFromSettings(task.Settings);
        }

        public static object GetActionFromSettings(IActionSettings settings)
        {
            return GetSubSettingsFromSettings(settings, _settingsName, _actionName);
        }

        public static object GetSetupFromSettings(IActionSettings settings)
        {
            return GetSubSettingsFromSettings(settings, _settingsName, _setupName);
        }


        public static object GetSubSettingsFromSettings(ISettings settings, string replaceFrom, string replaceTo)
        {
            string settingsTypeName = settings.GetType().FullName;

            StringBuilder sb = new StringBuilder(settingsTypeName);
            // Only the last replaceFrom.Length characters are searched, so just a trailing suffix
            // changes: "RenvaVex.MailSettings" becomes "RenvaVex.MailAction", while a name not
            // ending in the suffix passes through unchanged.
            sb.Replace(replaceFrom, replaceTo, settingsTypeName.Length - replaceFrom.Length, replaceFrom.Length);

            Type actionType = ReflectionHelper.GetTypeFrom(sb.ToString(), null);

            return Activator.CreateInstance(actionType);
        }        

        #endregion
    }
}
