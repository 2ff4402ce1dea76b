/*
 * Checks the NHibernate mappings and session helpers against the test database. Each Database.Run
 * call is used as a separate unit of work, and later calls read what earlier ones stored.
 * Roundtrip drives one entity through save, update, each lookup helper and delete. The other tests
 * cover rollback, discarding changes with SessionClear, the generic repository's criteria queries,
 * and the person helpers.
 */
using System;
using System.Linq;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Entities.Chat;
using DrariLin.Core.Data.Entities.Identity;
using DrariLin.Core.Data.Repositories;
using DrariLin.Core.DataHelper;
using DrariLin.Core.Util;
using DrariLin.Data.Repositories;
using DrariLin.Example;
using NHibernate.Criterion;
using Xunit;

namespace DrariLin.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so Database.Start runs before each one.
    /// </summary>
    public class PersistenceTests
    {
        public PersistenceTests()
        {
            Database.Start();
        }

        /// <summary>Saves, updates, reads in each way, deletes, and finds the row gone.</summary>
        private static void Roundtrip<T>(T entity, Action<T> change, Func<T, object> read) where T : class
        {
            // The entity is saved first so the database assigns its key. The later steps find it
            // by that id, read through reflection because T carries no constraint beyond class,
            // and the cast needs an int Id property.
            Database.Run(s => s.SaveOrUpdate(entity));
            int id = (int)typeof(T).GetProperty("Id").GetValue(entity);
            // A positive id shows the insert went through and a generated key was written back.
            Assert.True(id > 0);
            change(entity);
            // Update in a new unit of work reattaches the changed entity, which the earlier
            // session no longer tracks.
            Database.Run(s => s.Update(entity));
            Database.Run(s =>
            {
                var loaded = s.GetById<T>(id);
                // Compares a projection of the fields under test, not the objects. For the article
                // this is "Lịch sử dòng họ6000rt": new title, body length, category code.
                Assert.Equal(read(entity), read(loaded));
                // Within one session, loading by id again is expected to give the very instance
                // GetById returned.
                Assert.Same(loaded, s.GetObjectById(typeof(T), id));
                Assert.Contains(loaded, s.GetAll<T>());
                Assert.Contains(loaded, s.GetAll(typeof(T)).Cast<T>());
                s.Delete(loaded);
            });
            // A fresh unit of work must find no row once the delete has been committed.
            Database.Run(s => Assert.Null(s.GetById<T>(id)));
        }

        [Fact]
        public void EveryMappedEntityIsSavedReadUpdatedAndDeleted()
        {
            // The category is saved on its own first because the article refers to it. Later it
            // has an id, so its Roundtrip updates rather than inserts, and it runs only after the
            // article pointing to it has been deleted.
            var category = new ArticleCategory { Name = "Tin tức", Code = "rt" };
            Database.Run(s => s.SaveOrUpdate(category));
            // A 6000-character body checks that long text is stored and read back whole.
            Roundtrip(new Article { Title = "Lịch sử", ArticleCategory = category, Content = new string('n', 6000), CreateDate = DateTime.Today, ModifyDate = DateTime.Today },
                a => a.Title = "Lịch sử dòng họ", a => a.Title + a.Content.Length + a.ArticleCategory.Code);
            Roundtrip(category, c => c.Name = "Tin", c => c.Name);
            Roundtrip(new Catagorie { Name = "Ảnh", IsDisplay = true, Image = "a.jpg" },
                c => { c.Description = "Ảnh của họ"; c.BackGroundImage = "bg.jpg"; }, c => c.Description + c.BackGroundImage + c.IsDisplay);
            // The timestamp is compared through ToString("s"), so only precision down to the
            // second has to survive storage.
            Roundtrip(new ChatMessage { FromUser = "a", Message = "chào", TimeStamp = new DateTime(2026, 1, 2, 3, 4, 5) },
                m => { m.Status = ChatStatusType.Seen; m.IsSendEmail = true; }, m => m.Status + m.TimeStamp.ToString("s") + m.IsSendEmail);
            Roundtrip(new City { Name = "Huế" }, c => c.Name = "Hà Nội", c => c.Name);
            Roundtrip(new ConfigParam { ConfigKey = "rt", ConfigValue = "1" }, c => c.ConfigValue = "2", c => c.ConfigValue);
            Roundtrip(new Giaphagioitinh { Gioitinh = "?" }, g => g.Gioitinh = "Khác", g => g.Gioitinh);
            Roundtrip(new Giaphatinhtrang { Tinhtrang = "?" }, t => t.Tinhtrang = "Mất tích", t => t.Tinhtrang);
            Roundtrip(new Giaphavaitro { Vaitro = "?" }, v => v.Vaitro = "Con rể", v => v.Vaitro);
            // The projection includes the parent's name, so the many-to-one reference to an
            // existing family member must load.
            Roundtrip(new Giaphathanhvien { Hoten = "Lê Tạm", Thuocdoithu = 9, Parent = Database.Family[4] },
                m => m.Nghenghiep = "Thợ mộc", m => m.Nghenghiep + m.Parent.Hoten);
            Roundtrip(new HtmlContent { ViewSection = "rt", Content = "<p>x</p>" }, h => h.Content = "<p>y</p>", h => h.Content);
            Roundtrip(new User { UserName = "rt", PasswordHash = "x" }, u => u.PasswordHash = "y", u => u.PasswordHash);
            Roundtrip(new Person { Name = "Lan", BirthDay = new DateTime(1990, 5, 6) }, p => p.Notes = "ghi chú", p => p.Notes + p.BirthDay.ToString("d"));
            Roundtrip(new Phone { PersonId = 1, Number = "0901", Type = PhoneType.Home }, p => p.Type = PhoneType.Mobile, p => p.Type);
            Roundtrip(new ThanhVienBenNgoai { Hoten = "Rể", ThuocThanhVien = 1 }, t => t.Tomtat = "Chồng bà Cúc", t => t.Tomtat);
        }

        [Fact]
        public void RollbackAndSessionClearStoreNothing()
        {
            // InUnitOfWork is expected to pass the exception on after rolling back, so the raw
            // count afterwards finds no "rollback" city.
            Assert.Throws<InvalidOperationException>(() => Program.InUnitOfWork<int>(s =>
            {
                s.SaveOrUpdate(new City { Name = "rollback" });
                throw new InvalidOperationException();
            }));
            Assert.Equal(0, DataFactory.ExecuteScalar("SELECT COUNT(*) FROM Cities WHERE Name = 'rollback'"));

            var city = new City { Name = "kept" };
            Database.Run(s => s.SaveOrUpdate(city));
            Database.Run(s =>
            {
                // The change is made on a tracked object, and SessionClear then drops it before
                // the unit ends. The next unit is expected to still read "kept".
                s.GetById<City>(city.Id).Name = "changed";
                s.SessionClear();
            });
            Database.Run(s => Assert.Equal("kept", s.GetById<City>(city.Id).Name));
        }

        [Fact]
        public void RepositoryQueries()
        {
            // People is emptied so the counts and lists below see only the four rows added here.
            Database.Clear("People");
            Database.Run(s =>
            {
                for (int i = 1; i <= 4; i++)
                {
                    // Adds P1 to P4 with CityId 1 to 4 and Notes "odd" or "even", so the CityId
                    // total is 10 and P2 and P4 are even.
                    s.SaveOrUpdate(new Person { Name = "P" + i, CityId = i, BirthDay = new DateTime(1950 + i, 1, 1), Notes = i % 2 == 0 ? "even" : "odd" });
                }
            });
            Database.Run(s =>
            {
                var repository = InitContainer.Resolve<IK2Repository>();
                Func<System.Collections.IList, string> names = list => string.Join(",", list.Cast<Person>().Select(p => p.Name));
                Assert.Equal(2, ((Person)repository.GetObjectByDescription(typeof(Person), "Name", "P2")).CityId);
                Assert.Null(repository.GetObjectByDescription(typeof(Person), "Name", "none"));
                Assert.Equal("P2,P4", names(repository.GetObjectByProperty(typeof(Person), "Notes", "even")));
                Assert.Equal(4, repository.Count(typeof(Person)));
                // CityId > 1, ordered by CityId descending, gives P4, P3, P2.
                Assert.Equal("P4,P3,P2", names(repository.GetObjectByCriterion(typeof(Person), Restrictions.Gt("CityId", 1), Order.Desc("CityId"))));
                Assert.Equal(4, repository.GetObjectByCriterion(typeof(Person), null).Count);
                // Page index 1 with size 3 skips the first three rows and leaves P4. A null
                // criterion means no filter.
                Assert.Equal("P4", names(repository.GetObjectByCriterionPaged(typeof(Person), null, 1, 3)));
                // A negative page index is expected to act as the first page: two rows by name
                // descending give P4, P3.
                Assert.Equal("P4,P3", names(repository.GetObjectByCriterionPaged(typeof(Person), null, -1, 2, Order.Desc("Name"))));
                // A page size of 0 is expected to return all four rows, not none.
                Assert.Equal(4, repository.GetObjectByCriterionPaged(typeof(Person), null, 5, 0).Count);
                Assert.Equal(2, repository.CountObjectByCriterion(typeof(Person), Restrictions.Eq("Notes", "odd")));
                Assert.Equal(10.0, repository.SumObjectData(typeof(Person), null, "CityId"));
                // Summing over no matching rows is expected to give 0.0, not null.
                Assert.Equal(0.0, repository.SumObjectData(typeof(Person), Restrictions.Eq("Name", "none"), "CityId"));
                Assert.Equal(2, repository.CountObjectByCriteria(repository.CreateCriteria(typeof(Person)).Add(Restrictions.Le("CityId", 2))));
                // Page 1 of size 2, ordered by name ascending, skips P1 and P2.
                Assert.Equal("P3,P4", names(repository.GetObjectByCriteriaPaged(repository.CreateCriteria(typeof(Person)), 1, 2, Order.Asc("Name"))));
                Assert.Equal(4, ((NhK2Repository)repository).GetAllPerson().Count);
                // The raw UPDATE bypasses the session, yet the next criteria query sees it because
                // queries go to the database.
                repository.ExecuteNonQuery("UPDATE People SET Notes = 'done' WHERE CityId > 2");
                Assert.Equal("P3,P4", names(repository.GetObjectByProperty(typeof(Person), "Notes", "done")));
                int first = ((Person)repository.GetObjectByDescription(typeof(Person), "Name", "P1")).Id;
                ((Person)repository.GetObjectById(typeof(Person), first)).Notes = "changed";
                Assert.Equal("P1", names(repository.GetObjectByProperty(typeof(Person), "Notes", "changed")));
            });
            // After the unit ends, both the raw update and the flushed change are committed, so P3
            // and P4 still count as 'done'.
            Assert.Equal(2, DataFactory.ExecuteScalar("SELECT COUNT(*) FROM People WHERE Notes = 'done'"));
        }

        [Fact]
        public void PeopleAreCreatedUpdatedListedAndDeleted()
        {
            // Create, update, list and delete each run in their own unit of work, and every check
            // goes back to the store through GetPeopleList.
            var person = new Person { Name = "Mai", CityId = 7, BirthDay = new DateTime(2000, 2, 3) };
            Database.Run(s => s.CreatePerson(person));
            person.Notes = "đã sửa";
            Database.Run(s => s.UpdatePerson(person));
            Database.Run(s => Assert.Contains(s.GetPeopleList().Cast<Person>(), p => p.Id == person.Id && p.Notes == "đã sửa"));
            Database.Run(s => s.DeletePerson(person.Id));
            Database.Run(s => Assert.DoesNotContain(s.GetPeopleList().Cast<Person>(), p => p.Id == person.Id));
        }
    }
}
