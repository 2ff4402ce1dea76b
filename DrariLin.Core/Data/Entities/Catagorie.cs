/*
 * Defines a category record for MVC forms and its FluentNHibernate mapping to the Catagories
 * table. The data annotations supply display labels, length limits and validation for forms, while
 * the nested Map class decides which columns NHibernate reads and writes. Categories form a tree
 * through ParentId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using FluentNHibernate.Mapping;
namespace DrariLin.Core.Data.Entities
{
    public class Catagorie
    {
        [Key]
        [DisplayName("Catagorie ID")]
        public virtual int Id { set; get; }
        [DisplayName("Thuộc danh mục")]
        public virtual int? ParentId { set; get; }
        [NotMapped]
        public virtual Catagorie ParentCatagorie { set; get; }
        [DisplayName("Tên")]
        [Required]
        public virtual string Name { set; get; }
        [NotMapped]
        public virtual string NameTree { get; set; }
        [DisplayName("Ảnh danh mục")]
        [StringLength(1024)]
        public virtual string Image { set; get; }
        [DisplayName("Ảnh nền hiển thị danh mục")]
        [StringLength(1024)]
        public virtual string BackGroundImage { set; get; }
        [Required]
        [DefaultValue(true)]
        [DisplayName("Hiển thị trang chủ")]
        public virtual bool IsDisplay { get; set; }
        public virtual string NameAlias { get; set; }
        [DisplayName("Ngôn ngữ")]
        [StringLength(10)]
        public virtual string Language { get; set; }
        [DisplayName("Mô tả")]
        [StringLength(2000)]
        [System.Web.Mvc.AllowHtml]
        public virtual string Description { get; set; }
        [NotMapped]
        public virtual List<Catagorie> ChildCatagories { get; set; }
        /// <summary>
        /// Only the properties listed here are persisted; NameTree and the parent and child links
        /// are neither loaded nor saved by this map.
        /// </summary>
        public class Map : ClassMap<Catagorie>
        {
            public Map()
            {
                Table("Catagories");
                // Identity generation leaves Id at 0 on a new instance until the database assigns
                // the value on insert.
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.Name).Nullable();
                Map(x => x.NameAlias).Nullable();
                Map(x => x.Language).Nullable();
                // The parent is stored as a bare ParentId value, so ParentCatagorie and
                // ChildCatagories have to be filled in code.
                Map(x => x.ParentId).Nullable();
                Map(x => x.IsDisplay).Nullable();
                Map(x => x.Image).Nullable();
                Map(x => x.BackGroundImage).Nullable();
                Map(x => x.Description).Nullable();
            }
        }
    }
}
