using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections;
using System.Collections.Generic;

namespace DrariLin.Core.Data.Repositories
{
    /// <summary>
    /// A generic repository of any persistent object
    /// </summary>
    public interface IRepository
    {

		/// <summary>
		/// Get the current session
		/// </summary>
		/// <returns>The current session</returns>
		ISession CurrentSession();

		/// <summary>
		/// Clear the current session
		/// </summary>
		void SessionClear();

        /// <summary>
        /// Get an existing object
        /// </summary>
        /// <param name="type">The type of object</param>
        /// <param name="id">The id of the object</param>
        /// <returns>The request object</returns>
        /// <exception cref="ObjectNotFoundException">If there is no object of the type and given identifier value</exception>
        object GetObjectById(Type type, int id);

        /// <summary>
        /// Get an existing object
        /// </summary>
        /// <param name="type">The type of object</param>
        /// <param name="id">The id of the object</param>
        /// <param name="allowNull">Indicate if it is allowed to return null</param>
        /// <returns>The request object</returns>
        /// <exception cref="ObjectNotFoundException">If there is no object of the type and given identifier value</exception>
        object GetObjectById(Type type, int id, bool allowNull);

        /// <summary>
        /// Refresh an existing persistent object of a given id.
        /// </summary>
        /// <param name="id">The id of the object</param>
        /// <returns>An object of type T</returns>
        T GetById<T>(int id);

        /// <summary>
        /// Find the object of the type T and with the given property name and description
        /// </summary>
        /// <param name="type">The type of the persistent object</param>
        /// <param name="propertyName">The name of the property</param>
        /// <param name="description">The description of the object</param>
        /// <returns>The request object</returns>
        object GetObjectByDescription(Type type, string propertyName, string description);

		/// <summary>
		/// Get all the objects of the type and with proptery name equals to value
		/// </summary>
		/// <param name="type">Type of targeted object</param>
		/// <param name="propertyName">The object property name</param>
		/// <param name="value">The value for the property</param>
		/// <returns>A list of targeted objects with the given property</returns>
		IList GetObjectByProperty(Type type, string propertyName, object value);

        /// <summary>
        /// Get all the objects of certain type from DB
        /// </summary>
        /// <param name="type">The type of the objects</param>
        /// <returns>A list of all the objects</returns>
        IList GetAll(Type type);

        /// <summary>
        /// Typed counterpart of GetAll(Type); the caller gets IList&lt;T&gt; and needs no casts.
        /// </summary>
        IList<T> GetAll<T>();
        /// <summary>
        /// Get all the objects of certain type from DB
        /// </summary>
        /// <param name="type">The type of the objects</param>
        /// <param name="sortProperties">The sort properties</param>
        /// <returns>A list of all the objects</returns>
        IList GetAll(Type type, params string[] sortProperties);

        /// <summary>
        /// Insert an unsaved object or update an object
        /// </summary>
        /// <param name="obj">The object to save</param>
        void SaveOrUpdateObject(object obj);
		void UpdateObject(object obj);
		void SaveObject(object obj);
		void DeleteObject(object obj);
		void MarkForDeletion(object obj);
        
        /// <summary>
        /// Get the total count of record in an existing table in database
        /// </summary>
        /// <returns>int represent the total count</returns>
        int Count(Type type);

        /// <summary>
        /// When no orders are given, the params array is empty rather than null.
        /// </summary>
        IList GetObjectByCriterion(Type objectType, ICriterion criterion, params Order[] orders);

        /// <summary>
        /// Returns one page of matches. CountObjectByCriterion with the same criterion gives the
        /// total needed for the page count, e.g. 45 matches at pageSize 20 make 3 pages.
        /// </summary>
        IList GetObjectByCriterionPaged(Type objectType, ICriterion criterion, int pageIndex, int pageSize, params Order[] orders);

        int CountObjectByCriterion(Type objectType, ICriterion criterion);

        /// <summary>
        /// Returns an NHibernate criteria that the caller builds up and then passes to
        /// CountObjectByCriteria or GetObjectByCriteriaPaged.
        /// </summary>
        ICriteria CreateCriteria(Type type);

        /// <summary>
        /// The sum comes back as double whatever the property's own type, so integer totals need
        /// converting back.
        /// </summary>
        double SumObjectData(Type type, ICriterion criterion, string summedProperty);

        int CountObjectByCriteria(ICriteria criteria);

        IList GetObjectByCriteriaPaged(ICriteria criteria, int pageIndex, int pageSize, params Order[] orders);

        /// <summary>
        /// Returns nothing, so the number of rows the statement affected is not reported to the
        /// caller.
        /// </summary>
        void ExecuteNonQuery(string sql);
    }
}
