using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dashboard.Backend.DAL.Contracts
{
    public interface IRepository<T> where T : class
    {
        /// <summary>
        /// The first matching row (the first row for a null filter), or null.
        /// </summary>
        T Get(Expression<Func<T, bool>> filter = null);
        IList<T> GetList(Expression<Func<T, bool>> filter = null);
        /// <summary>
        /// An untracked query; it stays usable until the repository is disposed.
        /// </summary>
        IQueryable<T> Table(Expression<Func<T, bool>> filter = null);
        /// <summary>
        /// Saves at once and writes the generated key back to the entity; an explicit key is kept.
        /// </summary>
        T Add(T entity);
        T Update(T entity);
        void Delete(T entity);
        void UpdateRange(IEnumerable<T> entities);

        Task<T> GetAsync(Expression<Func<T, bool>> filter = null);
        Task<IList<T>> GetListAsync(Expression<Func<T, bool>> filter = null);
        Task<T> AddAsync(T entity);
        Task<T> UpdateAsync(T entity);
        Task DeleteAsync(T entity);
    }
}
