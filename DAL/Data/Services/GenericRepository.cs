/*
 * Implements IRepository for any entity over any context type that has a parameterless
 * constructor. Get, GetList and their async forms read inside a context that is disposed before
 * they return, so their results are already materialized and detached. Add, Update, Delete and
 * UpdateRange set an entry state and save at once. Add also checks whether the caller supplied an
 * identity value and, on SQL Server, wraps that insert in IDENTITY_INSERT. Table is the only
 * method that keeps state: a context held until Dispose.
 */
using Dashboard.Backend.DAL.Contracts;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Dashboard.Backend.DAL.Data.Services
{
    /// <summary>
    /// Each read and write uses its own context: reads are untracked, and a write attaches only
    /// the given entity (not the entities its navigations hold) and saves at once.
    /// </summary>
    public class GenericRepository<TEntity, TContext> : IRepository<TEntity>, IDisposable
        where TEntity : class
        where TContext : DbContext, new()
    {
        /// <summary>
        /// Behind the queries that Table returns, which run after Table returns.
        /// </summary>
        private TContext _tableContext;

        /// <summary>
        /// No Include is applied, so navigation properties come back unset.
        /// </summary>
        public TEntity Get(Expression<Func<TEntity, bool>> filter = null)
        {
            using var context = new TContext();
            var query = context.Set<TEntity>().AsNoTracking();
            // No order is applied, so the first row is whichever row the database returns first.
            return filter == null ? query.FirstOrDefault() : query.FirstOrDefault(filter);
        }

        public IList<TEntity> GetList(Expression<Func<TEntity, bool>> filter = null)
        {
            using var context = new TContext();
            var query = context.Set<TEntity>().AsNoTracking();
            // ToList runs the query before the using block disposes the context.
            return (filter == null ? query : query.Where(filter)).ToList();
        }

        public IQueryable<TEntity> Table(Expression<Func<TEntity, bool>> filter = null)
        {
            // Created on the first call and shared by every later Table call until Dispose; the
            // next call after that creates a new one.
            _tableContext ??= new TContext();
            var query = _tableContext.Set<TEntity>().AsNoTracking();
            return filter == null ? query : query.Where(filter);
        }

        public TEntity Add(TEntity entity)
        {
            using var context = new TContext();
            var entry = context.Entry(entity);
            // The Added state is set before the key check because this is when a zero key receives
            // a temporary value, while a nonzero key keeps its own.
            entry.State = EntityState.Added;
            var identityTable = ExplicitIdentityTable(context, entry);
            if (identityTable == null)
            {
                // SaveChanges writes the generated key into the same instance that is returned.
                context.SaveChanges();
                return entity;
            }

            // SQL Server takes an explicit identity value only with IDENTITY_INSERT on, which
            // holds for the session: the transaction keeps the connection open.
            // The table name comes from the model, not from input.
            string identityOn = "SET IDENTITY_INSERT " + identityTable + " ON", identityOff = "SET IDENTITY_INSERT " + identityTable + " OFF";
            // Example: a Component with COM_ID 5 on SQL Server gives [dbo].[COM_COMPONENT], and
            // the insert runs between SET IDENTITY_INSERT [dbo].[COM_COMPONENT] ON and OFF.
            using var transaction = context.Database.BeginTransaction();
            context.Database.ExecuteSqlRaw(identityOn);
            context.SaveChanges();
            context.Database.ExecuteSqlRaw(identityOff);
            // If SaveChanges throws, Commit is skipped and disposing the transaction rolls it
            // back.
            transaction.Commit();
            return entity;
        }

        public TEntity Update(TEntity entity)
        {
            using var context = new TContext();
            // Modified marks every mapped column, so the whole row is overwritten with the
            // entity's values, including nulls the caller left unset.
            context.Entry(entity).State = EntityState.Modified;
            context.SaveChanges();
            return entity;
        }

        public void Delete(TEntity entity)
        {
            using var context = new TContext();
            // The delete matches by key; if no row matches, SaveChanges throws
            // DbUpdateConcurrencyException.
            context.Entry(entity).State = EntityState.Deleted;
            context.SaveChanges();
        }

        public void UpdateRange(IEnumerable<TEntity> entities)
        {
            using var context = new TContext();
            foreach (var entity in entities)
            {
                // Two entities with the same key make this line throw, because one context tracks
                // one instance per key. An empty sequence saves nothing.
                context.Entry(entity).State = EntityState.Modified;
            }
            context.SaveChanges();
        }

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> filter = null)
        {
            using var context = new TContext();
            var query = context.Set<TEntity>().AsNoTracking();
            return filter == null ? await query.FirstOrDefaultAsync() : await query.FirstOrDefaultAsync(filter);
        }

        public async Task<IList<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> filter = null)
        {
            using var context = new TContext();
            var query = context.Set<TEntity>().AsNoTracking();
            return await (filter == null ? query : query.Where(filter)).ToListAsync();
        }

        /// <summary>
        /// Follows the same flow as Add. await using disposes the transaction asynchronously, with
        /// the same rollback if the save fails.
        /// </summary>
        public async Task<TEntity> AddAsync(TEntity entity)
        {
            using var context = new TContext();
            var entry = context.Entry(entity);
            entry.State = EntityState.Added;
            var identityTable = ExplicitIdentityTable(context, entry);
            if (identityTable == null)
            {
                await context.SaveChangesAsync();
                return entity;
            }

            string identityOn = "SET IDENTITY_INSERT " + identityTable + " ON", identityOff = "SET IDENTITY_INSERT " + identityTable + " OFF";
            await using var transaction = await context.Database.BeginTransactionAsync();
            await context.Database.ExecuteSqlRawAsync(identityOn);
            await context.SaveChangesAsync();
            await context.Database.ExecuteSqlRawAsync(identityOff);
            await transaction.CommitAsync();
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity)
        {
            using var context = new TContext();
            context.Entry(entity).State = EntityState.Modified;
            await context.SaveChangesAsync();
            return entity;
        }

        public async Task DeleteAsync(TEntity entity)
        {
            using var context = new TContext();
            context.Entry(entity).State = EntityState.Deleted;
            await context.SaveChangesAsync();
        }

        public void Dispose()
        {
            // Only Table's context is held, so only it needs disposing; setting it to null lets
            // Table start over.
            _tableContext?.Dispose();
            _tableContext = null;
        }

        /// <summary>
        /// The delimited table name when the added entity carries its own identity value on SQL
        /// Server; otherwise null (a zero key gets a temporary value and is generated; SQLite
        /// takes explicit keys as they are).
        /// </summary>
        private static string ExplicitIdentityTable(TContext context, EntityEntry<TEntity> entry)
        {
            // Example: COM_ID 0 received a temporary value when marked Added, so this is false and
            // null is returned. COM_ID 5 is not temporary, so this is true.
            var explicitKey = entry.Metadata.FindPrimaryKey().Properties
                .Any(p => p.ValueGenerated == ValueGenerated.OnAdd && !entry.Property(p.Name).IsTemporary);
            if (!explicitKey || !context.Database.IsSqlServer())
            {
                return null;
            }

            // For COM_COMPONENT in schema dbo, this yields [dbo].[COM_COMPONENT].
            return context.GetService<ISqlGenerationHelper>()
                .DelimitIdentifier(entry.Metadata.GetTableName(), entry.Metadata.GetSchema());
        }
    }
}
