/*
 * Declares one service contract that joins generic persistence calls, which take any object or
 * Type, with domain lookups for people, users, HTML content, articles, chat messages, config
 * parameters and Giaphathanhvien records. Several statistics methods hand back their counts
 * through out parameters instead of a return value. Results mix non-generic IList with IList<T>
 * and List<T>, so callers may need casts.
 */
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Entities.Chat;
using DrariLin.Core.Data.Entities.Identity;
using NHibernate.Criterion;
using System.Collections;
using System.Collections.Generic;
namespace DrariLin.Core.Services
{
    public interface IK2Service
    {
        void SessionClear();
        void SaveOrUpdate(object obj);
        void Update(object obj);
        void Delete(object obj);
        object GetObjectById(System.Type type, int id);
        T GetById<T>(int id);
        IList GetAll(System.Type type);
        IList<T> GetAll<T>();
        System.Collections.IList GetPeopleList();
        void CreatePerson(Person person);
        void UpdatePerson(Person person);
        void DeletePerson(int personId);

        User GetUser(string userName, string password);
        User GetUserByUserName(string userName);
        HtmlContent GetHtmlContent(string viewAction, string name, string currLang);
        Giaphathanhvien GetThanhVien(int id);
        IList<Giaphathanhvien> SearchGiaPhaThanhVienDoiThu(string searchString, string gioitinhId, string tinhtrangId, string diachi, string nghenghiep, bool? thamkhao);
        IList<Giaphathanhvien> GetGiaPhaThanhVienDoiThu(int? doithu, bool? thamkhao);
        List<int> GetDoiThu();
        Article GetArticleByAlias(string alias);
        /// <summary>
        /// The three counts come back only through out parameters, and doithu is a string here but
        /// an int in GetSoNguoiByDoiThu.
        /// </summary>
        void GetThongKeTong(string doithu, out int slt, out int slnam, out int slnu, bool? thamkhao);
        int GetSoNguoiByDoiThu(int doithu);
        void GetThongKeTongMat(string doithu, out int slt, out int slnam, out int slnu, bool? thamkhao);

        /// <summary>
        /// This overload adds a leading id and otherwise matches the next one, returning four
        /// counts through out parameters.
        /// </summary>
        void GetThongKeDoiThu(int id, int doithu, out int tong, out int tongmat, out int slnam, out int slnu);
        void GetThongKeDoiThu(int doithu, out int tong, out int tongmat, out int slnam, out int slnu);
        IList<Article> GetArticle(string lang, string code);
        IList<ChatMessage> GetPrivateMessage(string fromid, string toid, int take);
        /// <summary>
        /// Unlike the overload above, this one takes a skip counter alongside the take counter.
        /// </summary>
        IList<ChatMessage> GetPrivateMessage(string fromid, string toid, int takeCounter, int skipCounter);
        IList<ChatMessage> GetMessageForSendEmail(string connectId);
        List<ChatMessage> GetChatList();
        void SaveOrUpdateConfigParam(ConfigParam config);
        ConfigParam GetConfigParam(string key);
        IList<Article> GetAllArticle(string lang);
        Article GetArticleById(int id);
        Giaphathanhvien GetThanhVienAnh(Giaphathanhvien em);
        IList GetListThanhVienEm(Giaphathanhvien anh);
        System.Collections.IList GetCayGiaPhaById(int id);
        /// <summary>
        /// Takes all ids in a single string, whereas GetCayGiaPhaById takes one int and returns a
        /// non-generic IList.
        /// </summary>
        IList<Giaphathanhvien> GetCayGiaPhaByIds(string ids);

        IList<ThanhVienBenNgoai> GetThanhVienNgoai(int id);
        IList<ThanhVienBenNgoai> SearchThanhVienNgoai(string thongTinKhac);


    }
}
