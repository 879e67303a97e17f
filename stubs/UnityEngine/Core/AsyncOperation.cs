// Stand-in for Unity (UnityEngine): AsyncOperation, work a coroutine can wait for.
namespace UnityEngine {
    /// <summary>Background work; a coroutine yielding it resumes once isDone.</summary>
    public class AsyncOperation : YieldInstruction {
        public virtual bool isDone => true;
    }
}
