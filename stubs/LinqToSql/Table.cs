// Stand-in for System.Data.Linq.Table<TEntity> (LINQ to SQL on the phone): LINQ to Objects over the rows loaded from the XML file.

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace System.Data.Linq
{
    /// <summary>A table of a DataContext; queries run over the rows this context has loaded or inserted.</summary>
    public sealed class Table<TEntity> : IQueryable<TEntity>, IQueryable, IEnumerable<TEntity>, IEnumerable
        where TEntity : class
    {
        private readonly DataContext context;
        private readonly TableData data;
        private readonly EnumerableQuery<TEntity> query;

        internal Table(DataContext context, TableData data)
        {
            this.context = context;
            this.data = data;
            // The query wraps a plain (non-IQueryable) sequence over this table, so LINQ runs as
            // LINQ to Objects and every query enumerates the table through GetEnumerator.
            query = new EnumerableQuery<TEntity>(Enumerate());
        }

        /// <summary>Adds the entity to the table at the next SubmitChanges.</summary>
        public void InsertOnSubmit(TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            context.CheckNotDisposed();
            if (data.Snapshots.ContainsKey(entity))
            {
                // Already in the table: inserting again only cancels a pending delete.
                DataContext.RemoveReference(data.Deletes, entity);
                return;
            }
            if (DataContext.IndexOfReference(data.Inserts, entity) < 0)
                data.Inserts.Add(entity);
        }

        /// <summary>Removes the entity's row (found by primary key) at the next SubmitChanges.</summary>
        public void DeleteOnSubmit(TEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException("entity");
            context.CheckNotDisposed();
            if (DataContext.RemoveReference(data.Inserts, entity))
                return;
            if (DataContext.IndexOfReference(data.Deletes, entity) < 0)
                data.Deletes.Add(entity);
        }

        /// <summary>Enumerates a copy of the rows, so the table may change while it is enumerated.</summary>
        public IEnumerator<TEntity> GetEnumerator()
        {
            context.CheckNotDisposed();
            TEntity[] rows = new TEntity[data.Rows.Count];
            for (int i = 0; i < rows.Length; i++)
                rows[i] = (TEntity)data.Rows[i];
            return ((IEnumerable<TEntity>)rows).GetEnumerator();
        }

        private IEnumerable<TEntity> Enumerate()
        {
            foreach (TEntity entity in this)
                yield return entity;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        Type IQueryable.ElementType
        {
            get { return typeof(TEntity); }
        }

        Expression IQueryable.Expression
        {
            get { return ((IQueryable)query).Expression; }
        }

        IQueryProvider IQueryable.Provider
        {
            get { return query; }
        }
    }
}
