namespace DrariLin.Core.Data.Entities
{
    /// <summary>
    /// Basic class for entity
    /// </summary>
    /// <typeparam name="TPrimaryKey"></typeparam>
    public class Entity<TPrimaryKey> : IEntity<TPrimaryKey>
    {
        /// <summary>
        /// Unique identifier for this entity.
        /// </summary>
        public virtual TPrimaryKey Id { get; set; }
    }
}
