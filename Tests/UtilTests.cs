/*
 * Checks static helpers of the core library directly in the test domain, with no database or web
 * request involved. Most tests feed a fixed input and compare with the exact expected output. The
 * temporary files and folders the tests create are deleted at the end of each test.
 * ContainerResolvesInEachForm swaps the shared container out and puts the previous one back, so
 * other tests in the same domain keep theirs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web.UI.WebControls;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.Data.Entities.Chat;
using DrariLin.Core.Data.Repositories;
using DrariLin.Core.DataHelper;
using DrariLin.Core.Services;
using DrariLin.Core.Util;
using DrariLin.Data.Repositories;
using Xunit;

namespace DrariLin.Tests
{
    public class UtilTests
    {
        [Fact]
        public void Md5HashIsLowerCaseHex()
        {
            // MD5 of "abc", written as lower-case hexadecimal.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Encryption.StringToMd5Hash("abc"));
        }

        [Fact]
        public void NormalizeLikeStringEscapesQuotesAndWildcards()
        {
            // Traced: the quote is doubled, "[" becomes "[[]", "%" becomes "[%]" and "_" becomes
            // "[_]", while "]" is left as it is.
            Assert.Equal("it''s [[]50[%]][_]x", DataFactory.NormalizeLikeString("it's [50%]_x"));
        }

        [Fact]
        public void ReplaceCharDropsVietnameseMarks()
        {
            // Accented vowels and "Đ" are expected to lose their marks, while spaces and
            // punctuation stay.
            Assert.Equal("Nguyen Duc Thang, Le Thi Yen!", Text.ReplaceChar("Nguyễn Đức Thắng, Lê Thị Yến!"));
        }

        [Fact]
        public void EnumForBindMapsValuesToNames()
        {
            // Keys are the enum values as strings and values are the member names. PhoneType has
            // three members, with Home = 1 and Mobile = 3.
            var ht = MiscUtility.GetEnumForBind(typeof(PhoneType));
            Assert.Equal(3, ht.Count);
            Assert.Equal("Home", ht["1"]);
            Assert.Equal("Mobile", ht["3"]);
        }

        [Fact]
        public void FillIndexDropDownListForms()
        {
            var drop = new DropDownList();
            drop.Items.Add("old");
            // The "old" item is gone afterwards, so each fill replaces the list rather than
            // appending to it.
            MiscUtility.FillIndexDropDownList(drop, 2, 1);
            Assert.Equal(new[] { "0", "1", "2", "3" }, drop.Items.Cast<ListItem>().Select(i => i.Value));
            Assert.Equal("1", drop.SelectedValue);

            // Without a selected value, the two-argument form gives only the items 0 and 1.
            MiscUtility.FillIndexDropDownList(drop, 2);
            Assert.Equal(new[] { "0", "1" }, drop.Items.Cast<ListItem>().Select(i => i.Text));

            // The four-argument form is expected to give 3 to 5, with 4 selected.
            MiscUtility.FillIndexDropDownList(drop, 3, 5, 4);
            Assert.Equal(new[] { "3", "4", "5" }, drop.Items.Cast<ListItem>().Select(i => i.Value));
            Assert.Equal("4", drop.SelectedValue);
        }

        [Fact]
        public void SelectAndDeleteInListCollection()
        {
            var items = new ListItemCollection { "a", "b", "c" };
            MiscUtility.SetSelectedListCollection(items, "b");
            // Selecting a value that is not in the list leaves the earlier selection of "b" in
            // place.
            MiscUtility.SetSelectedListCollection(items, "none");
            Assert.True(items.FindByValue("b").Selected);
            Assert.False(items.FindByValue("a").Selected);

            MiscUtility.DeleteSelectedListCollection(items, "a");
            // Deleting a value that is not in the list changes nothing.
            MiscUtility.DeleteSelectedListCollection(items, "none");
            Assert.Equal(new[] { "b", "c" }, items.Cast<ListItem>().Select(i => i.Value));
        }

        [Fact]
        public void ExchangevalueSwapsTheFirstTwoColumns()
        {
            var dt = new DataTable();
            dt.Columns.Add("Id", typeof(int));
            dt.Columns.Add("Name");
            dt.Columns.Add("Other");
            dt.Rows.Add(1, "a", "x");
            dt.Rows.Add(2, "b", "y");
            // Between rows 0 and 1, the Id and Name values trade places while the third column
            // stays, giving 2, "b", "x" and 1, "a", "y".
            MiscUtility.Exchangevalue(dt, 0, 1);
            Assert.Equal(new object[] { 2, "b", "x" }, dt.Rows[0].ItemArray);
            Assert.Equal(new object[] { 1, "a", "y" }, dt.Rows[1].ItemArray);
        }

        [Fact]
        public void TemplateFillsSubjectAndBody()
        {
            string path = Path.GetTempFileName();
            // The subject and body sections are marked with [subject] and [body] tags, and each
            // gets its own replacement dictionary.
            File.WriteAllText(path, "[subject]\r\nHello {name}\r\n[/subject]\r\n[body]\r\n<p>Dear {name},</p>\r\n<p>{text}</p>\r\n[/body]\r\n");
            var parts = EmailUtil.ProcessTemplate(path,
                new Dictionary<string, string> { { "{name}", "An" } },
                new Dictionary<string, string> { { "{name}", "Bình" }, { "{text}", "Xin chào" } });
            // The subject uses "An" and the body "Bình", and the line breaks just inside the tags
            // are dropped.
            Assert.Equal(new[] { "Hello An", "<p>Dear Bình,</p>\r\n<p>Xin chào</p>" }, parts);

            // With empty dictionaries the placeholders stay as written, and the message is marked
            // as HTML.
            var message = EmailUtil.CreateMessage(path, new Dictionary<string, string>(), new Dictionary<string, string>());
            Assert.Equal("Hello {name}", message.Subject);
            Assert.StartsWith("<p>Dear {name}", message.Body);
            Assert.True(message.IsBodyHtml);
            File.Delete(path);
        }

        [Fact]
        public void SearchByExtensionsFiltersAndRecurses()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Path.Combine(dir, "sub"));
            foreach (var name in new[] { "a.jpg", "b.PNG", "c.txt", "sub/d.jpg" })
            {
                File.WriteAllText(Path.Combine(dir, name), "");
            }
            // Turns full paths into paths relative to dir and sorts them, so the comparison does
            // not depend on search order.
            Func<string[], string[]> names = files => files.Select(f => f.Substring(dir.Length + 1)).OrderBy(f => f).ToArray();

            // The extension match ignores case, so b.PNG counts. Only the recursive call adds
            // sub/d.jpg, and with no extensions every file is returned.
            Assert.Equal(new[] { "a.jpg", "b.PNG" }, names(FileImageUtil.SearchByExtensions(dir, false, "jpg", "png")));
            Assert.Equal(new[] { "a.jpg", "b.PNG", "sub/d.jpg" }, names(FileImageUtil.SearchByExtensions(dir, true, "jpg", "png")));
            Assert.Equal(new[] { "a.jpg", "b.PNG", "c.txt" }, names(FileImageUtil.SearchByExtensions(dir, false)));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ClearMessageRemovesCachedMessage()
        {
            var message = new ReturnMessage { Message = "hi", TimeStamp = new DateTime(2016, 3, 5, 14, 7, 0) };
            var other = new ReturnMessage { Message = "hi", TimeStamp = message.TimeStamp };
            // The cache is static and shared, so the test adds two entries with equal fields and
            // checks only those two objects.
            StaticConnected.CacheChatMessages.Add(message);
            StaticConnected.CacheChatMessages.Add(other);

            // A copy with equal fields is cleared first, then the message itself. Afterwards
            // message is gone and other remains.
            StaticConnected.ClearMessage(new ReturnMessage { Message = "hi", TimeStamp = message.TimeStamp });
            StaticConnected.ClearMessage(message);
            Assert.DoesNotContain(message, StaticConnected.CacheChatMessages);
            Assert.Contains(other, StaticConnected.CacheChatMessages);
        }

        [Fact]
        public void ContainerResolvesInEachForm()
        {
            // The current container is kept so it can be restored at the end for other tests in
            // the same domain.
            var previous = InitContainer.IsInitialized ? InitContainer.Container : null;
            InitContainer.Initialize(null);
            Assert.False(InitContainer.IsInitialized);
            // Once the container is set to null, reading Container is expected to throw
            // InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => InitContainer.Container);

            var container = new WindsorContainer();
            container.Register(
                Component.For<IK2Repository>().ImplementedBy<NhK2Repository>().Named("repository"),
                Component.For<IK2Service>().ImplementedBy<K2Service>().Named("service"));
            InitContainer.Initialize(container);

            Assert.True(InitContainer.IsInitialized);
            // Both the Type and generic forms are checked, each with and without a component name.
            Assert.IsType<K2Service>(InitContainer.Resolve(typeof(IK2Service)));
            Assert.IsType<NhK2Repository>(InitContainer.Resolve(typeof(IK2Repository), "repository"));
            Assert.IsType<K2Service>(InitContainer.Resolve<IK2Service>());
            Assert.IsType<K2Service>(InitContainer.Resolve<IK2Service>("service"));
            InitContainer.Initialize(previous);
        }
    }
}
