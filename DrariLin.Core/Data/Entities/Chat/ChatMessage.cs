/*
 * Persists one chat message between two users, holding the text, a timestamp, a status and an
 * email flag. The nested Map tells FluentNHibernate how each property lands in a nullable column
 * of the ChatMessage table.
 */
using System;
using System.Web;

namespace DrariLin.Core.Data.Entities.Chat
{
     public class ChatMessage
     {
          public virtual int Id { get; set; }
          public virtual string FromUser { get; set; }
          public virtual string ToUser { get; set; }
          public virtual string Message { get; set; }
          public virtual DateTime TimeStamp { get; set; }
          public virtual ChatStatusType Status { get; set; }
          public virtual bool IsSendEmail { get; set; }

          public class Map : FluentNHibernate.Mapping.ClassMap<ChatMessage>
          {
               public Map()
               {
                    Table("ChatMessage");
                    // With identity generation, Id stays 0 until the insert, and then the database
                    // assigns it.
                    Id(x => x.Id).GeneratedBy.Identity();
                    Map(x => x.FromUser).Nullable();
                    Map(x => x.ToUser).Nullable();
                    Map(x => x.Message).Nullable();
                    Map(x => x.TimeStamp).Nullable();
                    Map(x => x.Status).CustomType<ChatStatusType>().Nullable();
                    Map(x => x.IsSendEmail).Nullable();
               }
          }
     }
}
