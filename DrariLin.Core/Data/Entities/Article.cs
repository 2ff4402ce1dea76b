/*
 * Defines the article entity, with MVC validation and display attributes, and in the nested Map
 * its Fluent NHibernate mapping to the Articles table. Members are virtual so NHibernate can
 * create proxies. The category comes through a join on the ArticleCategoryId column.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using FluentNHibernate.Mapping;
namespace DrariLin.Core.Data.Entities
{
    public class Article
    {
        [Key]
        public virtual int Id { get; set; }
        /// <summary>
        /// Map never maps this property. NHibernate reads and writes the ArticleCategoryId column
        /// only through ArticleCategory, so setting this id alone does not change the stored
        /// category.
        /// </summary>
        [DisplayName("Thuộc danh mục")]
        public virtual int? ArticleCategoryId { get; set; }
        public virtual ArticleCategory ArticleCategory { get; set; }
        [DisplayName("Tiêu đề")]
        [Required, StringLength(300)]
        public virtual string Title { get; set; }
        [StringLength(300)]
        [DisplayName("Ảnh")]
        public virtual string Image { get; set; }
        [StringLength(400)]
        public virtual string Alias { get; set; }
        [DisplayName("Mô tả")]
        [StringLength(500)]
        public virtual string Description { get; set; }
        /// <summary>
        /// AllowHtml lets MVC request validation accept markup here. Map stores it as
        /// nvarchar(max), so no length limit applies.
        /// </summary>
        [DisplayName("Nội dung")]
        [System.Web.Mvc.AllowHtml]
        public virtual string Content { get; set; }
        [DisplayName("Ngôn ngữ")]
        [StringLength(10)]
        public virtual string Language { get; set; }
        public virtual DateTime CreateDate { get; set; }
        public virtual DateTime ModifyDate { get; set; }

        public class Map : ClassMap<Article>
        {
            public Map()
            {
                Table("Articles");
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.Alias).Nullable();
                // Cascade.None means saving an article never saves or updates its category.
                // Fetch.Join loads the category in the same query as the article.
                References(x => x.ArticleCategory, "ArticleCategoryId").Cascade.None().Fetch.Join();
                Map(x => x.Language).Nullable();
                Map(x => x.Content).Nullable().CustomType("StringClob").CustomSqlType("nvarchar(max)");
                Map(x => x.CreateDate).Nullable();
                Map(x => x.Description).Nullable();
                Map(x => x.Image).Nullable();
                Map(x => x.ModifyDate).Nullable();
                // The column accepts null even though the property is [Required]. The required and
                // 300-character rules are checked only by model validation, not by the database
                // mapping.
                Map(x => x.Title).Nullable();
            }
        }
    }
}
