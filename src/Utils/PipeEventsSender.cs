/*
 * Sends one line of text to a named-pipe server on the local machine, such as a PipeEventsListener
 * in another running instance.
 */
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;

namespace ElraVio.Vcp.Utils
{
    internal static class PipeEventsSender
    {
        public static void SendEvent(string payload, string pipeName)
        {
            using (var pipeStream = new NamedPipeClientStream(".", pipeName, PipeDirection.Out))
            {
                try
                {
                    // With no server accepting within one second, the send is dropped silently.
                    pipeStream.Connect(1000); // Timeout parameter
                }
                catch (System.Exception)
                {
                    return;
                }
                try
                {
                    //Send message.
                    using (var sw = new StreamWriter(pipeStream))
                    {
                        // WriteLine adds a newline to the payload. Disposing the writer flushes
                        // and closes the pipe, which lets the server's ReadToEndAsync complete.
                        sw.WriteLine(payload);
                    }
                }// My server has unexpectedly closed the connection
                catch (IOException)
                {// End of sending task.
                    return;
                }
            }
        }
    }
}
