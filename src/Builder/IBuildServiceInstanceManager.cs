/*
 * Declares how build tasks are queued and fetched by a long id, plus an in-progress count.
 */
using System.Threading.Tasks;

namespace MelroVan.ML.Builder
{
    public interface IBuildServiceInstanceManager
    {
        void Queue(long id, Task task);
        Task Dequeue(long id);
        int CountInProgress();
    }
}
