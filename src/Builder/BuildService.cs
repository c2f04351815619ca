using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MelroVan.ML.Contracts;
using MelroVan.ML.Core.Engines;

namespace MelroVan.ML.Builder
{
    /// <summary>
    /// The instance LocalMachineServer serves: Build and Eval are its JSON-RPC methods, and it
    /// tracks the task of each connection the server queues.
    /// </summary>
    public class BuildService : IBuildServiceInstanceManager
    {
        private readonly ConcurrentDictionary<long, Task> _tasks = new ConcurrentDictionary<long, Task>();

        public void Queue(long id, Task task)
        {
            _tasks[id] = task;
        }

        public Task Dequeue(long id)
        {
            _tasks.TryRemove(id, out Task task);
            return task;
        }

        public int CountInProgress()
        {
            return _tasks.Values.Count(t => !t.IsCompleted);
        }

        public void Build(BuilderArguments arguments, IProgress<object> progress)
        {
            BuilderFactory.Create(ParametersFactory.Create(arguments)).Run(progress);
        }

        public IDictionary<string, object> Eval(EvalEngineArguments arguments, string input)
        {
            return arguments.Eval(input);
        }
    }
}
