using System;


using FluentNHibernate;
using FluentNHibernate.Cfg.Db;
using FluentNHibernate.Cfg;
using FluentNHibernate.Mapping;
using FluentNHibernate.Automapping;

namespace DrariLin.Core.Data.Entities
{
	public class Phone
	{
		// ID
		public virtual int Id { get; set; }
		// ID của Person mà phone này thuộc về
		public virtual int PersonId { get; set; }
        // loại điện thoại
		public virtual PhoneType Type { get; set; }
		// số điện thoại, đương nhiên là em là string
		public virtual string Number { get; set; }
		public virtual DateTime RecordDate { get; set; }
		
		public Phone()
		{
			RecordDate = DateTime.Now;
		}
	}

	public class PhoneMap : ClassMap<Phone>
	{
		public PhoneMap()
		{
            Table("Phones");
			Id(x => x.Id).Column("PhoneId");
			// PersonId is a plain integer, not a mapped reference, so this mapping never loads or
			// checks the owning Person.
			Map(x => x.PersonId);
			// PhoneType is stored through NHibernate's enum mapping by its numeric value.
			Map(x => x.Type).CustomType<PhoneType>();
			Map(x => x.Number);
			Map(x => x.RecordDate);
		}
	}
}
