/*
 * Carries JSON-RPC calls between processes on the same machine over a named pipe whose name comes
 * from a parent process id. The client and server must be built with the same id so that
 * GetServerPipeName gives both the same pipe name. The client opens a new pipe connection for
 * every call, sends one request by method name and disposes the connection when the reply arrives.
 * The server keeps accepting connections until Shutdown is called. It gives each connection its
 * own JSON-RPC listener task and numbered id, and registers that task with the manager until the
 * connection ends.
 */
using MelroVan.ML.Builder;
using StreamJsonRpc;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;

namespace MelroVan.ML.Comms
{
    public class LocalMachineClient
    {
        private readonly string _pipeName = null;

        public LocalMachineClient(long parentProcessId)
        {

            _pipeName = GetServerPipeName(parentProcessId);            
        }

        /// <summary>
        /// Blocks on the async call with Result, so any failure surfaces wrapped in an
        /// AggregateException.
        /// </summary>
        public TResult Invoke<TResult>(string name, object[] arguments, IProgress<object> callback = null, int timeout = Timeout.Infinite)
        {
            return InvokeAsync<TResult>(name, arguments, callback, timeout).Result;
        }
        /// <summary>
        /// The timeout applies only to connecting, in milliseconds; once connected, the remote call
        /// has no time limit here.
        /// </summary>
        public async Task<TResult> InvokeAsync<TResult>(string name, object[] arguments, IProgress<object> callback = null, int timeout = Timeout.Infinite)
        {
            using (NamedPipeClientStream stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                await stream.ConnectAsync(timeout);
                JsonRpc remoteProvider = JsonRpc.Attach(stream);
                if (callback==null)
                    return await  remoteProvider.InvokeAsync<TResult>(name, arguments);
                List<object> parameters = new List<object>();
                parameters.AddRange(arguments);
                // The callback is always appended as the last argument, so the remote method must
                // take its progress parameter last; StreamJsonRpc forwards the reports it sends
                // back to this IProgress.
                parameters.Add(callback);
                return await remoteProvider.InvokeAsync<TResult>(name, parameters.ToArray());

            }


        }

        public void Invoke(string name, object[] arguments, IProgress<object> callback = null, int timeout = Timeout.Infinite)
        {

            // GetAwaiter().GetResult() rethrows the original exception instead of an
            // AggregateException, unlike the generic Invoke.
            InvokeAsync(name, arguments, callback, timeout).GetAwaiter().GetResult();
        }
        public async Task InvokeAsync(string name, object[] arguments, IProgress<object> callback = null, int timeout = Timeout.Infinite)
        {
            using (NamedPipeClientStream stream = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                await stream.ConnectAsync(timeout);
                JsonRpc remoteProvider = JsonRpc.Attach(stream);
                if (callback == null)
                {
                    await remoteProvider.InvokeAsync(name, arguments);
                }
                else
                {
                    List<object> parameters = new List<object>();
                    parameters.AddRange(arguments);
                    parameters.Add(callback);
                    await remoteProvider.InvokeAsync(name, parameters.ToArray());
                }
               
            }


        }

        /// <summary>
        /// For example, parent id 1234 gives the pipe name BuildServer1234.
        /// </summary>
        internal static string GetServerPipeName(long parentProcessId)
        {
            return string.Format("BuildServer{0}", parentProcessId);
        }
    }

    /// <summary>
    /// The Server that can be used by the Local Machine based interprocess communication from the client
    /// </summary>
    public class LocalMachineServer
    {

        #region "private members"
        private readonly object _serverInstance = null;
        private readonly CancellationTokenSource _cancellation = null;
        private readonly string _pipeName = null;
        private readonly IBuildServiceInstanceManager _manager = null;
        #endregion

        #region "Constructor"
        /// <summary>
        /// Constructs the class object
        /// </summary>
        /// <param name="serverInstance">The instance to be exposed as service</param>
        /// <param name="parentProcessId">If any parent process Id exposes</param>
        public LocalMachineServer(object serverInstance, long parentProcessId)
        {
            _pipeName = LocalMachineClient.GetServerPipeName(parentProcessId);
            _serverInstance = serverInstance;
            _cancellation = new CancellationTokenSource();
            // The instance must implement IBuildServiceInstanceManager, or this cast throws
            // InvalidCastException and the server is never built.
            _manager = (IBuildServiceInstanceManager)serverInstance;
        }
        #endregion

        /// <summary>
        /// To shutdown the server
        /// </summary>
        public void Shutdown()
        {
            // This only ends the accept loop in Start; connections already being served are not
            // closed here.
            _cancellation.Cancel();
        }
        /// <summary>
        /// To start the server (Server mode)
        /// </summary>
        public async Task Start()
        {
            object syncRoot = new object();
            long clientId = 0;
            while (!_cancellation.IsCancellationRequested)
            {

                Console.WriteLine("Waiting for client to make a connection...");
                // A new server stream is created for each connection, and
                // MaxAllowedServerInstances lets several clients stay connected at once.
                NamedPipeServerStream stream = new NamedPipeServerStream(_pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);

                try
                {
                    await stream.WaitForConnectionAsync(_cancellation.Token);
                }
                catch (OperationCanceledException)
                {
                    // A stream that never connected is not handed on, so it is disposed here
                    // before the loop ends.
                    stream.Dispose();
                    break;
                }

                lock (syncRoot)
                {
                    // Ids start at 1 and go up by one per accepted connection.
                    clientId++;

                    // The task is started and not awaited, so the loop goes straight back to
                    // waiting while this client is served.
                    Task task = ResponseToRpcRequestsAsync(stream, clientId);
                    _manager.Queue(clientId, task);
                }
            }

        }

        private async Task ResponseToRpcRequestsAsync(NamedPipeServerStream stream, long clientId)
        {
            Console.WriteLine(string.Format("Connection request #{0} received. Spinning off an async Task to cater to requests.", clientId));
            JsonRpc rpcListener = JsonRpc.Attach(stream, _serverInstance);
            Console.WriteLine(string.Format("JSON-RPC listener attached to #{0}. Waiting for requests...", clientId));

            try
            {
                // Completion finishes when the client disconnects or the connection fails.
                await rpcListener.Completion;
            }
            finally
            {
                // Runs in finally so the connection's entry is removed from the manager even if
                // Completion faults.
                _manager.Dequeue(clientId);
            }
            Console.WriteLine(string.Format("Connection #{0} terminated.", clientId));
        }

    }
}
