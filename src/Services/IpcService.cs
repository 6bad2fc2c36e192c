/*
 * Connects as a named-pipe client to two local pipes. A background loop, started by the
 * constructor, keeps reconnecting to the analytics pipe and reading text lines. A separate
 * one-shot connection writes a single settings message to the other pipe. Incoming lines whose
 * first semicolon-separated token is analytics_handler are republished through the Prism event
 * aggregator as a CameraEvent, with that prefix removed. Outgoing messages are the
 * settings_updated keyword followed by the changed property names, each preceded by a semicolon.
 */
using ElraVio.Vcp.Events;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;

namespace ElraVio.Vcp.Services
{
    public class IpcService: IIpcService
    {
        private readonly ILoggerService _logger;
        private Task _readTask = null;
        /// <summary>
        /// Loop flag for WaitNotification. It starts true so reading begins at once. Clearing it
        /// stops the loop only after the current connection closes or a connect attempt times out,
        /// because the flag is checked only between connections.
        /// </summary>
        public bool IsRunning { get; set; } = true;
        private readonly IEventAggregator _ea;

        private const string PIPE_NAME = "remoteFacePipe";
        private const string ANALYTICS_PIPE_NAME = "remoteFacePipeAnalytics";
        /// <summary>
        /// Connect timeout in milliseconds, used for both pipes.
        /// </summary>
        private const int TIMEOUT_MSEC = 3000;

        private enum MessageType
        {
            SETTINGS_UPDATED = 0
        }

        /// <summary>
        /// Maps each MessageType to the keyword that starts an outgoing message.
        /// </summary>
        Dictionary<MessageType, string> message = new Dictionary<MessageType, string>()
        {
            { MessageType.SETTINGS_UPDATED, "settings_updated" }
        };
        public IpcService(ILoggerService logger, IEventAggregator eventAggregator)
        {
            _logger = logger;
            _ea = eventAggregator;
            // Runs the read loop on a thread-pool task so the constructor returns at once. An
            // exception not caught inside WaitNotification is stored in _readTask rather than
            // thrown here.
            _readTask = Task.Run(async () =>
            {
                await WaitNotification();
            });
        }
        
        private void HandleMessage(string msg)
        {
            // Example: 'analytics_handler;face;1' splits into three tokens, so the published
            // payload is 'face;1'. A line with no semicolon yields one token and is ignored.
            var tokens = msg.Split(';');
            if (tokens.Length>1 && tokens[0] == "analytics_handler")
            {
                // Taking the substring after the first token and its separator keeps any later
                // semicolons in the payload intact.
                _ea.GetEvent<CameraEvent>().Publish(msg.Substring(tokens[0].Length+1));
            }
        }

        private async Task WaitNotification()
        {
            while (IsRunning)
            {
                // A new inbound client is created on each pass and disposed at the end of that
                // pass, whether or not it connected.
                using (var pipeClient = new NamedPipeClientStream(".", ANALYTICS_PIPE_NAME, PipeDirection.In))
                {
                    try
                    {   
                        // Waits up to the timeout for the server. On any failure the exception is
                        // only traced, and the loop retries straight away.
                        await pipeClient.ConnectAsync(TIMEOUT_MSEC);
                    }
                    catch (Exception ex)
                    {
                        _logger.Logger.Trace(ex, "Client exception.");
                        continue;
                    }
                    _logger.Logger.Info("Client connected.");
                    
                    try
                    {
                        using (StreamReader sr = new StreamReader(pipeClient))
                        {
                            // ReadLineAsync returns null at end of stream. Null and empty lines
                            // are skipped, and the loop ends once the server disconnects.
                            while (pipeClient.IsConnected)
                            {                           
                                var result = await sr.ReadLineAsync();
                                if (!string.IsNullOrEmpty(result)) 
                                {
                                    HandleMessage(result);
                                }
                            }                                                     
                        }
                    }
                    // Catch the IOException that is raised if the pipe is broken or disconnected.
                    catch (IOException e)
                    {
                        _logger.Logger.Error("ERROR: {0}", e.Message);
                    }
                    
                }
            }
        }

        /// <summary>
        /// Opens an outbound connection for a single message and disposes it afterwards. A connect
        /// timeout is logged and the message is dropped, while other connect failures reach the
        /// caller.
        /// </summary>
        private async Task SendNotification(string message)
        {
            using (var pipeClient = new NamedPipeClientStream(".", PIPE_NAME, PipeDirection.Out))
            {
                try
                {                    
                    await pipeClient.ConnectAsync(TIMEOUT_MSEC);
                }
                catch (TimeoutException ex)
                {
                    _logger.Logger.Error(ex, "Client timeout exception.");
                    return;
                }
                _logger.Logger.Info("Client connected.");
                try
                {
                    using (StreamWriter sw = new StreamWriter(pipeClient, System.Text.Encoding.Default))
                    {
                        // AutoFlush pushes the line into the pipe as soon as it is written, before
                        // the writer and the pipe are disposed.
                        sw.AutoFlush = true;
                        await sw.WriteLineAsync(message);                        
                    }
                }
                // Catch the IOException that is raised if the pipe is broken or disconnected.
                catch (IOException e)
                {
                    _logger.Logger.Error("ERROR: {0}", e.Message);
                }
            }
        }

        public async Task NotifySettingsUpdated(List<string> updatedProperties)
        {
            // Example: ['camera_name', 'record_video'] produces
            // 'settings_updated;camera_name;record_video'. An empty list sends only the keyword.
            var str = new System.Text.StringBuilder();
            str.Append(message[MessageType.SETTINGS_UPDATED]);
            foreach(var prop in updatedProperties)
            {
                str.Append(";");
                str.Append(prop);
            }
            await SendNotification(str.ToString());
        }
    }
}
