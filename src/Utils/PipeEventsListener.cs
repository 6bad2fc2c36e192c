using System;
using System.IO;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace ElraVio.Vcp.Utils
{
    /// <summary>
    /// A single server instance serves one client at a time. Each message is everything the client
    /// writes before it closes its end.
    /// </summary>
    internal class PipeEventsListener
    {
        private NamedPipeServerStream serverStream;
        private Task messageWaitTask;
        private Action<string> messageHandler;
        private CancellationTokenSource cancellationTokenSource;

        /// <summary>
        /// Forever awaiting notifications on names pipes.
        /// </summary>
        /// <param name="cancellationToken">External token for stop listening event.</param>
        /// <returns>Awaiting Task.</returns>
        private async Task WaitMessage(CancellationToken cancellationToken)
        {
            while (true)
            {
                try
                {
                    await serverStream.WaitForConnectionAsync(cancellationToken);
                    if(cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    //Message readed. Start message handler and wait again - may be other app wants speak.
                    string message = await new StreamReader(serverStream).ReadToEndAsync();
                    // The handler runs inside the try block, so its exceptions are swallowed and
                    // listening goes on.
                    messageHandler(message);
                }
                catch(Exception)
                {
                    continue;
                }
                finally
                { 
                // Disconnecting frees the single server instance so the next
                // WaitForConnectionAsync can accept a new client.
                serverStream.Disconnect();
                }
            }
        }

        /// <summary>
        /// Stops async listening notifications on names pipes.
        /// </summary>
        public void Stop()
        {
            // Cancels before disposing so a pending wait ends through the token.
            cancellationTokenSource.Cancel();
            serverStream.Dispose();
        }

        /// <summary>
        /// Creates names pipes listener with assotiated message handler.
        /// </summary>
        /// <param name="pipeName">Name of pipe to instantiate.</param>
        /// <param name="messageArrived">Action to do with incoming events.</param>
        public PipeEventsListener(string pipeName, Action<string> messageArrived)
        {
            serverStream = new NamedPipeServerStream(pipeName);
            messageHandler = messageArrived;
            cancellationTokenSource = new CancellationTokenSource();
            // Not awaited: listening starts in the background as soon as the object is
            // constructed.
            WaitMessage(cancellationTokenSource.Token);
        }
    }
}
