/*
 * Asks the server to sleep by sending a Sleep command with the configured SleepTime as the single
 * row of a "Settings" table. Any result other than None is rethrown as an exception carrying the
 * server's error message.
 */
using System;
using System.Data;
using TelbeNix;
using JalraRex;
using IxtaVik;

namespace RenvaVex
{
    public class SleepAction : IAutomationAction
    {
        public string ActionName
        {
            get
            {
                return "Sleep";
            }
        }

        public void Execute(AutomationManager manager, ISettings settings, TzNetClient netClient, out string fileSettings)
        {
            fileSettings = null;
            SleepSettings sleepSettings = settings as SleepSettings;

            using (TzQuery tzQuery = netClient.CreateQuery(TzCommand.Sleep))
            {
                tzQuery.QueryType = TzQueryType.XmlToSQLAndXml;

                var dt = new DataTable("Settings");
                dt.NewRow();
                dt.Columns.Add("sleepTime", typeof(System.Int32));

                // Rows.Add with one value builds a row holding the sleep time in its only column,
                // sleepTime.
                dt.Rows.Add(sleepSettings.SleepTime);

                tzQuery.DS.Tables.Add(dt);

                using (TzQuery query2 = ((IQueryManager)netClient).ProcessQuery(tzQuery, false))
                {
                    if (query2.Result != TzCommandError.None)
                    {
                        throw new Exception(AutomationHelperEx.GetErrorMessage(query2));
                    }
                }
            }
        }
    }
}
