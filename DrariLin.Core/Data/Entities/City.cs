/*
 * Maps a city's id and name to the Cities table, whose key column is named CityId rather than Id.
 */
using FluentNHibernate.Mapping;

namespace DrariLin.Core.Data.Entities
{
    public class City
    {
        public virtual int Id { get; set; }
        public virtual string Name { get; set; }


        public City()
        {

        }
    }

    public class CityMap : ClassMap<City>
    {
        public CityMap()
        {
            Table("Cities");
            Id(x => x.Id).Column("CityId");
            Map(x => x.Name);
        }
    }
}
