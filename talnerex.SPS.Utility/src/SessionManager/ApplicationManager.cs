using System.Web;
using System.Collections.Generic;
 
namespace talnerex.SPS.Utility.SessionManager
{
    /// <summary>
    /// permits manage the HttpApplicationState (like a thread-safe shared collection KEY/VALUE)
    /// </summary>
    public  class ApplicationManager<H, K, V> where H : IDictionary<K, V>, new()
    {
        /// <summary>
        /// One lock per closed generic type, since statics are separate for each H, K, V
        /// combination.
        /// </summary>
        private static readonly    object        _padlock      = new object();
        /// <summary>
        /// Captured from the first request that touches this class and reused after that.
        /// </summary>
        private static HttpApplicationState   Application;

        /// <summary>
        /// GetValue method retrive from HttpApplicationState context the KEY-VALUE element
        /// if exists else returns a default value
        /// </summary>
        public static V GetValue(string collectionKey, K key)
        {
            CheckApplicationCollection();
            lock (_padlock)
            {
                H container = (H)Application[collectionKey];
                // Reads take the same lock as SetValue and Delete on the same dictionary.
                if (container == null || !container.ContainsKey(key)) return default(V);
                return container[key];
            }
        }

        /// <summary>
        /// Returns a container based on generic dictionary
        /// and store it in the HttpApplicationState context
        /// </summary>
        public static H GetCollection(string collectionKey)
        {
            CheckApplicationCollection();
            // Returns the stored dictionary itself, so changes made by the caller skip the lock.
            return (H)Application[collectionKey];
        }

        /// <summary>
        /// SetCollection is usefull for load Application container other then set a
        /// concrete value, e.g. dictionary<k,v> with all KEY-VALUE elements at first.
        /// </summary>
        /// <returns>setted collection</returns>
        public static H SetCollection(string collectionKey, H collection)
        {
            CheckApplicationCollection();
            // Replaces any collection already stored under this key.
            Application[collectionKey] = collection;
            return collection;
        }

        /// <summary>
        /// Once the container is created, the SetValue method goes to search if exist a KEY-VALUE element.
        /// If not exists store KEY-VALUE element in the HttpApplicationState context.
        /// In the last case overwrite with the last argument.
        /// </summary>
        /// <returns>value of element in container</returns>
        public static V SetValue(string collectionKey, K key, V value)
        {
            CheckApplicationCollection();

            lock (_padlock) // for maximum thread-safe, try to add an object to the container locking other progresses
            {
                H collection = (H)Application[collectionKey]; // the collection can't already been created
                // The lookup and the insert happen under one lock, so two threads cannot both
                // create the collection.
                if (collection == null) Application.Add(collectionKey, collection = new H()); // thus we can create it and add it to the ApplicationState collection
                // Writes only when the key is missing or the value differs by null-ness or Equals;
                // an equal value is left as it is.
                if (!collection.ContainsKey(key) || collection[key] == null && value != null || collection[key] != null && !collection[key].Equals(value)) collection[key] = value; // if there'nt this key create
            }
            return value;
        }

        /// <summary>
        /// SetValue overload taking an expiration value, which is not applied
        /// </summary>
        /// <returns>value of element in collection</returns>
        public static V SetValue(string collectionKey, K key, V value, int expiration)
        {
            CheckApplicationCollection();

            lock (_padlock) // for maximum thread-safe, try to add an object to the container locking other progresses
            {
                H collection = (H)Application[collectionKey]; // the container can't already been created
                if (collection == null)
                {
                    collection = new H();
                    Application.Add(collectionKey, collection); // thus we can create it and add it to the ApplicationState collection
                }
                if (!collection.ContainsKey(key) ||
                    collection[key] == null && value != null ||
                    collection[key] != null && !collection[key].Equals(value))
                {
                    collection[key] = value; // if there'nt this key create
                }
            }
            return value;
        }

        /// <summary>
        /// Del method retrive from HttpApplicationState context the KEY-VALUE element if 
        /// exists and then delete it.
        /// </summary>
        public static bool Delete(string collectionKey, K key)
        {
            CheckApplicationCollection();
            // The container is fetched before the lock, so a concurrent Clear may leave this
            // working on a detached dictionary.
            H container = (H)Application[collectionKey];
            lock (_padlock)
            {
                if (container != null && container.ContainsKey(key))
                {
                    return container.Remove(key);
                }
            }
            return false;
        }

        /// <summary>
        /// Clear method works like the original, retriving from HttpApplicationState
        /// the generic collection and delete it.
        /// </summary>
        public static void Clear(string collectionKey)
        {
            CheckApplicationCollection();
            // Removes the whole collection without taking _padlock.
            Application.Remove(collectionKey);
        }

        private static void CheckApplicationCollection()
        {
            lock (_padlock)
            {
                if (Application == null)
                {
                    // Requires a live HttpContext on the first call; outside a request Current is
                    // null and this throws.
                    Application = HttpContext.Current.Application;
                }
            }
        }

        public static bool ContainsKey(string collectionKey, K key)
        {
            CheckApplicationCollection();

            lock (_padlock)
            {
                H container = (H)Application[collectionKey];
                if (container == null) return false;
                return container.ContainsKey(key);
            }
        }
    }// end of class ApplicationManager
}
