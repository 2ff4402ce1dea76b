/*
 * Stores editable HTML for a view section, action and language, checked by MVC annotations and
 * persisted by FluentNHibernate. ToEditModel passes only the HTML to the editor form.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace DrariLin.Core.Data.Entities
{
    public class HtmlContent
    {
        [Key]
        [ScaffoldColumn(false)]
        public virtual int Id { get; set; }

        [StringLength(150)]
        public virtual string ViewSection { get; set; }

        [StringLength(250)]
        public virtual string ViewAction { get; set; }

        [StringLength(10)]
        public virtual string Language { get; set; }

        
        [Required]
        [AllowHtml]
        public virtual string Content { get; set; }

        public virtual StaticHtmlEditModel ToEditModel()
        {
            return new StaticHtmlEditModel{Content = Content};
        }

        public class Map : FluentNHibernate.Mapping.ClassMap<HtmlContent>
        {
            public Map()
            {
                // There is no Table call, so the table name comes from FluentNHibernate's default
                // convention.
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.ViewSection).Nullable();
                Map(x => x.ViewAction).Nullable();
                Map(x => x.Language).Nullable();
                // StringClob with nvarchar(max) lets long HTML be stored without a fixed length
                // limit.
                Map(x => x.Content).Nullable().CustomType("StringClob").CustomSqlType("nvarchar(max)");
            }
        }
    }
}
