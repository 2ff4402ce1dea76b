/*
 * Carries the HTML that an editor submits, which MVC validation requires.
 */
using System.ComponentModel.DataAnnotations;
using System.Web.Mvc;

namespace DrariLin.Core.Data.Entities
{
    public class StaticHtmlEditModel
    {
        [Required]
        public virtual string Content { get; set; }
    }
}
