namespace MiteRix.Core.Services.Contracts
{
    /// <summary>
    /// Generic queue; the type argument of Dequeue has to match the type that was enqueued.
    /// </summary>
    public interface IQueueService
    {
        void Enqueue<T>(T item);
        T Dequeue<T>();
        void Clear();
        int Count();
    }
}
