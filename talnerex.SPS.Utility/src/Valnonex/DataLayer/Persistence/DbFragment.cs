using System;

namespace Valnonex.DataLayer.Persistence
{
    /// <summary>
    /// A fragment (one row set of a schema class table) that is written through its adapter.
    /// </summary>
    public class DbFragment
    {
        private readonly string _tableName;

        public DbFragment(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
                throw new ArgumentNullException(nameof(tableName));
            _tableName = tableName;
        }

        public string TableName
        {
            get { return _tableName; }
        }

        public IFragmentAdapter Adapter { get; set; }
    }

    /// <summary>
    /// Writes a fragment's changes to the database.
    /// </summary>
    public interface IFragmentAdapter
    {
        void Update();
    }
}
