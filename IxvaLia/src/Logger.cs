/*
 * Writes each message both to the console and to a named NLogger. Error lines appear in red on the
 * console. LogInfo resets the colour after writing, so a colour set through the colour overload
 * lasts for one message only. Format arguments are applied only when some are passed, so a message
 * containing braces but no arguments is written literally.
 */
using System;
using System.Web.Http;

namespace IxvaLia
{
    static class Logger
    {
        private static readonly TelbeNix.NLogger _logger = new TelbeNix.NLogger("RestServer");

        public static void LogException(string message, Exception ex)
        {
            // For an HttpResponseException with a non-empty reason phrase, that phrase replaces
            // the exception message in the log entry.
            string excMessage = ex.Message;

            if (ex is HttpResponseException)
            {
                var err = ex as HttpResponseException;

                if (!string.IsNullOrEmpty(err.Response.ReasonPhrase))
                {
                    excMessage = err.Response.ReasonPhrase;
                }
            }

            LogError($"{message}: {excMessage}");
        }

        public static void LogError(string message, params object[] args)
        {
            Console.ForegroundColor = ConsoleColor.Red;

            if (args.Length == 0)
                Console.WriteLine(message);
            else
                Console.WriteLine(message, args);

            Console.ResetColor();

            if (args.Length == 0)
                _logger.LogError(message);
            else
                _logger.LogError(message, args);
        }

        public static void LogInfo(string message, params object[] args)
        {
            if (args.Length == 0)
                Console.WriteLine(message);
            else
                Console.WriteLine(message, args);

            Console.ResetColor();

            if (args.Length == 0)
                _logger.LogInfo(message);
            else
                _logger.LogInfo(message, args);
        }

        public static void LogInfo(string message, ConsoleColor color, params object[] args)
        {
            Console.ForegroundColor = color;

            LogInfo(message, args);
        }
    }
}
