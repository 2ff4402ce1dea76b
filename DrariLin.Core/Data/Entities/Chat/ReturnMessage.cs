/*
 * Shapes chat messages for display and keeps static collections of connected ids, admins, users
 * and cached messages that every caller in the app domain shares.
 */
using System;
using System.Collections.Generic;
using DrariLin.Core.Data.Entities.Identity;

namespace DrariLin.Core.Data.Entities.Chat
{
     [Serializable]
     public class ReturnMessage
     {
          public ReturnMessage()
          {
          }

          public virtual int Id { get; set; }
          public virtual string Message { get; set; }
          public virtual DateTime TimeStamp { get; set; }
          public virtual string FromUser { get; set; }
          public virtual string ToUser { get; set; }

          public virtual string SendTime
          {
               // In a custom format, '/' becomes the current culture's date separator, and yyy
               // prints a four-digit year in full.
               get { return TimeStamp.ToString("dd/MM/yyy HH:mm"); }
          }
     }

     public class StaticConnected
     {
          public static Dictionary<string, string> ConnectedIds = new Dictionary<string, string>();
          public static List<string> ConnectedAdmins = new List<string>();
          public static IList<User> AllUsers = new List<User>();
          public static IList<ReturnMessage> CacheChatMessages = new List<ReturnMessage>();

          public static void ClearMessage(ReturnMessage message)
          {
               try
               {
                    // Remove matches by reference, since ReturnMessage does not override Equals,
                    // and it does nothing for a message that is not cached.
                    CacheChatMessages.Remove(message);
               }
               catch (System.Threading.ThreadAbortException)
               {

               }
          }
     }
}
