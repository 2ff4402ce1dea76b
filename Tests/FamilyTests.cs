/*
 * Checks the K2Service queries against the family that Database seeds once, with each call in its
 * own unit of work. Every expected list follows from that data: Cúc is the only living woman, Đức
 * the only living man, and Dung, a Trần, is left out unless reference members are asked for.
 */
using System.Collections.Generic;
using System.Linq;
using DrariLin.Core.Data.Entities;
using DrariLin.Core.DataHelper;
using DrariLin.Example;
using Xunit;

namespace DrariLin.Tests
{
    /// <summary>Over the example's family: An (1st generation); Bình, Cúc and Dung, a reference
    /// member (2nd); Đức, Bình's son (3rd). An, Bình and Dung are dead.</summary>
    public class FamilyTests
    {
        private readonly Giaphathanhvien _an, _binh, _cuc, _dung, _duc;

        public FamilyTests()
        {
            Database.Start();
            _an = Database.Family[0];
            _binh = Database.Family[1];
            _cuc = Database.Family[2];
            _dung = Database.Family[3];
            _duc = Database.Family[4];
        }

        private static string[] Names(IEnumerable<Giaphathanhvien> members)
        {
            return members.Select(m => m.Hoten).ToArray();
        }

        private static string[] Search(string name, string gioitinh = "", string tinhtrang = "", string diachi = "", string other = "", bool? thamkhao = null)
        {
            return Names(Program.InUnitOfWork(s => s.SearchGiaPhaThanhVienDoiThu(name, gioitinh, tinhtrang, diachi, other, thamkhao)));
        }

        [Fact]
        public void MemberIsLoadedWithLookupsParentAndChildren()
        {
            // The lookups, parent and children are read after the unit of work has committed. An
            // id with no member gives null.
            var binh = Program.InUnitOfWork(s => s.GetThanhVien(_binh.Id));
            Assert.Equal("Nam", binh.GioiTinh.Gioitinh);
            Assert.Equal("Đã mất", binh.TinhTrang.Tinhtrang);
            Assert.Equal("Con", binh.VaiTro.Vaitro);
            Assert.Equal(_an.Hoten, binh.Parent.Hoten);
            Assert.Equal(new[] { _duc.Hoten }, Names(binh.GiaPhaCon));
            Assert.Null(Program.InUnitOfWork(s => s.GetThanhVien(-1)));
        }

        [Fact]
        public void SearchByNameAliasAndEachFilter()
        {
            Assert.Equal(new[] { _binh.Hoten }, Search("Nguyễn Văn Bình"));
            Assert.Equal(new[] { _duc.Hoten }, Search("Đức"));
            // The lower-case, unmarked nguyen finds the four Nguyễn members, whose aliases start
            // with Nguyen.
            Assert.Equal(new[] { _an.Hoten, _binh.Hoten, _cuc.Hoten, _duc.Hoten }, Search("nguyen"));
            // Gender 2 is Nữ and state 2 is Đã mất. Each filter narrows the name search, and Dung
            // stays out as a reference member.
            Assert.Equal(new[] { _cuc.Hoten }, Search("Nguyễn", gioitinh: "2"));
            Assert.Equal(new[] { _an.Hoten, _binh.Hoten }, Search("Nguyễn", tinhtrang: "2"));
            Assert.Equal(new[] { _cuc.Hoten }, Search("Nguyễn", diachi: "Huế"));
            // The text filter ignores case: Bình's occupation Giáo viên and Cúc's summary both
            // hold giáo viên.
            Assert.Equal(new[] { _binh.Hoten, _cuc.Hoten }, Search("Nguyễn", other: "giáo viên"));
            Assert.Empty(Search("Nguyễn", gioitinh: "1", other: "Nội trợ"));
        }

        [Fact]
        public void TextComparesIgnoringCaseButNotAccents()
        {
            Assert.Equal(new[] { _duc.Hoten }, Search("", diachi: "đà nẵng"));
            Assert.Empty(Search("", diachi: "da nang"));
            DataFactory.ExecuteNonQuery("INSERT INTO ConfigParam (ConfigKey, ConfigValue) VALUES ('like.1', N'giảm 50%'), ('like.2', N'giảm 500')");
            // NormalizeLikeString makes the % of 50% literal, so only giảm 50% matches. Unescaped,
            // the pattern %50% would match giảm 500 as well.
            Assert.Equal("like.1", DataFactory.ExecuteScalar("SELECT ConfigKey FROM ConfigParam WHERE ConfigValue LIKE N'%" + DataFactory.NormalizeLikeString("50%") + "'"));
        }

        [Fact]
        public void ReferenceMembersShowOnlyWhenAskedFor()
        {
            Assert.Equal(new[] { _cuc.Hoten }, Search("Thị"));
            Assert.Equal(new[] { _cuc.Hoten, _dung.Hoten }, Search("Thị", thamkhao: true));

            // With no generation, only An comes back. The later lists are sorted by Tentu (2, 3,
            // 4) because the query's own order is not what is checked.
            Assert.Equal(new[] { _an.Hoten }, Names(Program.InUnitOfWork(s => s.GetGiaPhaThanhVienDoiThu(null, null))));
            Assert.Equal(new[] { _binh.Hoten, _cuc.Hoten }, Names(Program.InUnitOfWork(s => s.GetGiaPhaThanhVienDoiThu(2, false)).OrderBy(m => m.Tentu)));
            Assert.Equal(new[] { _binh.Hoten, _cuc.Hoten, _dung.Hoten }, Names(Program.InUnitOfWork(s => s.GetGiaPhaThanhVienDoiThu(2, true)).OrderBy(m => m.Tentu)));
        }

        [Fact]
        public void GenerationsAndNeighbours()
        {
            Assert.Equal(new[] { 1, 2, 3 }, Program.InUnitOfWork(s => s.GetDoiThu()).OrderBy(d => d));
            Assert.Equal(3, Program.InUnitOfWork(s => s.GetSoNguoiByDoiThu(2)));
            // Among An's children, with Laconthu 1 to 3, the one before Cúc is Bình, and Bình has
            // none before. After Bình come Cúc and Dung, and after Dung none.
            Assert.Equal(_binh.Hoten, Program.InUnitOfWork(s => s.GetThanhVienAnh(_cuc)).Hoten);
            Assert.Null(Program.InUnitOfWork(s => s.GetThanhVienAnh(_binh)));
            Assert.Equal(new[] { _cuc.Hoten, _dung.Hoten }, Names(Program.InUnitOfWork(s => s.GetListThanhVienEm(_binh)).Cast<Giaphathanhvien>()));
            Assert.Empty(Program.InUnitOfWork(s => s.GetListThanhVienEm(_dung)));
        }

        [Fact]
        public void TotalsFollowTheReferenceFlagAndGeneration()
        {
            // A member whose flag is unset counts as no reference member, as in the lists.
            DataFactory.ExecuteNonQuery("UPDATE GiaPhaThanhVien SET ThanhVienThamKhao = NULL WHERE Id = @id", new DataParameter("@id", _cuc.Id));
            var counts = Program.InUnitOfWork(s =>
            {
                var all = new List<int>();
                // Null and false give the same numbers from An, Bình, Cúc and Đức: 4 members, 3
                // men, 1 woman, 2 dead, both men. Generation 2 gives Bình and Cúc, and dead in
                // generation 1 is An alone.
                foreach (var thamkhao in new bool?[] { null, false })
                {
                    int total, men, women;
                    s.GetThongKeTong("", out total, out men, out women, thamkhao);
                    all.AddRange(new[] { total, men, women });
                    s.GetThongKeTongMat("", out total, out men, out women, thamkhao);
                    all.AddRange(new[] { total, men, women });
                }
                int t, m, w;
                s.GetThongKeTong("2", out t, out m, out w, null);
                all.AddRange(new[] { t, m, w });
                s.GetThongKeTongMat("1", out t, out m, out w, true);
                all.AddRange(new[] { t, m, w });
                return all;
            });
            DataFactory.ExecuteNonQuery("UPDATE GiaPhaThanhVien SET ThanhVienThamKhao = 0 WHERE Id = @id", new DataParameter("@id", _cuc.Id));
            Assert.Equal(new[]
            {
                4, 3, 1, 2, 2, 0,
                4, 3, 1, 2, 2, 0,
                2, 1, 1, 1, 1, 0
            }, counts);
        }

        [Fact]
        public void GenerationCountsWithAndWithoutAMember()
        {
            var counts = Program.InUnitOfWork(s =>
            {
                int tong, tongmat, nam, nu, tong2, tongmat2, nam2, nu2;
                s.GetThongKeDoiThu(2, out tong, out tongmat, out nam, out nu);
                s.GetThongKeDoiThu(_binh.Id, 2, out tong2, out tongmat2, out nam2, out nu2);
                return new[] { tong, tongmat, nam, nu, tong2, tongmat2, nam2, nu2 };
            });
            // Generation 2 holds Bình, Cúc and Dung: 3 in all, 2 dead, 1 man, 2 women. Passing
            // Bình's id leaves Bình out, giving 2, 1, 0, 2.
            Assert.Equal(new[] { 3, 2, 1, 2, 2, 1, 0, 2 }, counts);
        }

        [Fact]
        public void TreeProceduresGiveDescendantsInTreeOrder()
        {
            var tree = Program.InUnitOfWork(s => s.GetCayGiaPhaById(_an.Id)).Cast<Giaphathanhvien>().ToList();
            // The tree is depth first, siblings in Laconthu order, reference members included: An,
            // Bình, Bình's son Đức, then Cúc and Dung. NameTree joins the ancestors' names with
            // slashes.
            Assert.Equal(new[] { _an.Hoten, _binh.Hoten, _duc.Hoten, _cuc.Hoten, _dung.Hoten }, Names(tree));
            var duc = tree[2];
            Assert.Equal("Nguyễn Văn An / Nguyễn Văn Bình / Nguyễn Văn Đức", duc.NameTree);
            Assert.Equal(new object[] { _duc.Id, _binh.Id, 3, 1, 1, 1 }, new object[] { duc.Id, duc.ParentId, duc.Thuocdoithu, duc.Laconthu, duc.GioiTinhId, duc.TinhTrangId });
            Assert.True(tree[4].ThanhVienThamKhao);
            Assert.Null(tree[0].ParentId);

            Assert.Equal(new[] { _binh.Hoten, _duc.Hoten }, Names(Program.InUnitOfWork(s => s.GetCayGiaPhaById(_binh.Id)).Cast<Giaphathanhvien>()));
            Assert.Empty(Program.InUnitOfWork(s => s.GetCayGiaPhaById(-1)));
            // The ids go in as one comma-separated string. Only the listed members come back, An
            // first, without their descendants.
            Assert.Equal(new[] { _an.Hoten, _cuc.Hoten }, Names(Program.InUnitOfWork(s => s.GetCayGiaPhaByIds(_cuc.Id + ", " + _an.Id))));
        }
    }
}
