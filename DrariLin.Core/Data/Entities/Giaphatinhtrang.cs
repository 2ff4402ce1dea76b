/*
 * Maps a lookup row of Id and Tinhtrang text to the GiaPhaTinhTrang table, where the database
 * assigns Id on insert and Tinhtrang may be NULL.
 */
using System;
using System.Web;

namespace DrariLin.Core.Data.Entities
{
    public class Giaphatinhtrang
    {
        public Giaphatinhtrang()
        {

        }
        public virtual int Id { get; set; }
        public virtual string Tinhtrang { get; set; }

        public class Map : FluentNHibernate.Mapping.ClassMap<Giaphatinhtrang>
        {
            public Map()
            {
                Table("GiaPhaTinhTrang");
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.Tinhtrang).Nullable();
            }
        }
    }
}
