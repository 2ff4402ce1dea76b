/*
 * Maps a lookup row of Id and Vaitro text to the GiaPhaVaiTro table, where the database assigns Id
 * on insert and Vaitro may be NULL.
 */
using System;
using System.Web;

namespace DrariLin.Core.Data.Entities
{
    public class Giaphavaitro
    {
        public Giaphavaitro()
        {
            
        }
        public virtual int Id { get; set; }
        public virtual string Vaitro { get; set; }
        public class Map : FluentNHibernate.Mapping.ClassMap<Giaphavaitro>
        {
            public Map()
            {
                Table("GiaPhaVaiTro");
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.Vaitro).Nullable();
            }
        }
    }
}
