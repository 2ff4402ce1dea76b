/*
 * Declares a generic-keyed entity Id contract and a phone-type enum numbered from one.
 */
using System.ComponentModel.DataAnnotations;

namespace DrariLin.Core.Data.Entities
{
    public interface IEntity<TPrimaryKey>
    {
        TPrimaryKey Id { get; set; }
    }

    public enum PhoneType
    {
        Home = 1,
        Office = 2,
        Mobile = 3,
    }

}
