/*
 * Declares transaction control: begin, then either commit or roll back.
 */
namespace DrariLin.Core.Data
{
    public interface IUnitOfWork
    {
        void BeginTransaction();
        void Commit();
        void Rollback();
    }
}
