using System;
using System.Collections.Generic;
using System.Windows.Forms;
using IxtaVik;


namespace TelbeNix
{
    public static class Types
    {
        /// <summary>
        /// Returns -1 if passkey, serverAddress, loginName or serverVersion is missing and -2 on any
        /// exception. Otherwise it returns 1 when the update dialog closes with OK and 0 when it
        /// does not.
        /// </summary>
        public static int ObbenixUpdate(List<string> listArgs)
        {
            try
            {
                Application.EnableVisualStyles();

                var args = TzUtils.GetArguments(listArgs);

                if (!args.ContainsKey("passkey") || !args.ContainsKey("serverAddress") || !args.ContainsKey("loginName") || !args.ContainsKey("serverVersion"))
                {
                    return -1;
                }

                var passKey = args["passkey"];
                var serverAddress = args["serverAddress"];
                var loginName = args["loginName"];
                // A malformed version string throws here, and the result is -2.
                var serverVersion = new Version(args["serverVersion"]);

                using (var updateWindow = new UpdateWindow(serverAddress, loginName, passKey, "", false, serverVersion))
                {
                    updateWindow.WithQuestion = false;
                    updateWindow.ShowDialog();
                    return (updateWindow.DialogResult == DialogResult.OK) ? 1 : 0;
                }
            }
            catch (Exception )
            {
                return -2;
            }
        }
    }
}
