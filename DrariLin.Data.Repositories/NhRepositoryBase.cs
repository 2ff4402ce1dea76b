/*
 * Gives repositories generic NHibernate data access: loading by id, equality and criterion
 * queries, ordering, paging, counts, sums, saves and deletes, plus raw SQL. Every member works on
 * the session of the unit of work stored for the calling thread, so NhUnitOfWork.Current must be
 * set and begun first. Some query methods log exceptions and return null or 0, while others let
 * NHibernate exceptions reach the caller.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Repositories;
using log4net;
using NHibernate;
using NHibernate.Criterion;

namespace DrariLin.Data.Repositories
{
    public abstract class NhRepositoryBase : IRepository
    {
        /// <summary>
        /// Read afresh on each use, so a repository follows whichever unit of work is current on
        /// the calling thread, not the one present when the repository was built.
        /// </summary>
        protected ISession Session => NhUnitOfWork.Current.Session;

        public ISession CurrentSession()
        {
            return Session;
        }

        /// <summary>
        /// Clear detaches every loaded entity and discards changes not yet flushed.
        /// </summary>
        public void SessionClear()
        {
            Session.Clear();
        }

        /// <summary>
        /// Ids of 0 or less return null without touching the session. Otherwise Load is used, which
        /// can hand back a proxy and report a missing row only when the proxy is first used; any
        /// exception thrown here is logged and turned into null.
        /// </summary>
        public object GetObjectById(Type type, int id)
        {
            try
            {
                if (id > 0)
                {
                    var session = Session;
                    // The shared session gets its flush mode back, so later queries in the same
                    // unit of work still flush pending changes before running.
                    var flushMode = session.FlushMode;
                    // Commit mode keeps this call from flushing pending changes of the unit of
                    // work.
                    session.FlushMode = FlushMode.Commit;
                    try
                    {
                        return session.Load(type, id);
                    }
                    finally
                    {
                        session.FlushMode = flushMode;
                    }
                }

                return null;
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <summary>
        /// Get returns the default of T when no row has this id.
        /// </summary>
        public T GetById<T>(int id)
        {
            return Session.Get<T>(id);
        }

        /// <summary>
        /// With allowNull false this goes through the Load path above; with true it uses Get, which
        /// returns null for a missing row and skips both the id check and the flush mode change.
        /// </summary>
        public object GetObjectById(Type type, int id, bool allowNull)
        {
            if (!allowNull)
            {
                return GetObjectById(type, id);
            }

            return Session.Get(type, id);
        }

        /// <summary>
        /// UniqueResult gives null when nothing matches and throws when more than one row matches;
        /// that exception is not caught here.
        /// </summary>
        public object GetObjectByDescription(Type type, string propertyName, string description)
        {
            var criteria = Session.CreateCriteria(type);

            criteria.Add(Restrictions.Eq(propertyName, description));

            return criteria.UniqueResult();
        }

        public IList GetObjectByProperty(Type type, string propertyName, object value)
        {
            var criteria = Session.CreateCriteria(type);

            criteria.Add(Restrictions.Eq(propertyName, value));

            return criteria.List();
        }

        /// <summary>
        /// Passing null as the params array leaves sortProperties null, so no ordering is added.
        /// </summary>
        public IList GetAll(Type type)
        {
            return GetAll(type, null);
        }

        public IList<T> GetAll<T>()
        {
            return GetAll<T>(null);
        }

        /// <summary>
        /// Each property adds an ascending order in the given sequence, so "Name", "Id" sorts by
        /// Name and then by Id. Failures are logged and give null, whereas the Type overload below
        /// lets them propagate.
        /// </summary>
        public IList<T> GetAll<T>(params string[] sortProperties)
        {
            try
            {
                var criteria = Session.CreateCriteria(typeof(T));

                if (sortProperties != null)
                {
                    foreach (var propertyName in sortProperties)
                    {
                        criteria.AddOrder(Order.Asc(propertyName));
                    }
                }

                return criteria.List<T>();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        public IList GetAll(Type type, params string[] sortProperties)
        {
            var criteria = Session.CreateCriteria(type);

            if (sortProperties != null)
            {
                foreach (var propertyName in sortProperties)
                {
                    criteria.AddOrder(Order.Asc(propertyName));
                }
            }

            return criteria.List();
        }

        public IList<Person> GetAllPerson()
        {
            return Session.QueryOver<Person>().List();
        }

        /// <summary>
        /// Changes reach the database when the session flushes, at the latest when the unit of work
        /// commits.
        /// </summary>
        public virtual void SaveOrUpdateObject(object obj)
        {
            Session.SaveOrUpdate(obj);
        }

        public virtual void SaveObject(object obj)
        {
            Session.Save(obj);
        }

        public virtual void UpdateObject(object obj)
        {
            Session.Update(obj);
        }

        public virtual void DeleteObject(object obj)
        {
            Session.Delete(obj);
        }

        /// <summary>
        /// Same effect as DeleteObject, but not virtual, so a subclass override of DeleteObject
        /// does not apply here.
        /// </summary>
        public void MarkForDeletion(object obj)
        {
            Session.Delete(obj);
        }

        public int Count(Type type)
        {
            var criteria =
                Session.CreateCriteria(type).SetProjection(Projections.RowCount());
            return Convert.ToInt32(criteria.List()[0]);
        }

        /// <summary>
        /// A null criterion selects every row of the type, and orders are applied in the given
        /// sequence. Failures are logged and give null.
        /// </summary>
        public IList GetObjectByCriterion(Type objectType, ICriterion criterion, params Order[] orders)
        {
            try
            {
                var criteria = Session.CreateCriteria(objectType);
                if (criterion != null)
                {
                    criteria.Add(criterion);
                }

                if (orders.Length != 0)
                {
                    foreach (var order in orders)
                    {
                        criteria.AddOrder(order);
                    }
                }

                return criteria.List();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        /// <param name="objectType">object type.</param>
        /// <param name="criterion">search condition(can be null).</param>
        /// <param name="pageIndex">page index, 0 based, less than 0 is treated as 0.</param>
        /// <param name="pageSize">page size, 0 or less will get whole result.</param>
        /// <param name="orders">result orders.</param>
        public IList GetObjectByCriterionPaged(Type objectType, ICriterion criterion, int pageIndex, int pageSize,
            params Order[] orders)
        {
            try
            {
                if (pageIndex < 0)
                {
                    pageIndex = 0;
                }

                var criteria = Session.CreateCriteria(objectType);
                if (criterion != null)
                {
                    criteria.Add(criterion);
                }

                var isOrderSet = false;
                if (orders.Length != 0)
                {
                    foreach (var order in orders)
                    {
                        if (order != null)
                        {
                            criteria.AddOrder(order);
                            isOrderSet = true;
                        }
                    }
                }

                if (pageSize > 0)
                {
                    criteria.SetMaxResults(pageSize);
                    // Pages start at pageSize times pageIndex: with pageSize 20 and pageIndex 2
                    // the query skips 40 rows and returns rows 41 to 60.
                    criteria.SetFirstResult(pageSize * pageIndex);
                    if (!isOrderSet)
                    {
                        // Without an order the database may return rows in any sequence, so pages
                        // could overlap or skip rows. Ordering by Id keeps them stable and relies
                        // on the type having an Id property.
                        criteria.AddOrder(Order.Asc("Id"));
                    }
                }

                return criteria.List();
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return null;
            }
        }

        public int CountObjectByCriterion(Type objectType, ICriterion criterion)
        {
            try
            {
                var criteria = Session.CreateCriteria(objectType);
                if (criterion != null)
                {
                    criteria.Add(criterion);
                }

                criteria.SetProjection(Projections.RowCount());
                // Any failure is logged and reported as a count of 0.
                return (int)criteria.List()[0];
            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message, ex);
                return 0;
            }
        }

        public ICriteria CreateCriteria(Type type)
        {
            return Session.CreateCriteria(type);
        }

        public double SumObjectData(Type type, ICriterion criterion, string summedProperty)
        {
            //Create criteria with given type
            var criteria = Session.CreateCriteria(type);

            //Set summing projection
            criteria.SetProjection(Projections.Sum(summedProperty));

            //Set criterion
            if (criterion != null)
            {
                criteria.Add(criterion);
            }

            var results = criteria.List();
            // Sum yields null when no rows match, so that case, like an empty list, returns 0.
            // Other numeric results are converted to double.
            if (results.Count > 0 && results[0] != null)
            {
                return Convert.ToDouble(results[0]);
            }

            return 0;
        }

        /// <summary>
        /// Counts by loading every matching row into memory rather than with a row count
        /// projection.
        /// </summary>
        public int CountObjectByCriteria(ICriteria criteria)
        {
            return criteria.List().Count;
        }

        /// <summary>
        /// Changes the caller's criteria in place by adding orders and limits. Unlike
        /// GetObjectByCriterionPaged it adds no default order and catches no exceptions, but it
        /// uses the same paging arithmetic.
        /// </summary>
        public IList GetObjectByCriteriaPaged(ICriteria criteria, int pageIndex, int pageSize,
            params Order[] orders)
        {
            if (pageIndex < 0)
            {
                pageIndex = 0;
            }

            if (orders.Length != 0)
            {
                foreach (var order in orders)
                {
                    if (order != null)
                    {
                        criteria.AddOrder(order);
                    }
                }
            }

            if (pageSize > 0)
            {
                criteria.SetMaxResults(pageSize);
                criteria.SetFirstResult(pageSize * pageIndex);
            }

            return criteria.List();
        }

        /// <summary>
        /// The command runs on the session's own connection and joins its current transaction, if
        /// any, so it commits or rolls back with the unit of work. Entities already loaded in the
        /// session are not updated by it.
        /// </summary>
        public void ExecuteNonQuery(string sql)
        {
            using (var command = Session.Connection.CreateCommand())
            {
                Session.GetCurrentTransaction()?.Enlist(command);
                command.CommandText = sql;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Used by the catching methods to record the message and exception before they return null
        /// or 0.
        /// </summary>
        private readonly ILog _logger = LogManager.GetLogger(typeof(NhRepositoryBase));
    }
}
