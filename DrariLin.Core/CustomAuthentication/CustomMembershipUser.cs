/*
 * Wraps a stored User as an ASP.NET MembershipUser under the provider name "CustomMembership",
 * copying its id and name and using current time for every membership date.
 */
using System;
using DrariLin.Core.Data.Entities.Identity;
using System.Web.Security;
namespace DrariLin.Core.CustomAuthentication
{
    public class CustomMembershipUser : MembershipUser
    {
        #region User Properties

        public int UserId { get; set; }


        public string FirstName { get; set; }



        #endregion
        public CustomMembershipUser(User user)
            : base("CustomMembership", user.UserName, user.Id, string.Empty, string.Empty, string.Empty,
                true, false, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now, DateTime.Now)
        {
            this.UserId = user.Id;
            // FirstName is filled from UserName, because the constructor reads no other name from
            // User.
            this.FirstName = user.UserName;

        }
    }

}
