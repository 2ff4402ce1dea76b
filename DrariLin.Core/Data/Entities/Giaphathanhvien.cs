/*
 * Persists Giaphathanhvien rows of table GiaPhaThanhVien. Each row links to a parent row by
 * ParentId, which makes a tree, and points to lookup rows for GioiTinh, TinhTrang and VaiTro. Map
 * maps the stored columns and the references. Several read-only properties derive display text
 * from stored values, and some plain properties are never mapped and live only on the object.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using FluentNHibernate.Mapping;
namespace DrariLin.Core.Data.Entities
{
    public class Giaphathanhvien
    {
        public virtual int Id { get; set; }
        [DisplayName("Thuộc thành viên")]
        public virtual int? ParentId { get; set; }
        [DisplayName("Thuộc thành viên")]
        public virtual Giaphathanhvien Parent { get; set; }
        /// <summary>
        /// Gives the parent's Laconthu, not this member's own. A parent with Laconthu 3 gives 3,
        /// and a root member gives 0. Reading it may load Parent.
        /// </summary>
        public virtual int XepThu { get { return (Parent != null) ? Parent.Laconthu : 0; } }
        [DisplayName("Giới tính")]
        public virtual Giaphagioitinh GioiTinh { get; set; }
        /// <summary>
        /// Like ParentId, this property and TinhTrangId and VaiTroId are never mapped. Their
        /// columns are handled only by the GioiTinh, TinhTrang and VaiTro references.
        /// </summary>
        public virtual int GioiTinhId { set; get; }
        [DisplayName("Tình trạng")]
        public virtual Giaphatinhtrang TinhTrang { get; set; }
        public virtual int? TinhTrangId { set; get; }
        [DisplayName("Vai trò")]
        public virtual Giaphavaitro VaiTro { get; set; }
        public virtual int VaiTroId { set; get; }
        [Required]
        [DisplayName("Họ tên")]
        public virtual string Hoten { set; get; }        
        public virtual string HotenAlias { get; set; }
        [DisplayName("Thường trú")]
        public virtual string Thuongchu { set; get; }
        public virtual string ThuongchuAlias { get; set; }
        [DisplayName("Nghề nghiệp")]
        public virtual string Nghenghiep { set; get; }
        [DisplayName("Mã số cá nhân")]
        public virtual string Tentu { set; get; }        
        [DisplayName("Đánh lại Mã số cá nhân từ mã này")]         
        public virtual bool ResetTentu { set; get; }
        [RegularExpression(@"^[0-9]+$", ErrorMessage = "Sai dữ liệu")]
        [DisplayName("Thuộc đời thứ")]
        public virtual int Thuocdoithu { set; get; }
        public virtual string STT { get; set; }
        /// <summary>
        /// Joins Tentu and Hoten with a dot: Tentu "12" and Hoten "X" give "12.X". A null Tentu
        /// gives ".X".
        /// </summary>
        public virtual string TenHienThi { get { return Tentu + "." + Hoten; }}
        public virtual int ShowThuocdoithu { get {return Thuocdoithu;} }
        [Required]
        [RegularExpression(@"^[0-9]+$", ErrorMessage = "Sai dữ liệu")]
        [DisplayName("Là con thứ")]
        public virtual int Laconthu { set; get; }
        /// <summary>
        /// Returns an empty string for 0, so Laconthu 0 shows blank and 2 shows "2".
        /// </summary>
        public virtual string ShowLaconthu { get{ return (Laconthu == 0)?"":Laconthu.ToString();} }
        [DisplayName("Ngày tháng năm sinh")]
        public virtual string Namsinh { set; get; }
        [DisplayName("Ngày tháng năm mất")]
        public virtual string Nammat { set; get; }
        [DisplayName("An táng")]
        public virtual string Antang { set; get; }
        [DisplayName("Tóm tắt tiểu sử")]
        [System.Web.Mvc.AllowHtml]
        public virtual string Tomtat { set; get; }
        [DisplayName("Ảnh đại diện")]
        public virtual string Anh { set; get; }
        [DisplayName("Số điện thoại")]
        public virtual string SoDienThoai { get; set; }
        [DisplayName("Hưởng thọ")]
        public virtual string HuongTho { get; set; }
        /// <summary>
        /// Loaded through the inverse HasMany on ParentId below. Adding a child here does not set
        /// its ParentId; only the child's Parent reference does that.
        /// </summary>
        public virtual IList<Giaphathanhvien> GiaPhaCon { get; set; }
        /// <summary>
        /// Map does not map this list, so it stays null unless code fills it.
        /// </summary>
        public virtual IList<ThanhVienBenNgoai> ThanhVienBenNgoais { get; set; }
        /// <summary>
        /// NameTree is absent from Map and is never stored.
        /// </summary>
        public virtual string NameTree { set; get; }
        [DisplayName("Thành viên tham khảo")]
        public virtual bool ThanhVienThamKhao { set; get; }
        public class Map : ClassMap<Giaphathanhvien>
        {
            public Map()
            {
                Table("GiaPhaThanhVien");

                Id(x => x.Id).GeneratedBy.Identity();

                Map(x => x.Anh).Nullable();
                Map(x => x.Antang).Nullable();
                Map(x => x.Hoten).Nullable();
                Map(x => x.HotenAlias).Nullable();
                Map(x => x.HuongTho).Nullable();
                Map(x => x.Laconthu).Nullable();
                Map(x => x.Nammat).Nullable();
                Map(x => x.Namsinh).Nullable();
                Map(x => x.Nghenghiep).Nullable();
                Map(x => x.Thuocdoithu).Nullable();
                Map(x => x.STT).Nullable();
                Map(x => x.Tentu).Nullable();                
                Map(x => x.SoDienThoai).Nullable();
                // The StringClob type with nvarchar(max) lets the HTML summary exceed the default
                // string length.
                Map(x => x.Tomtat).Nullable().CustomType("StringClob").CustomSqlType("nvarchar(max)");
                Map(x => x.Thuongchu).Nullable();
                Map(x => x.ThuongchuAlias).Nullable();
                Map(x => x.ThanhVienThamKhao).Nullable();
                
                References(x => x.GioiTinh, "GioiTinhId").Cascade.None().Fetch.Join();
                References(x => x.TinhTrang, "TinhTrangId").Cascade.None().Fetch.Join();
                References(x => x.VaiTro, "VaiTroId").Cascade.None().Fetch.Join();
                // Cascade.None means saving a member never saves its parent. Fetch.Join loads the
                // parent in the same query.
                References(x => x.Parent, "ParentId").Cascade.None().Fetch.Join();
                // Inverse means the children's Parent references own the ParentId column.
                // Cascade.None means saving the parent leaves the children unsaved.
                HasMany(x => x.GiaPhaCon).Inverse().KeyColumns.Add("ParentId", mapping => mapping.Name("ParentId")).Cascade.None().Fetch.Join();
            }
        }
    }
}
