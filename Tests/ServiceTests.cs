/*
 * Checks the service layer's queries on the test database. Each test seeds rows in one
 * Database.Run and then reads them through Program.InUnitOfWork or another Run. Tests that expect
 * exact lists or counts first empty the tables they read with Database.Clear. The others look rows
 * up by keys they set themselves. Family members come from Database.Family, which Database.Start
 * is expected to provide.
 */
using System;
using System.Linq;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Entities.Chat;
using DrariLin.Core.Data.Entities.Identity;
using DrariLin.Core.Util;
using DrariLin.Example;
using Xunit;

namespace DrariLin.Tests
{
    public class ServiceTests
    {
        public ServiceTests()
        {
            Database.Start();
        }

        [Fact]
        public void UserIsFoundByNameAndStoredHash()
        {
            // Only the MD5 hash of the password is stored. GetUser is expected to match that hash
            // and, as the next assertions show, to find nothing for the plain text.
            var user = new User { UserName = "truong.ho", PasswordHash = Encryption.StringToMd5Hash("mật khẩu") };
            Database.Run(s => s.SaveOrUpdate(user));
            Database.Run(s =>
            {
                Assert.Equal(user.Id, s.GetUser("truong.ho", Encryption.StringToMd5Hash("mật khẩu")).Id);
                Assert.Null(s.GetUser("truong.ho", "mật khẩu"));
                // The user name lookup is expected to ignore case: "Truong.Ho" finds "truong.ho".
                Assert.Equal(user.PasswordHash, s.GetUserByUserName("Truong.Ho").PasswordHash);
                Assert.Null(s.GetUserByUserName("none"));
            });
        }

        [Fact]
        public void HtmlContentWithAndWithoutAction()
        {
            Database.Run(s =>
            {
                // Two banner rows share section and action but differ in language, and the footer
                // row has no action at all.
                s.SaveOrUpdate(new HtmlContent { ViewSection = "banner", ViewAction = "Index", Language = "vi", Content = "<b>Trang chủ</b>" });
                s.SaveOrUpdate(new HtmlContent { ViewSection = "banner", ViewAction = "Index", Language = "en", Content = "<b>Home</b>" });
                s.SaveOrUpdate(new HtmlContent { ViewSection = "footer", Language = "vi", Content = "Liên hệ" });
            });
            Database.Run(s =>
            {
                // An exact action, section and language find the Vietnamese banner. ToEditModel is
                // expected to carry its content across.
                Assert.Equal("<b>Trang chủ</b>", s.GetHtmlContent("Index", "banner", "vi").ToEditModel().Content);
                // An empty or a null action is expected to match on section and language alone,
                // finding the Index banner and the footer without an action.
                Assert.Equal("<b>Home</b>", s.GetHtmlContent("", "banner", "en").Content);
                Assert.Equal("Liên hệ", s.GetHtmlContent(null, "footer", "vi").Content);
                // A missing entry is expected to come back as an empty object with Id 0 and null
                // content, not as null.
                var missing = s.GetHtmlContent("About", "banner", "vi");
                Assert.Equal(0, missing.Id);
                Assert.Null(missing.ToEditModel().Content);
            });
        }

        [Fact]
        public void ArticlesByAliasLanguageCategoryAndId()
        {
            // Both tables are emptied so only the four articles below can appear in the lists.
            Database.Clear("Articles", "ArticleCategories");
            var news = new ArticleCategory { Name = "Tin tức", Code = "news", Language = "vi" };
            var about = new ArticleCategory { Name = "Giới thiệu", Code = "about", Language = "vi" };
            // Each article's CreateDate is January `day` and its ModifyDate February `day` of
            // 2026. The day decides the expected order below.
            Func<string, ArticleCategory, string, int, Article> article = (alias, category, lang, day) => new Article
            {
                Alias = alias, Title = alias, ArticleCategory = category, Language = lang,
                CreateDate = new DateTime(2026, 1, day), ModifyDate = new DateTime(2026, 2, day)
            };
            var first = article("gio-to", news, "vi", 1);
            var later = article("hop-ho", news, "vi", 3);
            var history = article("lich-su", about, "vi", 2);
            var english = article("meeting", news, "en", 4);
            Database.Run(s =>
            {
                foreach (var o in new object[] { news, about, first, later, history, english })
                {
                    s.SaveOrUpdate(o);
                }
            });
            Assert.Equal(later.Id, Program.InUnitOfWork(s => s.GetArticleByAlias("hop-ho")).Id);
            Assert.Null(Program.InUnitOfWork(s => s.GetArticleByAlias("none")));
            // Only Vietnamese articles in "news" are expected, newest CreateDate first: hop-ho on
            // day 3, then gio-to on day 1. The English one and the "about" one are left out.
            Assert.Equal(new[] { "hop-ho", "gio-to" }, Program.InUnitOfWork(s => s.GetArticle("vi", "news")).Select(a => a.Alias));
            // All Vietnamese articles across categories, newest first: days 3, 2, 1.
            Assert.Equal(new[] { "hop-ho", "lich-su", "gio-to" }, Program.InUnitOfWork(s => s.GetAllArticle("vi")).Select(a => a.Alias));
            // Loading by id is expected to bring the article's category with it.
            Assert.Equal("about", Program.InUnitOfWork(s => s.GetArticleById(history.Id)).ArticleCategory.Code);
        }

        [Fact]
        public void ChatMessagesPrivateForEmailAndChatList()
        {
            Database.Clear("ChatMessage");
            // Builds a message sent at 10:minute on a fixed day. A null recipient makes it a
            // message without a ToUser, and `sent` sets IsSendEmail.
            Func<string, string, int, bool, ChatMessage> message = (from, to, minute, sent) => new ChatMessage
            {
                FromUser = from, ToUser = to, Message = from + minute, TimeStamp = new DateTime(2026, 3, 1, 10, minute, 0), IsSendEmail = sent
            };
            // m1 from u1 with no recipient at 10:00, m2 from admin to u1 at 10:05 and already
            // e-mailed, m3 from u2 at 10:02, m4 from u1 at 10:01 and already e-mailed.
            var m1 = message("u1", null, 0, false);
            var m2 = message("admin", "u1", 5, true);
            var m3 = message("u2", null, 2, false);
            var m4 = message("u1", null, 1, true);
            Database.Run(s =>
            {
                foreach (var m in new[] { m1, m2, m3, m4 })
                {
                    s.SaveOrUpdate(m);
                }
            });
            Func<System.Collections.Generic.IEnumerable<ChatMessage>, int[]> ids = list => list.Select(m => m.Id).ToArray();
            // The expected order m4, m2, m1 is the reverse of saving order, not of time, since m2
            // is the latest. m3, which involves only u2, is excluded.
            Assert.Equal(ids(new[] { m4, m2, m1 }), ids(Program.InUnitOfWork(s => s.GetPrivateMessage("u1", "u1", 10))));
            // A limit of 2 keeps the first two of that order.
            Assert.Equal(ids(new[] { m4, m2 }), ids(Program.InUnitOfWork(s => s.GetPrivateMessage("u1", "u1", 2))));
            // With limit 1 and skip 1 only the second entry, m2, is left.
            Assert.Equal(ids(new[] { m2 }), ids(Program.InUnitOfWork(s => s.GetPrivateMessage("u1", "u1", 1, 1))));
            // Only u1's own message that is not yet e-mailed is due: m4 was sent and m2 came from
            // admin.
            Assert.Equal(ids(new[] { m1 }), ids(Program.InUnitOfWork(s => s.GetMessageForSendEmail("u1"))));
        }

        [Fact]
        public void ChatListGivesEachSendersLatestMessageAndSavesNothing()
        {
            Database.Clear("ChatMessage");
            // Five messages at 10:00 to 10:04, named m0 to m4. Only hoa and minh send one without
            // a recipient, and khai only writes to hoa.
            var sent = new[] { new[] { "hoa", null }, new[] { "minh", null }, new[] { "hoa", "minh" }, new[] { "khai", "hoa" }, new[] { "minh", "hoa" } };
            Database.Run(s =>
            {
                for (int i = 0; i < sent.Length; i++)
                {
                    s.SaveOrUpdate(new ChatMessage { FromUser = sent[i][0], ToUser = sent[i][1], Message = "m" + i, TimeStamp = new DateTime(2026, 3, 1, 10, i, 0) });
                }
            });

            var chats = Program.InUnitOfWork(s => s.GetChatList());
            // One entry each is expected for hoa and minh, and none for khai. Each carries "m4",
            // the latest message of that user's conversation, though minh sent it, so the entries
            // differ from the stored rows.
            Assert.Equal(new[] { "hoa: m4", "minh: m4" }, chats.Select(m => m.FromUser + ": " + m.Message));
            // The stored senders still match the seed in id order, so building the chat list
            // changed no saved row.
            Assert.Equal(sent.Select(m => m[0]), Program.InUnitOfWork(s => s.GetAll<ChatMessage>()).OrderBy(m => m.Id).Select(m => m.FromUser));
        }

        [Fact]
        public void ConfigParamIsInsertedThenUpdatedByKey()
        {
            Database.Run(s => s.SaveOrUpdateConfigParam(new ConfigParam { ConfigKey = ConfigParam.EMAIL_CC, ConfigValue = "a@example.org" }));
            Database.Run(s => s.SaveOrUpdateConfigParam(new ConfigParam { ConfigKey = ConfigParam.EMAIL_CC, ConfigValue = "b@example.org" }));
            var stored = Program.InUnitOfWork(s => s.GetConfigParam(ConfigParam.EMAIL_CC));
            Assert.Equal("b@example.org", stored.ConfigValue);
            Assert.Single(Program.InUnitOfWork(s => s.GetAll<ConfigParam>()), c => c.ConfigKey == ConfigParam.EMAIL_CC);
            // An unknown key is expected to give an empty object with Id 0 and null value, not
            // null.
            var missing = Program.InUnitOfWork(s => s.GetConfigParam("none"));
            Assert.Equal(0, missing.Id);
            Assert.Null(missing.ConfigValue);
        }

        [Fact]
        public void OutsideMembersOfAMemberAndBySearch()
        {
            // The table is emptied so the two members linked to `an` and the search counts below
            // are exact.
            Database.Clear("ThanhVienBenNgoai");
            int an = Database.Family[0].Id, binh = Database.Family[1].Id;
            Database.Run(s =>
            {
                s.SaveOrUpdate(new ThanhVienBenNgoai { Hoten = "Phạm Văn Rể", HotenAlias = "Pham Van Re", ThuocThanhVien = an, IdVaiTro = 1 });
                s.SaveOrUpdate(new ThanhVienBenNgoai { Hoten = "Lý Thị Dâu", HotenAlias = "Ly Thi Dau", ThuocThanhVien = an, IdVaiTro = 2 });
                s.SaveOrUpdate(new ThanhVienBenNgoai { Hoten = "Hồ Văn Rể", HotenAlias = "Ho Van Re", ThuocThanhVien = binh, IdVaiTro = 1 });
            });
            Assert.Equal(new[] { "Phạm Văn Rể", "Lý Thị Dâu" }, Program.InUnitOfWork(s => s.GetThanhVienNgoai(an)).Select(t => t.Hoten));
            // The search is expected to match the unaccented HotenAlias: "Van Re" finds both "Văn
            // Rể" rows in saving order.
            Assert.Equal(new[] { "Phạm Văn Rể", "Hồ Văn Rể" }, Program.InUnitOfWork(s => s.SearchThanhVienNgoai("Van Re")).Select(t => t.Hoten));
            // A search of a single space is expected to return all three rows.
            Assert.Equal(3, Program.InUnitOfWork(s => s.SearchThanhVienNgoai(" ")).Count);
        }
    }
}
