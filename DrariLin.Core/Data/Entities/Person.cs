/*
 * Describes a person row in the People table, with a separate PersonMap that sends Id to column
 * PersonId.
 */
using System;


using FluentNHibernate;
using FluentNHibernate.Cfg.Db;
using FluentNHibernate.Cfg;
using FluentNHibernate.Mapping;
using FluentNHibernate.Automapping;

namespace DrariLin.Core.Data.Entities
{
	public class Person
	{
		public virtual int Id { get; set; }
		public virtual int CityId { get; set; }
		public virtual string Name { get; set; }
		public virtual DateTime BirthDay { get; set; }
		public virtual string Notes { get; set; }
		public virtual DateTime RecordDate { get; set; }
		
		public Person()
		{
			// New objects start with empty Notes and the local current time, and rows loaded from
			// the database overwrite both.
			Notes = "";
			RecordDate = DateTime.Now;
		}
	}

	public class PersonMap : ClassMap<Person>
	{
		public PersonMap()
		{
            Table("People");
			Id(x => x.Id).Column("PersonId");
			Map(x => x.CityId);
			Map(x => x.Name);
			Map(x => x.BirthDay);
			Map(x => x.Notes);
			Map(x => x.RecordDate);
		}
	}
}
