/*
 * Main applies the schema to a new database, builds the NHibernate session factory, registers it
 * with the repository and service in a Windsor container, and seeds a small family only when the
 * schema was just created. Every service call then goes through InUnitOfWork, which resolves both
 * the factory and the service through InitContainer, so InitializeContainer has to run before the
 * first such call. The tests reuse these same methods for their own setup. The last report reads
 * the table through DataFactory, outside any unit of work.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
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
            // The connection string comes from the configuration key K2ConnectString. The class
            // maps are taken only from the assembly that holds Giaphathanhvien.
            return Fluently.Configure()
                .Database(MsSqlConfiguration.MsSql2012
                    .ConnectionString(c => c.FromConnectionStringWithKey("K2ConnectString"))
                    .Driver<SqlClientDriver>())
                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<Giaphathanhvien>())
                // The mapped names need no quoting, so the server's reserved words are not read.
                .ExposeConfiguration(c => c.SetProperty(NHibernate.Cfg.Environment.Hbm2ddlKeyWords, "none"))
                .BuildSessionFactory();
        }

        public static void InitializeContainer(ISessionFactory sessionFactory)
        {
            var container = new WindsorContainer();
            // The factory is registered as an existing instance, so every unit of work opens
            // sessions from the one built in BuildSessionFactory.
            container.Register(
                Component.For<ISessionFactory>().Instance(sessionFactory),
                Component.For<IK2Repository>().ImplementedBy<NhK2Repository>(),
                Component.For<IK2Service>().ImplementedBy<K2Service>());
            InitContainer.Initialize(container);
        }

        /// <summary>Runs the work in a transaction of its own, as the [UnitOfWork] methods expect.</summary>
        public static T InUnitOfWork<T>(Func<IK2Service, T> work)
        {
            // A fresh unit of work is made for each call. It is set as the static
            // NhUnitOfWork.Current before its transaction begins and before the service is
            // resolved.
            var unitOfWork = new NhUnitOfWork(InitContainer.Resolve<ISessionFactory>());
            NhUnitOfWork.Current = unitOfWork;
            unitOfWork.BeginTransaction();
            T result;
            try
            {
                result = work(InitContainer.Resolve<IK2Service>());
            }
            catch
            {
                // Any exception from the work rolls the transaction back and is rethrown
                // unchanged, so nothing the work saved is committed.
                unitOfWork.Rollback();
                throw;
            }
            unitOfWork.Commit();
            return result;
        }

        /// <summary>Creates the tables and procedures of Schema.sql when the database has none.</summary>
        public static bool ApplySchemaIfNew()
        {
            try
            {
                // The probe reads the members table. If it succeeds, the schema exists and the
                // script is not run. Any SqlException from the probe, such as the one for a
                // missing table, leads on to the script.
                DataFactory.ExecuteScalar("SELECT COUNT(*) FROM GiaPhaThanhVien");
                return false;
            }
            catch (SqlException)
            {
            }
            string script = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Schema.sql"));
            // GO is a batch separator of the SQL client tools, not a T-SQL statement, so the
            // script is cut at every line holding only GO and each piece is sent alone. Multiline
            // makes ^ and $ match at each line.
            foreach (string batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline))
            {
                // Blank pieces, such as the text after a final GO, are skipped.
                if (batch.Trim().Length > 0)
                {
                    DataFactory.ExecuteNonQuery(batch);
                }
            }
            return true;
        }

        /// <summary>
        /// Saves three generations with their lookups (genders 1 Nam and 2 Nữ, states 1 alive and 2 dead)
        /// and returns An, Bình, Cúc, Dung (a daughter-in-law, kept as a reference member) and Đức.
        /// </summary>
        public static IList<Giaphathanhvien> SaveFamily()
        {
            return InUnitOfWork(service =>
            {
                var nam = new Giaphagioitinh { Gioitinh = "Nam" };
                var nu = new Giaphagioitinh { Gioitinh = "Nữ" };
                var song = new Giaphatinhtrang { Tinhtrang = "Còn sống" };
                var mat = new Giaphatinhtrang { Tinhtrang = "Đã mất" };
                var con = new Giaphavaitro { Vaitro = "Con" };
                var dau = new Giaphavaitro { Vaitro = "Con dâu" };
                foreach (var lookup in new object[] { nam, nu, song, mat, con, dau })
                {
                    service.SaveOrUpdate(lookup);
                }
                var an = Member(service, "1", "Nguyễn Văn An", null, 0, nam, mat, con, "Hà Nội", "Nông dân", "Trưởng họ", false);
                var binh = Member(service, "2", "Nguyễn Văn Bình", an, 1, nam, mat, con, "Hà Nội", "Giáo viên", "Con trưởng", false);
                var cuc = Member(service, "3", "Nguyễn Thị Cúc", an, 2, nu, song, con, "Huế", "Nội trợ", "Từng là giáo viên", false);
                var dung = Member(service, "4", "Trần Thị Dung", an, 3, nu, mat, dau, "Hà Nội", "Thợ may", "Vợ ông Bình", true);
                var duc = Member(service, "5", "Nguyễn Văn Đức", binh, 1, nam, song, con, "Đà Nẵng", "Kỹ sư", "", false);
                return new List<Giaphathanhvien> { an, binh, cuc, dung, duc };
            });
        }

        private static Giaphathanhvien Member(IK2Service service, string number, string hoten, Giaphathanhvien parent, int laconthu,
            Giaphagioitinh gioiTinh, Giaphatinhtrang tinhTrang, Giaphavaitro vaiTro, string thuongchu, string nghenghiep, string tomtat, bool thamKhao)
        {
            // The generation comes from the parent: 1 for a root, else the parent's plus one, so
            // An gets 1, Bình 2 and Đức 3. The alias columns hold the unmarked forms, e.g. Nguyễn
            // Văn Đức gives Nguyen Van Duc, which lets a search for nguyen match.
            var member = new Giaphathanhvien
            {
                Tentu = number, STT = number, Hoten = hoten, HotenAlias = Text.ReplaceChar(hoten), Parent = parent,
                Thuocdoithu = parent == null ? 1 : parent.Thuocdoithu + 1, Laconthu = laconthu,
                GioiTinh = gioiTinh, TinhTrang = tinhTrang, VaiTro = vaiTro, Thuongchu = thuongchu,
                ThuongchuAlias = Text.ReplaceChar(thuongchu), Nghenghiep = nghenghiep, Tomtat = tomtat, ThanhVienThamKhao = thamKhao
            };
            service.SaveOrUpdate(member);
            return member;
        }

        public static void Main()
        {
            // Whether the database was new is remembered before anything else runs, so the family
            // is seeded once per database.
            bool isNew = ApplySchemaIfNew();
            InitializeContainer(BuildSessionFactory());
            if (isNew)
            {
                SaveFamily();
            }

            var found = InUnitOfWork(s => s.SearchGiaPhaThanhVienDoiThu("Nguyễn", "", "", "", "", null));
            Console.WriteLine("Search \"Nguyễn\": " + string.Join(", ", found.Select(m => m.TenHienThi)));
            var counts = InUnitOfWork(s =>
            {
                int total, men, women, dead, deadMen, deadWomen;
                s.GetThongKeTong("", out total, out men, out women, null);
                s.GetThongKeTongMat("", out dead, out deadMen, out deadWomen, null);
                return new[] { total, men, women, dead, deadMen, deadWomen };
            });
            // The ints are boxed one by one. An int[] is not an object[], so it would be passed as
            // a single argument and {1} to {5} would have nothing to fill them.
            Console.WriteLine("Members {0} ({1} men, {2} women), of them dead {3} ({4} men, {5} women)", counts.Cast<object>().ToArray());
            // The tree starts at the first member returned for generation 1, and First throws if
            // there is none.
            var tree = InUnitOfWork(s => s.GetCayGiaPhaById(s.GetGiaPhaThanhVienDoiThu(1, null).First().Id));
            Console.WriteLine("Tree (GetCayGiaPha):");
            foreach (Giaphathanhvien member in tree)
            {
                Console.WriteLine("  generation {0}: {1}", member.Thuocdoithu, member.NameTree);
            }
            Console.WriteLine("Members per generation (DataFactory):");
            // This count groups every row of the table, reference members included.
            foreach (DataRow row in DataFactory.SelectTable("SELECT Thuocdoithu, COUNT(*) AS Members FROM GiaPhaThanhVien GROUP BY Thuocdoithu ORDER BY Thuocdoithu").Rows)
            {
                Console.WriteLine("  generation {0}: {1}", row["Thuocdoithu"], row["Members"]);
            }
        }
    }
}
