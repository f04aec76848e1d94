// Stand-in for Unity ResourceManager (absent here): AsyncOperationHandle, an operation that is already complete (Completed runs a subscriber at once).
using System;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public partial struct AsyncOperationHandle<TObject>
    {
        internal AsyncOperationHandle(TObject result)
        {
            Result = result;
            Status = AsyncOperationStatus.Succeeded;
        }

        public TObject Result { get; }
        public AsyncOperationStatus Status { get; }
        public TObject WaitForCompletion() => Result;

        public event Action<AsyncOperationHandle<TObject>> Completed
        {
            add => value?.Invoke(this);
            remove { }
        }
    }
}
