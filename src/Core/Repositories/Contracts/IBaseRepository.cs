/*
 * Generic storage contract with Clear, SetUp and Close lifecycle calls plus save, delete and
 * lookup by string id.
 */
namespace MiteRix.Core.Repositories.Contracts;

public interface IBaseRepository<T>
{
    public void Clear();
    public void SetUp();
    public void Close();

    public int Save(T item);
    public void Delete(string id);
    public T GetById(string id);
    public IList<T> List();
}
