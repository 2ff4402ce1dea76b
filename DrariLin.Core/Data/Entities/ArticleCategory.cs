/*
 * Defines article categories that form a tree through ParentId, and maps them to the
 * ArticleCategories table. Only Id, Name, Code, NameAlias, Language and ParentId are mapped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using FluentNHibernate.Mapping;
namespace DrariLin.Core.Data.Entities
{
    public class ArticleCategory
    {
        [Key]
        public virtual int Id { get; set; }
        [DisplayName("Thuộc danh mục")]
        public virtual int? ParentId { get; set; }
        /// <summary>
        /// Map does not map this property, so NHibernate never fills it. It stays null after load
        /// unless code resolves the ParentId row itself.
        /// </summary>
        public virtual ArticleCategory ParentCategory { get; set; }
        [DisplayName("Tên")]
        [Required]
        [StringLength(250)]
        public virtual string Name { get; set; }
        [DisplayName("Mã danh mục")]
        public virtual string Code { get; set; }
        /// <summary>
        /// NameTree is absent from Map, so it is neither loaded nor saved.
        /// </summary>
        [StringLength(300)]
        public virtual string NameTree { get; set; }
        public virtual string NameAlias { get; set; }
        [DisplayName("Ngôn ngữ")]
        [StringLength(10)]
        public virtual string Language { get; set; }
        /// <summary>
        /// NotMapped is an Entity Framework attribute. Map also leaves this list out, so it stays
        /// null until code builds the children.
        /// </summary>
        [NotMapped]
        public virtual List<ArticleCategory> ChildCatagories { get; set; }
        public class Map : ClassMap<ArticleCategory>
        {
            public Map()
            {
                Table("ArticleCategories");
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.Name).Nullable();
                Map(x => x.Code).Nullable();
                Map(x => x.NameAlias).Nullable();
                Map(x => x.Language).Nullable();
                Map(x => x.ParentId).Nullable();
            }
        }
    }
}
