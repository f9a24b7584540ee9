using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using IxtaVik;

namespace AlmeDex
{
    public delegate void PipeExitHandler();

    /// <summary>
    /// Named pipe through which another program (installer, update) asks the running agent to
    /// close: one line per connection, answered with Success; the line "Close" raises OnExit.
    /// </summary>
    public class PipeServer
    {
        private readonly string pipeName;

        public event PipeExitHandler OnExit;

        /// <summary>A null name means "ObbenixPipe" and the process id, as the REST server names its pipe.</summary>
        public PipeServer(string name)
        {
            pipeName = name ?? "ObbenixPipe" + Process.GetCurrentProcess().Id;
        }

        /// <summary>Serves the pipe in the background until a Close line arrives.</summary>
        public void Listen()
        {
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut))
                        {
                            server.WaitForConnection();
                            string command = new StreamReader(server).ReadLine();
                            if (command == null)
                                continue;
                            var writer = new StreamWriter(server);
                            writer.Write(TzCommandError.Success);
                            writer.Flush();
                            if (command == "Close")
                            {
                                OnExit?.Invoke();
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    TzTypesSettings.OnLogException?.Invoke("PipeServer.Listen", ex, false);
                }
            });
        }
    }
}
