/*
 * Holds the DAOFactory reference that derived data-access objects use for connections.
 */
namespace talnerex.Empirum.Api.DataAccess
{
    public class DAOObject
    {
        private DAOFactory _factory;

        internal DAOFactory Factory
        {
            get { return _factory; }
            set { _factory = value; }
        }
    }
}
