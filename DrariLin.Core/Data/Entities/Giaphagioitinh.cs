/*
 * Lookup entity for the values in table GiaPhaGioiTinh. Giaphathanhvien points to a row of it
 * through its GioiTinhId column.
 */
using FluentNHibernate.Mapping;

namespace DrariLin.Core.Data.Entities
{
    public class Giaphagioitinh
    {
        /// <summary>
        /// The public parameterless constructor lets NHibernate create instances when loading rows.
        /// </summary>
        public Giaphagioitinh()
        {
        }
        public virtual int Id { get; set; }
        public virtual string Gioitinh { get; set; }

        public class Map : ClassMap<Giaphagioitinh>
        {
            public Map()
            {
                Table("GiaPhaGioiTinh");
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.Gioitinh).Nullable();
            }
        }
    }
}
