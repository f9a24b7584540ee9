/*
 * Entry point that starts the App, blocks until it exits and returns 0. Any exception that escapes
 * is logged and printed in red by its innermost cause. When a user is at the console the process
 * waits for a key before returning -1.
 */
using System;
using System.Web.Http;
using TelneZaClient;
using Owin;
using Microsoft.Owin;
using Microsoft.AspNet.Identity.Owin;
using Microsoft.Owin.Security.OAuth;
using Microsoft.Owin.Security.Cookies;
using Microsoft.Owin.Security.DataProtection;
using IxvaLia.Middleware;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin.FileSystems;
using System.Xml.XPath;

namespace IxvaLia
{
    class Program
    {
        static int Main()
        {
            try
            {
                var app = new App();

                app.Run(0);
                app.WaitExit();

                return 0;
            }
            catch (Exception err)
            {
                err = err.GetBaseException();

                Logger.LogException("Global app exception", err); 

                Console.ForegroundColor = ConsoleColor.Red;
                Console.WriteLine("Exception: " + err.Message);

                // The key wait is skipped when the process is not interactive, as when it runs as
                // a service, where there is no console to read from.
                if (Environment.UserInteractive)
                {
                    Console.ResetColor();
                    Console.WriteLine("Press any key to exit");

                    Console.ReadKey();
                }

                return -1;
            }
        }
    }
}
