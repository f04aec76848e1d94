// Stand-in for Unity ResourceManager (absent here): AsyncOperationStatus.
namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }
}
