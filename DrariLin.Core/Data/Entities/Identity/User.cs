/*
 * Gives ASP.NET Identity a user with an int key, a name and a password hash, and maps both text
 * columns as NOT NULL.
 */
using System;
using FluentNHibernate.Mapping;
using Microsoft.AspNet.Identity;

namespace DrariLin.Core.Data.Entities.Identity
{
    public class User : IUser<int>
    {
        /// <summary>
        /// The protected setter keeps outside callers from assigning Id, which the identity column
        /// supplies.
        /// </summary>
        public virtual int Id { get; protected set; }
        public virtual string UserName { get; set; }
        public virtual string PasswordHash { get; set; }

        public class Map : ClassMap<User>
        {
            public Map()
            {
                Id(x => x.Id).GeneratedBy.Identity();
                Map(x => x.UserName).Not.Nullable();
                Map(x => x.PasswordHash).Not.Nullable();
            }
        }
    }
}
