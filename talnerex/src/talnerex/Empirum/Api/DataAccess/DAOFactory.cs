/*
 * Binds a named subscriber to a database connection and hands out job and miscellaneous DAO
 * objects that point back to this factory. The constructor stores the name and connection, then
 * resolves the subscriber ID through vendor-specific hooks. If the record is missing it is
 * created, and then the lookup is run again. The public CreateDAO methods wrap abstract hooks, so
 * each DAO they return already has its Factory set to this instance.
 */
using System;
using Valnonex.Resources;

namespace talnerex.Empirum.Api.DataAccess
{
    /// <summary>
    /// This is the abstract base class for all Plugin DAO objects.
    /// </summary>
    public abstract class DAOFactory
    {
        /// <summary>
        /// Defines the variable key for the reporting center encryption
        /// </summary>
        internal const string VariableKeyPhrase = "EMPIRUM_RC_KEY_PHRASE";

        private readonly string _subscriberName;
        private int _subscriberID;

        public string SubscriberName { get { return _subscriberName; } }
        public int SubscriberID { get { return _subscriberID; } }

        private readonly DAOConnection _connection;
        public DAOConnection Connection { get { return _connection; } }

        // db-vendor and table-independant virtual functions
        protected abstract DAOJob CreateJob();
        protected abstract DAOMisc CreateMisc();

        public System.Data.Common.DbConnection OpenConnection()
        {
            return _connection.OpenConnection();
        }

        public DAOJob CreateDAOJob()
        {
            // Factory is set here, so subclass CreateJob implementations need not wire it
            // themselves.
            var dao = CreateJob();
            dao.Factory = this;
            return dao;
        }

        public DAOMisc CreateDAOMisc()
        {
            var dao = CreateMisc();
            dao.Factory = this;
            return dao;
        }

        public DAOFactory(string subscriberName, DAOConnection connection)
        {
            _subscriberName = subscriberName;
            _connection = connection;
            // This runs after _connection is assigned because the lookup and create hooks open
            // connections through it. These are virtual calls made from the base constructor, so
            // the overrides run before any derived constructor body.
            SetSubscriber();
        }

        // db-vendor and table dependent virtual functions
        protected abstract bool FindSubscriber(out int subscriberID);
        protected abstract void CreateSubscriber();

        private void SetSubscriber()
        {
            int subscriberId;
            var exists = FindSubscriber(out subscriberId);
            if (!exists)
            {
                CreateSubscriber();
            }
            // The lookup runs again even after a create, so the ID always comes from the stored
            // record; if it is still absent, construction fails with an exception.
            exists = FindSubscriber(out subscriberId);
            if (!exists)
            {
                throw new Exception(_res.GetTypeString("SubscriberNotFound", this.SubscriberName));
            }

            _subscriberID = subscriberId;
        }

        #region private fields

        private static readonly ResHelper _res = GRM.GetHelper(typeof(DAOFactory));

        #endregion

    }

}
