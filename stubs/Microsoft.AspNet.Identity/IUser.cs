// Stand-in for Microsoft.AspNet.Identity.Core, which no package registry here serves:
// only the interface that DrariLin.Core's User implements, with the members it implements.
namespace Microsoft.AspNet.Identity
{
    public interface IUser<out TKey>
    {
        TKey Id { get; }
        string UserName { get; set; }
    }
}
