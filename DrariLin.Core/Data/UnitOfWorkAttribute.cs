/*
 * A marker attribute that can be placed only on methods. It carries no data and does nothing by
 * itself.
 */
using System;

namespace DrariLin.Core.Data
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnitOfWorkAttribute : Attribute { }
}
