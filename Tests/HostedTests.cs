/*
 * Runs the parts of the web library that need an ASP.NET request inside a real ASP.NET application
 * domain. WebHost builds a temporary site folder and asks ApplicationHost to create a HostRunner
 * there. The folder holds the test output's assemblies, the tests' config as web.config and a few
 * image files. xUnit's class fixture shares that one host across every test of HostedTests. Each
 * test calls across the domain boundary through the MarshalByRefObject proxy. HostRunner wraps
 * each call in a fresh HttpContext, with cookie and Accept-Language headers that the test chooses.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using DrariLin.Core.CustomAuthentication;
using DrariLin.Core.Data.Entities.Identity;
using DrariLin.Core.Extensions;
using DrariLin.Core.Util;
using DrariLin.Example;
using Xunit;

namespace DrariLin.Tests
{
    /// <summary>
    /// Runs in an ASP.NET application domain, whose web.config is the tests' config, and gives each
    /// call a request of its own, as the web site's pages would.
    /// </summary>
    public class HostRunner : MarshalByRefObject
    {
        /// <summary>
        /// Supplies only the Cookie and Accept-Language headers from the values given, and every
        /// other known header comes from SimpleWorkerRequest. The request targets default.aspx with
        /// an empty query, and its output goes into a StringWriter that nothing reads.
        /// </summary>
        private class Request : SimpleWorkerRequest
        {
            private readonly string _cookie, _languages;

            public Request(string cookie, string languages) : base("default.aspx", "", new StringWriter())
            {
                _cookie = cookie;
                _languages = languages;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return index == HeaderCookie ? _cookie : index == HeaderAcceptLanguage ? _languages : base.GetKnownRequestHeader(index);
            }
        }

        private static T InRequest<T>(string cookie, string languages, Func<T> work)
        {
            // The language code under test changes the thread's cultures, as LanguageState shows.
            // They are saved here and put back in finally, so one call's cultures do not carry
            // into the next call on the same host thread, even when work throws.
            var cultures = new[] { Thread.CurrentThread.CurrentCulture, Thread.CurrentThread.CurrentUICulture };
            HttpContext.Current = new HttpContext(new Request(cookie, languages));
            try
            {
                return work();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultures[0];
                Thread.CurrentThread.CurrentUICulture = cultures[1];
                // Clearing the context after each call leaves no request behind for code that
                // reads HttpContext.Current outside InRequest.
                HttpContext.Current = null;
            }
        }

        /// <summary>The culture cookie's value and days to expiry, and the thread's cultures.</summary>
        private static string LanguageState()
        {
            // Reads the culture cookie from the response, which the language calls are expected to
            // write. Expires minus now, rounded, gives whole days, so a cookie set for a year
            // reads as 365, giving for example "en 365 en en-US".
            var cookie = HttpContext.Current.Response.Cookies["culture"];
            return string.Join(" ", cookie.Value, Math.Round((cookie.Expires - DateTime.Now).TotalDays),
                Thread.CurrentThread.CurrentUICulture.Name, Thread.CurrentThread.CurrentCulture.Name);
        }

        public string SetLanguage(string lang)
        {
            // Neither a cookie nor an Accept-Language header is sent, so the result depends on
            // lang alone.
            return InRequest(null, null, () =>
            {
                new LanguageMang().SetLanguage(lang);
                return LanguageState();
            });
        }

        public string CurrentLanguage(string cookie, string languages)
        {
            // The language's full name goes in front of the state, for example "English en 365 en
            // en-US" when the cookie holds en.
            return InRequest(cookie, languages, () => LanguageMang.CurrentLanguage(HttpContext.Current.Request).LanguageFullName + " " + LanguageState());
        }

        public string[] GetAllImage(string path)
        {
            return InRequest(null, null, () => FileImageUtil.GetAllImage(path).Select(i => i.FileName).ToArray());
        }

        public string StringIndent(int level)
        {
            return MiscUtility.StringIndent(level);
        }

        public string[] MembershipUserOf(string userName)
        {
            // Static state belongs to one application domain, so the container and session factory
            // set up in the test domain are not seen here. Both are built again on every call
            // before the lookup runs in a unit of work.
            Program.InitializeContainer(Program.BuildSessionFactory());
            var user = new CustomMembershipUser(Program.InUnitOfWork(s => s.GetUserByUserName(userName)));
            return new[] { user.ProviderName, user.UserName, user.ProviderUserKey.ToString(), user.UserId.ToString(), user.FirstName };
        }
    }

    public sealed class WebHost : IDisposable
    {
        /// <summary>
        /// A new Guid in the name gives each host its own temporary site folder.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "drarilin-host-" + Guid.NewGuid());
        public readonly HostRunner Runner;

        public WebHost()
        {
            // ApplicationHost loads HostRunner from the site's bin folder, so every .dll and .exe
            // of the test output is copied there first.
            string bin = Directory.CreateDirectory(Path.Combine(Folder, "bin")).FullName;
            string output = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string file in Directory.GetFiles(output, "*.dll").Concat(Directory.GetFiles(output, "*.exe")))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)));
            }
            // The tests' configuration file becomes the site's web.config, so code in the host
            // reads the same settings as the test run.
            File.Copy(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile, Path.Combine(Folder, "web.config"));
            // Two images, a text file and an image in a subfolder. GetAllImage on /images is
            // expected to list only a.jpg and b.png, in that order, leaving out the other
            // extension and the subfolder.
            Directory.CreateDirectory(Path.Combine(Folder, "images", "old"));
            foreach (string name in new[] { "b.png", "a.jpg", "c.txt", "old/d.gif" })
            {
                File.WriteAllText(Path.Combine(Folder, "images", name), "");
            }
            // The object returned is a proxy into the new application domain, and each call
            // through it runs there.
            Runner = (HostRunner)ApplicationHost.CreateApplicationHost(typeof(HostRunner), "/", Folder);
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }

    public class HostedTests : IClassFixture<WebHost>
    {
        private readonly HostRunner _host;

        /// <summary>
        /// xUnit's IClassFixture gives every test of this class the same WebHost, created once and
        /// disposed after the last test.
        /// </summary>
        public HostedTests(WebHost host)
        {
            _host = host.Runner;
        }

        [Fact]
        public void SetLanguageSetsCookieAndCultures()
        {
            Assert.Equal("en 365 en en-US", _host.SetLanguage("en"));
            // A language other than en is expected to fall back to Vietnamese: fr gives vi with
            // the vi-VN culture.
            Assert.Equal("vi 365 vi vi-VN", _host.SetLanguage("fr"));
        }

        [Fact]
        public void CurrentLanguageFromCookieBrowserOrDefault()
        {
            // The cookie decides before the browser header, so culture=en wins over vi. Without a
            // cookie, a header led by en gives English. One led by en-US gives Vietnamese even
            // though en follows it, and no header at all gives Vietnamese.
            Assert.Equal("English en 365 en en-US", _host.CurrentLanguage("culture=en", "vi"));
            Assert.Equal("English en 365 en en-US", _host.CurrentLanguage(null, "en,vi;q=0.5"));
            Assert.Equal("Việt Nam vi 365 vi vi-VN", _host.CurrentLanguage(null, "en-US,en;q=0.5"));
            Assert.Equal("Việt Nam vi 365 vi vi-VN", _host.CurrentLanguage(null, null));
        }

        [Fact]
        public void GetAllImageListsImagesWithVirtualPaths()
        {
            Assert.Equal(new[] { "/images/a.jpg", "/images/b.png" }, _host.GetAllImage("/images"));
        }

        [Fact]
        public void StringIndentRepeatsTheIndentUnit()
        {
            // One indent unit is a dot and eight non-breaking spaces. Level 0 gives the empty
            // string, and level 2 gives two units.
            string unit = "." + new string('\u00a0', 8);
            Assert.Equal("", _host.StringIndent(0));
            Assert.Equal(unit + unit, _host.StringIndent(2));
        }

        [Fact]
        public void MembershipUserFromStoredUser()
        {
            // The user is saved from the test domain and read back by the host through its own
            // session factory, so both must reach the same database.
            Database.Start();
            var user = new User { UserName = "thanh.vien", PasswordHash = Encryption.StringToMd5Hash("x") };
            Database.Run(s => s.SaveOrUpdate(user));
            // Expected values: provider name CustomMembership, the row id as both provider key and
            // user id, and the user name again as first name.
            Assert.Equal(new[] { "CustomMembership", "thanh.vien", user.Id.ToString(), user.Id.ToString(), "thanh.vien" },
                _host.MembershipUserOf("thanh.vien"));
        }
    }
}
