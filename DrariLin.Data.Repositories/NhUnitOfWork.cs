/*
 * Holds one NHibernate session and transaction per unit of work, and a thread-static Current lets
 * repositories on the same thread find it. BeginTransaction opens both. Commit or Rollback ends
 * the transaction and closes the session even if it fails, so each needs BeginTransaction first.
 */
using System;
using DrariLin.Core.Data;
using NHibernate;

namespace DrariLin.Data.Repositories
{
    public class NhUnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// Each thread sees its own value, null until set on that thread.
        /// </summary>
        [ThreadStatic] private static NhUnitOfWork _current;
        private readonly ISessionFactory _sessionFactory;
        private ITransaction _transaction;

        public static NhUnitOfWork Current
        {
            get => _current;
            set => _current = value;
        }


        public ISession Session { get; private set; }

        public NhUnitOfWork(ISessionFactory sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public void BeginTransaction()
        {
            Session = _sessionFactory.OpenSession();
            _transaction = Session.BeginTransaction();
        }

        public void Commit()
        {
            try
            {
                _transaction.Commit();
            }
            finally
            {
                Session.Close();
            }
        }

        public void Rollback()
        {
            try
            {
                _transaction.Rollback();
            }
            finally
            {
                Session.Close();
            }
        }
    }
}
