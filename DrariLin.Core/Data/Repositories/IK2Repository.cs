namespace DrariLin.Core.Data.Repositories
{
    /// <summary>
    /// The repository that K2Service works through; all its members come from IRepository.
    /// </summary>
    public interface IK2Repository : IRepository
    {
    }
}
