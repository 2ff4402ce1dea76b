/*
 * Stores application settings as key/value rows in the ConfigParam table. The static strings name
 * the known ConfigKey values used for lookups.
 */
using System.ComponentModel.DataAnnotations;
using FluentNHibernate.Mapping;
namespace DrariLin.Core.Data.Entities
{
    public class ConfigParam
    {
        [Key]
        public virtual int Id { get; set; }        
        public virtual string ConfigKey { get; set; }
        public virtual string ConfigValue { get; set; }     
        /// <summary>
        /// These static fields are key names only. Map does not map them, so they are never stored
        /// as columns.
        /// </summary>
        public static string EMAIL_SEND = "EMAIL_SEND";
        public static string EMAIL_CC = "EMAIL_CC";
        public static string EMAIL_BCC = "EMAIL_BCC";
        public static string THANH_VIEN_THAM_KHAO = "THANH_VIEN_THAM_KHAO";

        public class Map : ClassMap<ConfigParam>
        {
            public Map()
            {
                Table("ConfigParam");
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.ConfigKey).Nullable();
                Map(x => x.ConfigValue).Nullable();
            }
        }

    }

}
