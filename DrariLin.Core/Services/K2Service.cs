/*
 * Serves the application's data needs through one IK2Repository and NHibernate. Generic create,
 * read, update and delete calls pass straight to the repository. Family-tree member, article,
 * chat, HTML content and config queries are built here with QueryOver, Criteria or native SQL on
 * the repository's current session. The member lists and statistics share two optional filters: a
 * Thuocdoithu value, and a thamkhao flag that drops reference members when it is null or false.
 * The statistics methods run one count query per figure and return the figures through out
 * parameters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DrariLin.Core.Data;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Entities.Chat;
using DrariLin.Core.Data.Entities.Identity;
using DrariLin.Core.Data.Repositories;
using DrariLin.Core.Util;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.SqlCommand;
using NHibernate.Transform;

namespace DrariLin.Core.Services
{
    public class K2Service : IK2Service
    {
        /// <summary>
        /// This is the only field. Every method reads or writes through this repository and its
        /// current session, so the service keeps no data of its own between calls.
        /// </summary>
        private readonly IK2Repository _k2Repository;

        /// <summary>
        /// Stores the repository without a null check, so a null argument only fails on the first
        /// call that uses it.
        /// </summary>
        public K2Service(IK2Repository k2Repository)
        {
            _k2Repository = k2Repository;
        }

        public void SessionClear()
        {
            _k2Repository.SessionClear();
        }

        public void SaveOrUpdate(Object obj)
        {
            _k2Repository.SaveOrUpdateObject(obj);
        }

        public void Update(Object obj)
        {
            _k2Repository.UpdateObject(obj);
        }

        [UnitOfWork]
        public Object GetObjectById(Type type, int id)
        {
            return _k2Repository.GetObjectById(type, id);
        }


        [UnitOfWork]
        public T GetById<T>(int id)
        {
            return _k2Repository.GetById<T>(id);
        }


        [UnitOfWork]
        public void Delete(Object obj)
        {
            _k2Repository.DeleteObject(obj);
        }

        [UnitOfWork]
        public IList GetAll(Type type)
        {
            return _k2Repository.GetAll(type);
        }

        [UnitOfWork]
        public IList<T> GetAll<T>()
        {
            return _k2Repository.GetAll<T>();
        }

        [UnitOfWork]
        public IList GetPeopleList()
        {
            return _k2Repository.GetAll(typeof (Person));
        }



        #region CRUD_Person

        public void CreatePerson(Person person)
        {
            _k2Repository.SaveObject(person);
        }

        public void UpdatePerson(Person person)
        {
            _k2Repository.SaveOrUpdateObject(person);
        }

        /// <summary>
        /// Compares the stored PasswordHash with the given string as it is, with no hashing here,
        /// so the caller must pass the value in the stored form. SingleOrDefault returns null when
        /// nothing matches and throws when more than one user matches.
        /// </summary>
        [UnitOfWork]
        public User GetUser(string userName, string password)
        {
            return _k2Repository.CurrentSession().QueryOver<User>()
                .Where(u => u.UserName == userName && u.PasswordHash == password).SingleOrDefault();
        }

        [UnitOfWork]
        public User GetUserByUserName(string userName)
        {
            return _k2Repository.CurrentSession().QueryOver<User>()
                .Where(u => u.UserName == userName).SingleOrDefault();
        }

        /// <summary>
        /// Loads the Person by id and hands that loaded instance to DeleteObject, so the delete
        /// works on a session-tracked object rather than a bare key.
        /// </summary>
        [UnitOfWork]
        public void DeletePerson(int personId)
        {
            _k2Repository.DeleteObject(_k2Repository.GetObjectById(typeof (Person), personId));
        }
        #endregion CRUD_Person

        /// <summary>
        /// Filters by section and language, and narrows by ViewAction only when one is given. With
        /// a blank viewAction, content for every action in the section can match, and two or more
        /// matches make SingleOrDefault throw.
        /// </summary>
        [UnitOfWork]
        public HtmlContent GetHtmlContent(string viewAction, string name, string currLang)
        {
            var query = _k2Repository.CurrentSession().QueryOver<HtmlContent>()
                .Where(u => u.ViewSection == name && u.Language == currLang);
            if (!string.IsNullOrWhiteSpace(viewAction))
            {
                query.Where(u => u.ViewAction == viewAction);
            }
            // The query runs once for the null test and again for the result. When nothing
            // matches, callers get an empty HtmlContent instead of null, so they can read its
            // properties without a check.
            if (query.SingleOrDefault() == null)
                return new HtmlContent();
            return query.SingleOrDefault();
        }

        [UnitOfWork]
        public Giaphathanhvien GetThanhVien(int id)
        {
            var query = _k2Repository.CurrentSession()
                .QueryOver<Giaphathanhvien>()
                .Where(x => x.Id == id);
            // These five fetch joins load the associations in the same query as the member, not on
            // first access.
            query.Fetch(SelectMode.Fetch, x => x.GioiTinh);
            query.Fetch(SelectMode.Fetch, x => x.Parent);
            query.Fetch(SelectMode.Fetch, x => x.VaiTro);
            query.Fetch(SelectMode.Fetch, x => x.TinhTrang);
            query.Fetch(SelectMode.Fetch, x => x.GiaPhaCon);
            return query.SingleOrDefault();
        }

        /// <summary>
        /// Matches the name either exactly on Hoten or as a substring of HotenAlias after
        /// Text.ReplaceChar transforms the search text. Each further filter is added only when its
        /// argument is non-blank, and all filters combine with AND.
        /// </summary>
        [UnitOfWork]
        public IList<Giaphathanhvien> SearchGiaPhaThanhVienDoiThu(string searchString, string gioitinhId, string tinhtrangId, string diachi, string thongTinKhac, bool? thamkhao)
        {
            var query = _k2Repository.CurrentSession()
                .QueryOver<Giaphathanhvien>()
                .Where(Restrictions.Or(
                        Restrictions.Where<Giaphathanhvien>(c => c.Hoten == searchString),
                        Restrictions.On<Giaphathanhvien>(c => c.HotenAlias).IsLike(Text.ReplaceChar(searchString), MatchMode.Anywhere))
                      );
            if (!string.IsNullOrWhiteSpace(gioitinhId))
            {
                // Convert.ToInt32 throws a FormatException for text such as "abc", so non-blank
                // ids must be numeric.
                query.Where(x => x.GioiTinh.Id == Convert.ToInt32(gioitinhId));
            }
            if (!string.IsNullOrWhiteSpace(tinhtrangId))
            {
                query.Where(x => x.TinhTrang.Id == Convert.ToInt32(tinhtrangId));
            }
            if (!string.IsNullOrWhiteSpace(diachi))
            {
                // The address text is wrapped in % on both sides, so it matches anywhere in
                // Thuongchu. A % or _ typed by the user also acts as a wildcard.
                query.WhereRestrictionOn(x => x.Thuongchu).IsLike("%" + diachi + "%");
            }
            if (!string.IsNullOrWhiteSpace(thongTinKhac))
            {
                // thongTinKhac may appear in either Tomtat or Nghenghiep.
                query.Where(Restrictions.Or(
                    Restrictions.On<Giaphathanhvien>(x => x.Tomtat).IsLike("%" + thongTinKhac + "%"),
                    Restrictions.On<Giaphathanhvien>(x => x.Nghenghiep).IsLike("%" + thongTinKhac + "%")));
            }
            // Both null and false exclude reference members. A null ThanhVienThamKhao column
            // counts as not a reference member. Only true keeps them, and then no condition on
            // that column is added.
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                query.Where(x => x.ThanhVienThamKhao == false || x.ThanhVienThamKhao == null);
            }
            // If any fetched association is a collection, the join returns one row per child.
            // DistinctRootEntity in the final call collapses these rows to one instance per
            // member.
            query.Fetch(SelectMode.Fetch, x => x.GioiTinh);
            query.Fetch(SelectMode.Fetch, x => x.Parent);
            query.Fetch(SelectMode.Fetch, x => x.VaiTro);
            query.Fetch(SelectMode.Fetch, x => x.TinhTrang);
            query.Fetch(SelectMode.Fetch, x => x.GiaPhaCon);
            return query.OrderBy(x => x.Tentu).Asc.TransformUsing(Transformers.DistinctRootEntity).List();
        }

        [UnitOfWork]
        public IList<Giaphathanhvien> GetGiaPhaThanhVienDoiThu(int? doithu, bool? thamkhao)
        {
            var query = _k2Repository.CurrentSession().QueryOver<Giaphathanhvien>();
            // A null doithu does not mean every value. It falls back to Thuocdoithu 1, so
            // GetGiaPhaThanhVienDoiThu(null, null) lists the non-reference members of group 1.
            if (doithu.HasValue)
            {
                query.Where(u => u.Thuocdoithu == doithu);
            }
            else
            {
                query.Where(u => u.Thuocdoithu == 1);
            }
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                query.Where(u => u.ThanhVienThamKhao == false || u.ThanhVienThamKhao == null);
            }
            query.Fetch(SelectMode.Fetch, x => x.GioiTinh);
            query.Fetch(SelectMode.Fetch, x => x.Parent);
            query.Fetch(SelectMode.Fetch, x => x.VaiTro);
            query.Fetch(SelectMode.Fetch, x => x.TinhTrang);
            query.Fetch(SelectMode.Fetch, x => x.GiaPhaCon);

            return query.TransformUsing(Transformers.DistinctRootEntity).List();
        }

        /// <summary>
        /// Projects only Thuocdoithu for every member and removes duplicates in memory. GroupBy
        /// keeps first-seen order, so column values 1, 1, 2, 1, 3 give [1, 2, 3]. The query has no
        /// ORDER BY, so the database decides which value is seen first.
        /// </summary>
        [UnitOfWork]
        public List<int> GetDoiThu()
        {
            var query = _k2Repository.CurrentSession().QueryOver<Giaphathanhvien>()
                .SelectList(list => list
                    .Select(a => a.Thuocdoithu)).List<int>();
            var query1 = from x in query
                         group x by x into g
                         select g.First();
            return query1.ToList();
        }

        /// <summary>
        /// Counts every member with this Thuocdoithu. No thamkhao filter is applied, so reference
        /// members are included.
        /// </summary>
        [UnitOfWork]
        public int GetSoNguoiByDoiThu(int doithu)
        {
            ICriterion rest = Restrictions.Eq("Thuocdoithu", doithu);
            return _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest);
        }

        [UnitOfWork]
        public Article GetArticleByAlias(string alias)
        {
            return _k2Repository.CurrentSession()
                .QueryOver<Article>().Where(x => x.Alias == alias).SingleOrDefault();
        }

        /// <summary>
        /// Fills three counts with separate queries. slt is the total, slnam counts GioiTinh.Id 1
        /// and slnu counts GioiTinh.Id 2, and each gets the same thamkhao and doithu filters. A
        /// blank doithu counts across all values. A non-numeric doithu throws at Convert.ToInt32
        /// before any query runs.
        /// </summary>
        [UnitOfWork]
        public void GetThongKeTong(string doithu, out int slt, out int slnam, out int slnu, bool? thamkhao)
        {
            // dt stays 0 for a blank doithu, but the Thuocdoithu filter is then skipped, so 0 is
            // never used as a filter value.
            int dt = 0;
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                dt = Convert.ToInt32(doithu);
            }
            // Id greater than 0 gives the optional filters a criterion to be ANDed onto. Rows with
            // Id 0 or below are not counted.
            ICriterion rest = Restrictions.Gt("Id", 0);
            // Reference members are left out when thamkhao is null or false, as in the list methods
            // above; a null flag counts as no reference member.
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                rest = Restrictions.And(rest, Restrictions.Or(Restrictions.Eq("ThanhVienThamKhao", false), Restrictions.IsNull("ThanhVienThamKhao")));
            }
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                rest = Restrictions.And(rest, Restrictions.Eq("Thuocdoithu", dt));
            }
            slt = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest);

            // A member whose GioiTinh is null or neither 1 nor 2 counts toward slt but toward
            // neither gender. For example, 10 total with 4 men and 5 women leaves 1 uncounted by
            // gender.
            ICriterion rest1 = Restrictions.Eq("GioiTinh.Id", 1);
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                rest1 = Restrictions.And(rest1, Restrictions.Or(Restrictions.Eq("ThanhVienThamKhao", false), Restrictions.IsNull("ThanhVienThamKhao")));
            }
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                rest1 = Restrictions.And(rest1, Restrictions.Eq("Thuocdoithu", dt));
            }
            slnam = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest1);

            ICriterion rest2 = Restrictions.Eq("GioiTinh.Id", 2);
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                rest2 = Restrictions.And(rest2, Restrictions.Or(Restrictions.Eq("ThanhVienThamKhao", false), Restrictions.IsNull("ThanhVienThamKhao")));
            }
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                rest2 = Restrictions.And(rest2, Restrictions.Eq("Thuocdoithu", dt));
            }
            slnu = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest2);
        }

        /// <summary>
        /// Same counts as GetThongKeTong, but only for TinhTrang.Id 2. The total and the gender
        /// counts leave out reference members when thamkhao is null or false.
        /// </summary>
        [UnitOfWork]
        public void GetThongKeTongMat(string doithu, out int slt, out int slnam, out int slnu, bool? thamkhao)
        {
            // A blank doithu leaves dt at 0 and skips the Thuocdoithu filter, as in
            // GetThongKeTong.
            int dt = 0;
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                dt = Convert.ToInt32(doithu);
            }
            ICriterion rest = Restrictions.Eq("TinhTrang.Id", 2);
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                rest = Restrictions.And(rest, Restrictions.Or(Restrictions.Eq("ThanhVienThamKhao", false), Restrictions.IsNull("ThanhVienThamKhao")));
            }
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                rest = Restrictions.And(rest, Restrictions.Eq("Thuocdoithu", dt));
            }
            slt = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest);

            // Each gender count also requires TinhTrang.Id 2. Under the same filters, slnam and
            // slnu are therefore parts of slt and never exceed it.
            ICriterion rest1 = Restrictions.Eq("GioiTinh.Id", 1);
            rest1 = Restrictions.And(rest1, Restrictions.Eq("TinhTrang.Id", 2));
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                rest1 = Restrictions.And(rest1, Restrictions.Or(Restrictions.Eq("ThanhVienThamKhao", false), Restrictions.IsNull("ThanhVienThamKhao")));
            }
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                rest1 = Restrictions.And(rest1, Restrictions.Eq("Thuocdoithu", dt));
            }
            slnam = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest1);

            ICriterion rest2 = Restrictions.Eq("GioiTinh.Id", 2);
            rest2 = Restrictions.And(rest2, Restrictions.Eq("TinhTrang.Id", 2));
            if (!thamkhao.HasValue || !thamkhao.Value)
            {
                rest2 = Restrictions.And(rest2, Restrictions.Or(Restrictions.Eq("ThanhVienThamKhao", false), Restrictions.IsNull("ThanhVienThamKhao")));
            }
            if (!string.IsNullOrWhiteSpace(doithu))
            {
                rest2 = Restrictions.And(rest2, Restrictions.Eq("Thuocdoithu", dt));
            }
            slnu = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest2);
        }

        /// <summary>
        /// Gives four counts within one Thuocdoithu, each leaving out the member with the given id.
        /// No thamkhao filter applies, so reference members are counted. For example, 10 members in
        /// group 3 and an id belonging to one of them give tong 9, while an id outside the group
        /// changes nothing. tongmat counts TinhTrang.Id 2.
        /// </summary>
        [UnitOfWork]
        public void GetThongKeDoiThu(int id, int doithu, out int tong, out int tongmat, out int slnam, out int slnu)
        {
            ICriterion rest = Restrictions.Eq("Thuocdoithu", doithu);
            rest = Restrictions.And(rest, Restrictions.Not(Restrictions.Eq("Id", id)));
            tong = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest);

            ICriterion rest1 = Restrictions.Eq("GioiTinh.Id", 1);
            rest1 = Restrictions.And(rest1, Restrictions.Eq("Thuocdoithu", doithu));
            rest1 = Restrictions.And(rest1, Restrictions.Not(Restrictions.Eq("Id", id)));
            slnam = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest1);

            ICriterion rest2 = Restrictions.Eq("TinhTrang.Id", 2);
            rest2 = Restrictions.And(rest2, Restrictions.Eq("Thuocdoithu", doithu));
            rest2 = Restrictions.And(rest2, Restrictions.Not(Restrictions.Eq("Id", id)));
            tongmat = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest2);

            ICriterion rest3 = Restrictions.Eq("GioiTinh.Id", 2);
            rest3 = Restrictions.And(rest3, Restrictions.Eq("Thuocdoithu", doithu));
            rest3 = Restrictions.And(rest3, Restrictions.Not(Restrictions.Eq("Id", id)));
            slnu = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest3);
        }

        /// <summary>
        /// Gives the same four counts as the overload above, with no member excluded.
        /// </summary>
        [UnitOfWork]
        public void GetThongKeDoiThu(int doithu, out int tong, out int tongmat, out int slnam, out int slnu)
        {
            ICriterion rest = Restrictions.Eq("Thuocdoithu", doithu);
            tong = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest);

            ICriterion rest1 = Restrictions.Eq("GioiTinh.Id", 1);
            rest1 = Restrictions.And(rest1, Restrictions.Eq("Thuocdoithu", doithu));
            slnam = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest1);

            ICriterion rest2 = Restrictions.Eq("TinhTrang.Id", 2);
            rest2 = Restrictions.And(rest2, Restrictions.Eq("Thuocdoithu", doithu));
            tongmat = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest2);

            ICriterion rest3 = Restrictions.Eq("GioiTinh.Id", 2);
            rest3 = Restrictions.And(rest3, Restrictions.Eq("Thuocdoithu", doithu));
            slnu = _k2Repository.CountObjectByCriterion(typeof(Giaphathanhvien), rest3);
        }

        /// <summary>
        /// JoinQueryOver wraps the same underlying criteria. The category Code filter and the
        /// distinct-root transform set on the joined query therefore apply to the root query listed
        /// below. Newest ModifyDate comes first.
        /// </summary>
        [UnitOfWork]
        public IList<Article> GetArticle(string lang, string code)
        {
            var query = _k2Repository.CurrentSession().QueryOver<Article>();
            query
                .Where(u => u.Language == lang);

            query.JoinQueryOver(x => x.ArticleCategory)
            .Where(k => k.Code == code).TransformUsing(Transformers.DistinctRootEntity);

            return query.OrderBy(x => x.ModifyDate).Desc.List();
        }

        /// <summary>
        /// Ordering by Id descending before Take keeps the latest take rows, not the oldest.
        /// </summary>
        [UnitOfWork]
        public IList<ChatMessage> GetPrivateMessage(string fromid, string toid, int take)
        {
            return _k2Repository.CurrentSession().QueryOver<ChatMessage>()
                .Where(m => m.FromUser == fromid || m.ToUser == toid)
                .OrderBy(m => m.Id).Desc.Take(take).List();
        }

        /// <summary>
        /// Pages backwards from the newest message. For example, skip 20 and take 10 return the
        /// 21st to 30th newest matching rows.
        /// </summary>
        [UnitOfWork]
        public IList<ChatMessage> GetPrivateMessage(string fromid, string toid, int takeCounter, int skipCounter)
        {
            return _k2Repository.CurrentSession().QueryOver<ChatMessage>()
                .Where(m => m.FromUser == fromid || m.ToUser == toid)
                .OrderBy(m => m.Id).Desc.Skip(skipCounter).Take(takeCounter).List();
        }

        /// <summary>
        /// The equality with false does not match rows whose IsSendEmail is null.
        /// </summary>
        [UnitOfWork]
        public IList<ChatMessage> GetMessageForSendEmail(string connectId)
        {
            return _k2Repository.CurrentSession().QueryOver<ChatMessage>()
                .Where(m => m.FromUser == connectId && m.IsSendEmail == false)
                .OrderBy(m => m.Id).Desc.List();
        }

        /// <summary>
        /// Builds one entry per distinct sender of messages with no ToUser. For each sender it
        /// loads that user's latest message in either direction, then sorts the entries newest
        /// TimeStamp first. One extra query runs per distinct sender.
        /// </summary>
        [UnitOfWork]
        public List<ChatMessage> GetChatList()
        {
            var query = _k2Repository.CurrentSession().QueryOver<ChatMessage>()
               .Where(x => x.ToUser == null)
                   .SelectList(list => list
                       .Select(
                        a => a.FromUser)).List<string>();
            // Duplicates are removed in memory. The order does not matter here because the final
            // list is sorted again by TimeStamp.
            var query1 = from x in query
                         group x by x into g
                         select g.First();

            List<string> senders = query1.ToList();

            List<ChatMessage> chatList = new List<ChatMessage>();

            foreach (string uid in senders)
            {
                ChatMessage x = _k2Repository.CurrentSession().QueryOver<ChatMessage>()
                    .Where(m => m.FromUser == uid || m.ToUser == uid)
                    .OrderBy(m => m.Id).Desc.Take(1).SingleOrDefault();
                // The sender id is overwritten with the grouped id, so a row found through ToUser
                // still reports that user as its sender. The message leaves the session first, so the
                // overwrite stays in the returned list and is never saved. When no message matches,
                // x is null and Evict throws.
                _k2Repository.CurrentSession().Evict(x);
                x.FromUser = uid;
                chatList.Add(x);
            }

            return chatList.OrderByDescending(x => x.TimeStamp).ToList();
        }

        /// <summary>
        /// Updates or inserts by ConfigKey. When a row with that key exists, it takes the new value
        /// and the passed object is not saved, so its Id is irrelevant. Otherwise the passed object
        /// itself is saved. Two rows with the same key make SingleOrDefault throw.
        /// </summary>
        [UnitOfWork]
        public void SaveOrUpdateConfigParam(ConfigParam config)
        {
            var existing = _k2Repository.CurrentSession().QueryOver<ConfigParam>()
                .Where(m => m.ConfigKey == config.ConfigKey).SingleOrDefault();
            if (existing != null)
            {
                existing.ConfigValue = config.ConfigValue;
                existing.ConfigKey = config.ConfigKey;
                _k2Repository.SaveOrUpdateObject(existing);
            }
            else
            {
                _k2Repository.SaveOrUpdateObject(config);
            }
            
        }

        /// <summary>
        /// Never returns null. A missing key yields a new, empty ConfigParam.
        /// </summary>
        [UnitOfWork]
        public ConfigParam GetConfigParam(string key)
        {
            return _k2Repository.CurrentSession().QueryOver<ConfigParam>()
                .Where(m => m.ConfigKey == key).SingleOrDefault() ?? new ConfigParam();
        }

        /// <summary>
        /// Fetches ArticleCategory in the same query. DistinctRootEntity folds repeated article
        /// rows from that join to one instance each.
        /// </summary>
        [UnitOfWork]
        public IList<Article> GetAllArticle(string lang)
        {
            var query = _k2Repository.CurrentSession().QueryOver<Article>();
            query
                .Where(u => u.Language == lang).Fetch(SelectMode.Fetch, x => x.ArticleCategory).TransformUsing(Transformers.DistinctRootEntity);

           
            return query.OrderBy(x => x.ModifyDate).Desc.List();
        }

        /// <summary>
        /// Returns null for an unknown id, with its ArticleCategory already loaded when found.
        /// </summary>
        [UnitOfWork]
        public Article GetArticleById(int id)
        {
            var query = _k2Repository.CurrentSession().QueryOver<Article>();
            query
                .Where(u => u.Id == id);
            query.Fetch(SelectMode.Fetch, x => x.ArticleCategory);

            return query.SingleOrDefault();
        }

        /// <summary>
        /// Finds the member in em's Thuocdoithu with the largest Tentu below em.Tentu. The matches
        /// are sorted by Tentu descending and the first is taken. For example, with Tentu values 1,
        /// 3 and 5 and em.Tentu 4, the member with 3 is returned. Returns null when no Tentu is
        /// lower.
        /// </summary>
        [UnitOfWork]
        public Giaphathanhvien GetThanhVienAnh(Giaphathanhvien em)
        {
            ICriterion rest = Restrictions.Eq("Thuocdoithu", em.Thuocdoithu);
            rest = Restrictions.And(rest, Restrictions.Lt("Tentu", em.Tentu));
            IList l =  _k2Repository.GetObjectByCriterion(typeof (Giaphathanhvien), rest, Order.Desc("Tentu"));
            if (l == null || l.Count <=0)
            {
                return null;
            }
            return l[0] as Giaphathanhvien;
        }

        /// <summary>
        /// Lists members in anh's Thuocdoithu whose STT is greater than anh.STT, excluding anh
        /// itself by Id, in ascending STT order. Unlike GetThanhVienAnh, which uses Tentu, this
        /// method compares STT.
        /// </summary>
        [UnitOfWork]
        public IList GetListThanhVienEm(Giaphathanhvien anh)
        {
            ICriterion rest = Restrictions.Eq("Thuocdoithu", anh.Thuocdoithu);
            rest = Restrictions.And(rest, Restrictions.Gt("STT", anh.STT));
            rest = Restrictions.And(rest, Restrictions.Not(Restrictions.Eq("Id", anh.Id)));
            var criteria = _k2Repository.CurrentSession().CreateCriteria(typeof(Giaphathanhvien))
                .Add(rest).SetResultTransformer(new DistinctRootEntityResultTransformer());
            return _k2Repository.GetObjectByCriteriaPaged(criteria, -1, -1,
                Order.Asc("STT"));
        }

        /// <summary>
        /// Runs a T-SQL stored procedure through native SQL. AliasToBean copies each result column
        /// onto the Giaphathanhvien property with the same name, so every returned column needs a
        /// matching property or the mapping throws. The resulting objects are new instances not
        /// tracked by the session.
        /// </summary>
        [UnitOfWork]
        public IList GetCayGiaPhaById(int id)
        {
            var query = _k2Repository.CurrentSession()
                .CreateSQLQuery("exec GetCayGiaPha :id").SetParameter("id", id)
                .SetResultTransformer(Transformers.AliasToBean<Giaphathanhvien>());
            return query.List();
        }

        /// <summary>
        /// The ids string is passed whole as one parameter, so how it is split is left to the
        /// procedure. Results are mapped by column alias and are not session-tracked, as in
        /// GetCayGiaPhaById.
        /// </summary>
        [UnitOfWork]
        public IList<Giaphathanhvien> GetCayGiaPhaByIds(string ids)
        {
            var query = _k2Repository.CurrentSession()
                .CreateSQLQuery("exec GetCayGiaPhaByIds :ids").SetParameter("ids", ids)
                .SetResultTransformer(Transformers.AliasToBean<Giaphathanhvien>());
            return query.List<Giaphathanhvien>();
        }

        /// <summary>
        /// Returns the ThanhVienBenNgoai rows whose ThuocThanhVien equals the given member id, or
        /// an empty list when none match.
        /// </summary>
        [UnitOfWork]
        public IList<ThanhVienBenNgoai> GetThanhVienNgoai(int id)
        {
            return _k2Repository.CurrentSession().QueryOver<ThanhVienBenNgoai>()
                .Where(u=>u.ThuocThanhVien == id).List();
        }

        /// <summary>
        /// A blank search returns every ThanhVienBenNgoai row. Otherwise HotenAlias must contain
        /// the text. Unlike the member search, the text is not passed through Text.ReplaceChar
        /// first.
        /// </summary>
        [UnitOfWork]
        public IList<ThanhVienBenNgoai> SearchThanhVienNgoai(string thongTinKhac)
        {
            var query = _k2Repository.CurrentSession().QueryOver<ThanhVienBenNgoai>();
            if (!string.IsNullOrWhiteSpace(thongTinKhac))
            {
                query.WhereRestrictionOn(x => x.HotenAlias).IsLike("%" + thongTinKhac + "%");
            }
            return query.List();
        }
    }
}
