/*
 * Tracks pending relation changes as two lists of GUIDs, one for added objects and one for removed
 * objects. Registering the opposite operation cancels a pending entry instead of recording both.
 * Both lists survive serialization under the keys "_new" and "_delete". Query helpers turn either
 * list into an ID IN or NOT IN clause prefixed with AND or OR, and return an empty string when the
 * list is empty.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Text;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
    [Serializable]
    public class RelationObjectsUnitOfWork : ISerializable
    {
        /// <summary>
        /// The dedicated serializable list type is what the deserializing constructor casts each
        /// stored value back to.
        /// </summary>
        [Serializable]
        private class IdentityMap : List<System.Guid>
        {}

        /// <summary>
        /// An id never sits in both lists, because each Register method first cancels a match in
        /// the other list.
        /// </summary>
        private IdentityMap _new;
        private IdentityMap _delete;

        private enum ExcludeSign
        {
            IN,NOTIN
        }

        /// <summary>
        /// ToArray returns a copy, so callers cannot change the pending list through this property.
        /// </summary>
        public Guid[] New
        {
            get
            {
                return _new.ToArray();
            }
        }

        public Guid[] Delete
        {
            get
            {
                return _delete.ToArray();
            }
        }

        public RelationObjectsUnitOfWork()
        {
            _new = new IdentityMap();
            _delete = new IdentityMap();
        }

        /// <summary>
        /// The keys must match those written by GetObjectData.
        /// </summary>
        protected RelationObjectsUnitOfWork(SerializationInfo info, StreamingContext context)
        {
            _new = (IdentityMap)info.GetValue("_new",typeof(IdentityMap));
            _delete = (IdentityMap)info.GetValue("_delete", typeof(IdentityMap));
        }

        [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_new", _new);
            info.AddValue("_delete", _delete);
        }

        /// <summary>
        /// If the id is pending removal, it is only dropped from that list, so removing and then
        /// adding the same id leaves both lists unchanged. Adding the same id twice stores it once.
        /// </summary>
        public void RegisterNew(Guid relatedObject)
        {
            if (relatedObject == Guid.Empty)
            {
                throw new Exception("Added empty relatedObject.");
            }
            if(_delete.Contains(relatedObject))
            {
                _delete.Remove(relatedObject);
            }
            else if(!_new.Contains(relatedObject))
            {
                _new.Add(relatedObject);
            }
        }

        /// <summary>
        /// This mirrors RegisterNew. An id that is still pending as new is simply forgotten rather
        /// than recorded as deleted.
        /// </summary>
        public void RegisterRemoved(Guid relatedObject)
        {
            if(relatedObject == Guid.Empty)
            {
                throw new Exception("Related object is empty.");
            }
            if(_new.Contains(relatedObject))
            {
                _new.Remove(relatedObject);
            }
            else if(!_delete.Contains(relatedObject))
            {
                _delete.Add(relatedObject);
            }
        }
        
        /// <summary>
        /// With removed ids a and b, this yields " AND rc.ID NOT IN ('a','b')".
        /// </summary>
        public string GetDeletedASQLExpression()
        {

            string deleted = GetASQL(_delete,string.Empty,ExcludeSign.NOTIN);

            if(!string.IsNullOrEmpty(deleted))
            {
                return string.Format(" AND {0}",deleted);
            }

            return string.Empty;
        }

        /// <summary>
        /// With class name C, this yields " AND T(C).ID NOT IN (...)" over the pending additions.
        /// </summary>
        public string GetAddedASQLExpression(string referencedClassName)
        {

            string added = GetASQL(_new, referencedClassName, ExcludeSign.NOTIN);

            if (!string.IsNullOrEmpty(added))
            {
                return string.Format(" AND {0}", added);
            }

            return string.Empty;
           }

        /// <summary>
        /// OR combined with IN widens a query so it also matches the pending additions.
        /// </summary>
        public string GetAddedASQLInExpression(string referencedClassName)
        {

            string added = GetASQL(_new, referencedClassName, ExcludeSign.IN);

            if (!string.IsNullOrEmpty(added))
            {
                return string.Format(" OR {0}", added);
            }

            return string.Empty;
        }

        private string GetASQL(IdentityMap data, string refClass, ExcludeSign excludeSign)
        {

            bool isFirst = true;
            // The prefix is "rc." when no class name is given and "T(name)." otherwise. Each id is
            // then quoted and separated by commas.
            StringBuilder sb = new StringBuilder(string.Format("{0}ID {1} (", string.IsNullOrEmpty(refClass) ? "rc." : string.Format("T({0}).",refClass), excludeSign == ExcludeSign.IN ? "IN" : "NOT IN"));

            foreach (Guid id in data)
            {
                if (!isFirst)
                {
                    sb.Append(",");
                }
                sb.Append(string.Format("'{0}'", id));

                isFirst = false;
            }

            sb.Append(")");

            // isFirst stays true only when no id was written, so an empty list yields an empty string
            // rather than "ID IN ()".
            if (!isFirst)
            {
                return sb.ToString();
            }


            return string.Empty;
        }

        /// <summary>
        /// After this call, New and Delete return empty arrays and every expression method returns
        /// an empty string.
        /// </summary>
        public void Clear()
        {
            _new.Clear();
            _delete.Clear();
        }
    }
}
