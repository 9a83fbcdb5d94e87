/*
 * Generic queue contract whose enqueue and dequeue take the item type on each call.
 */
namespace MiteRix.Core.Services.Contracts;

public interface IQueueService
{
    void Enqueue<T>(T item);
    T Dequeue<T>();
    void Clear();
    int Count();
}
