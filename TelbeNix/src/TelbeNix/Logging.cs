using System;
using System.Text;
using System.Diagnostics;
using IxtaVik;
using System.Threading;
using NLog;
using NLog.LayoutRenderers;
using NLog.Config;

namespace TelbeNix
{
    /// <summary>
    /// Специальный класс для отработки NLog
    /// </summary>
    public class NLogger
    {
        /// <summary>
        /// обекс NLog логирования, с определенным файлов
        /// </summary>
        protected NLog.Logger m_logger;

        /// <summary>
        /// Лог
        /// </summary>
        public NLog.Logger Logger { get {return m_logger;}}

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="loggerName">Имена лог файла</param>
        public NLogger(string loggerName)
        {
            // logDir is global to NLog, so each new NLogger sets it again for the layouts of all
            // loggers.
            NLog.GlobalDiagnosticsContext.Set("logDir",TzTypesSettings.LogDirectory);
            m_logger = NLog.LogManager.GetLogger(loggerName);
        }

        /// <summary>
        /// Makes up to nine attempts and sleeps 1, 2, … 9 ms after each failure, 45 ms at most. A
        /// failure on the last attempt is swallowed, so logging never throws to the caller.
        /// </summary>
        private void LogOnTries(Action actionLog)
        {
            for (int i = 1; i < 10; i++)
            {
                try
                {
                    //Записываем в лог
                    actionLog();
                    break;//... Если всё было верно, то выходим
                }
                catch (ThreadAbortException)
                {
                    // Retrying is pointless here, because the runtime rethrows
                    // ThreadAbortException when this catch block ends.
                    break;
                }
                catch
                {
                    //Иногда записать сразу не удаётся, 
                    //поэтому сделаем несколько попыток.
                }
                Thread.Sleep(i);
            }
        }

        /// <summary>
        /// Информационное сообщение
        /// </summary>
        /// <param name="message">Сообщение пердназначенное для записи</param>
        /// <param name="args">Дополнительные аргументы</param>
        public void LogInfo(string message, params object[] args)
        {
            LogOnTries(() => m_logger.Info(message, args));
        }

        /// <summary>
        /// Информация об ошибках
        /// </summary>
        /// <param name="message">Сообщение пердназначенное для записи</param>
        /// <param name="args">Дополнительные аргументы</param>
        public void LogError(string message, params object[] args)
        {
            LogOnTries(() => m_logger.Error(message, args));
        }
    }

    /// <summary>
    /// Рендер для расстановки табов между столбцоми в логах.
    /// Специально для log2console app
    /// </summary>
    [LayoutRenderer("tab")]
    [ThreadAgnostic]
    public class TabLayoutRenderer : LayoutRenderer
    {
        /// <summary>
        /// Appends the message to the specified <see cref="StringBuilder"/>.
        /// </summary>
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Output of ${tab} in layouts. It does not depend on the logging thread, hence
            // ThreadAgnostic.
            builder.Append("\t");
        }
    }

    /// <summary>
    /// Рендер для расстановки id процесса между столбцоми в логах.
    /// Специально для log2console app
    /// </summary>
    [LayoutRenderer("pid")]
    [ThreadAgnostic]
    public class PIDLayoutRenderer : LayoutRenderer
    {
        /// <summary>
        /// Appends the message to the specified <see cref="StringBuilder"/>.
        /// </summary>
        protected override void Append(StringBuilder builder, LogEventInfo logEvent)
        {
            // Output of ${pid}. The process id is looked up again for every event.
            builder.Append(Process.GetCurrentProcess().Id);
        }
    }
}
