using System.Collections.Generic;

namespace MiteRix.Core.Repositories.Contracts
{
    /// <summary>
    /// Common storage operations. SetUp prepares storage, Close releases it, Clear removes all
    /// items.
    /// </summary>
    public interface IBaseRepository<T>
    {
        void Clear();
        void SetUp();
        void Close();

        int Save(T item);

        void Delete(string id);

        T GetById(string id);

        IList<T> List();

    }
}
