/*
 * Describes a query in one of two forms. One form is an expression with a sort order, a count and
 * optional type ids to restrict to; the other is a fixed list of object items. The constructor
 * used sets UseExpression to tell which form it is. Fields the chosen form does not fill keep
 * their defaults: null, 0 or false.
 */
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.Utility.SessionManager
{
    using System;
 
    using System.Collections.Generic;

    public class ASQLItem : IRemovable
    {
        public string ASQLExpression;
        public string[] SortOrder;
        public bool AutoCollectionRemove;
        public int Count;
        public Guid[] RestrictToTypeIds;
        public bool UseArchivedData { get; set; }
        private List<ObjectItem> _objectsData;
        private bool _useExpression;


        /// <summary>
        /// Passes a count of 0 and leaves AutoCollectionRemove false.
        /// </summary>
        public ASQLItem(string asqlExpression, string[] sortOrder,Guid[] restrictToTypeIds)
            : this(asqlExpression, sortOrder, 0, restrictToTypeIds)
        {

        }

        public ASQLItem(string asqlExpression, string[] sortOrder, int count, Guid[] restrictToTypeIds)
        {
            this.ASQLExpression = asqlExpression;
            this.SortOrder = sortOrder;
            this.AutoCollectionRemove = false;
            this._useExpression = true;
            this.Count = count;
            this.RestrictToTypeIds = restrictToTypeIds;
        }

        public ASQLItem(string asqlExpression, string[] sortOrder, int count)
            :this(asqlExpression,sortOrder,count,null)
        {
        }

        public ASQLItem(string asqlExpression, string[] sortOrder, bool autoRemove, Guid[] restrictToTypeIds)
            : this(asqlExpression, sortOrder, autoRemove, 0, restrictToTypeIds)
        {
        }

        /// <summary>
        /// Leaves RestrictToTypeIds null; the five-argument overload chains here and sets it
        /// afterwards.
        /// </summary>
        public ASQLItem(string asqlExpression, string[] sortOrder, bool autoRemove, int count)
        {
            this.ASQLExpression = asqlExpression;
            this.SortOrder = sortOrder;
            this.AutoCollectionRemove = autoRemove;
            this._useExpression = true;
            Count = count;
        }
        public  ASQLItem(string asqlExpression, string[] sortOrder, bool autoRemove, int count, Guid[] restrictToTypeIds):this(asqlExpression,sortOrder,autoRemove,count)
        {
            RestrictToTypeIds = restrictToTypeIds;
        }

        public ASQLItem(List<ObjectItem> objectsData)
            : this(objectsData, false)
        {
        }

        public ASQLItem(List<ObjectItem> objectsData, bool autoRemove)
        {
            // Copies the list so later changes to the caller's list do not reach this item, though
            // the ObjectItem entries are shared; a null list makes the List constructor throw
            // ArgumentNullException.
            this._objectsData = new List<ObjectItem>(objectsData);
            this.AutoCollectionRemove = autoRemove;
            // In this form ASQLExpression, SortOrder and RestrictToTypeIds stay null and Count
            // stays 0.
            this._useExpression = false;
        }

        /// <summary>
        /// Read-only view of the same value as the public AutoCollectionRemove field.
        /// </summary>
        public bool AutoRemove
        {
            get { return AutoCollectionRemove; }
        }

        public bool UseExpression
        {
            get { return this._useExpression; }
        }

        public List<ObjectItem> ObjectsData
        {
            get { return this._objectsData; }
        }
    }
}
