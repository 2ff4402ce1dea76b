using System;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Repositories;
using DrariLin.Core.DataHelper;
using DrariLin.Core.Services;
using DrariLin.Core.Util;
using DrariLin.Data.Repositories;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Driver;

namespace DrariLin.Example
{
    /// <summary>
    /// Does the part of the web site that calls the back end: the session factory, the container,
    /// a unit of work around each service call, and the schema of a new database.
    /// </summary>
    public static class Program
    {
        public static ISessionFactory BuildSessionFactory()
        {
            return Fluently.Configure()
                .Database(MsSqlConfiguration.MsSql2012
                    .ConnectionString(c => c.FromConnectionStringWithKey("K2ConnectString"))
                    .Driver<SqlClientDriver>())
                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<Giaphathanhvien>())
                .BuildSessionFactory();
        }

        public static void InitializeContainer(ISessionFactory sessionFactory)
        {
            var container = new WindsorContainer();
            container.Register(
                Component.For<ISessionFactory>().Instance(sessionFactory),
                Component.For<IK2Repository>().ImplementedBy<NhK2Repository>(),
                Component.For<IK2Service>().ImplementedBy<K2Service>());
            InitContainer.Initialize(container);
        }

        /// <summary>Runs the work in a transaction of its own, as the [UnitOfWork] methods expect.</summary>
        public static T InUnitOfWork<T>(Func<IK2Service, T> work)
        {
            var unitOfWork = new NhUnitOfWork(InitContainer.Resolve<ISessionFactory>());
            NhUnitOfWork.Current = unitOfWork;
            unitOfWork.BeginTransaction();
            try
            {
                T result = work(InitContainer.Resolve<IK2Service>());
                unitOfWork.Commit();
                return result;
            }
            catch
            {
                unitOfWork.Rollback();
                throw;
            }
        }

        /// <summary>Creates the tables and procedures of Schema.sql when the database has none.</summary>
        public static void ApplySchemaIfNew()
        {
            try
            {
                DataFactory.ExecuteScalar("SELECT COUNT(*) FROM GiaPhaThanhVien");
                return;
            }
            catch (SqlException)
            {
            }
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                if (batch.Trim().Length > 0)
                {
                    DataFactory.ExecuteNonQuery(batch);
                }
            }
        }

        public static void Main()
        {
            ApplySchemaIfNew();
            InitializeContainer(BuildSessionFactory());
        }
    }
}
