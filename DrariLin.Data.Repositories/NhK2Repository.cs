/*
 * Exposes the shared NHibernate repository operations under IK2Repository, adding no members.
 */
using DrariLin.Core.Data.Repositories;

namespace DrariLin.Data.Repositories
{
    public class NhK2Repository : NhRepositoryBase, IK2Repository
    {
    }
}
