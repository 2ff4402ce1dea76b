/*
 * Records a person linked to a member, with a role id, a name, an alias and an HTML note, for MVC
 * forms and NHibernate storage. DisplayName attributes supply the form labels.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace DrariLin.Core.Data.Entities
{
    public class ThanhVienBenNgoai
    {
        public virtual int Id { get; set; }
        /// <summary>
        /// thuộc thanh viên nào
        /// </summary>
        [System.ComponentModel.DisplayName("Thuộc thành viên")]
        public virtual int ThuocThanhVien { get; set; }
        /// <summary>
        /// vai trò của người này
        /// </summary>
        [System.ComponentModel.DisplayName("Vai trò")]
        public virtual int IdVaiTro { get; set; }
        /// <summary>
        /// họ tên
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        [System.ComponentModel.DisplayName("Họ tên")]
        public virtual string Hoten { get; set; }
        /// <summary>
        /// HotenAlias has no label attribute, so forms show the property name itself.
        /// </summary>
        public virtual string HotenAlias { get; set; }
        [System.ComponentModel.DisplayName("Ghi chú")]
        [AllowHtml]
        public virtual string Tomtat { get; set; }

        public class Map : FluentNHibernate.Mapping.ClassMap<ThanhVienBenNgoai>
        {
            public Map()
            {
                Table("ThanhVienBenNgoai");
                Id(x => x.Id).GeneratedBy.Identity();
                // Only MVC validation requires Hoten, because the column itself accepts NULL.
                Map(x => x.Hoten).Nullable();
                Map(x => x.HotenAlias).Nullable();
                Map(x => x.Tomtat).Nullable();
                Map(x => x.IdVaiTro).Nullable();
                // Unlike the other columns, ThuocThanhVien is not marked Nullable, and like
                // IdVaiTro it is a plain int rather than a mapped reference.
                Map(x => x.ThuocThanhVien);
            }
        }
    }
}
