using System;

namespace Valnonex.ServiceRepository.Contracts.Components
{
    [Serializable]
    public class ColumnInfo : IEquatable<ColumnInfo>
    {
        #region Fields
        private string _alias;
        #endregion

        #region Ctor
        /// <summary>
        /// Initializes a new instance of <see cref="ColumnInfo"/>.
        /// </summary>
        /// <param name="name">Name of the column.</param>
        public ColumnInfo(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ColumnInfo"/>.
        /// </summary>
        /// <param name="name">Name of the column.</param>
        /// <param name="alias">Alias of the column.</param>
        public ColumnInfo(string name, string alias)
        {
            _alias = alias;
            Name = name;
        }
        #endregion

        /// <summary>
        /// Gets or sets name of the column.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets alias of the column.
        /// if alias is null, the value of Name is returned.
        /// </summary>
        public string Alias
        {
            // The fallback is read on every get, so renaming a column without an alias changes its
            // alias too. Setting the alias to null restores the fallback.
            get { return _alias ?? Name; }
            set { _alias = value; }
        }

        /// <summary>
        /// Indicates whether the current object is equal to another object of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this object.</param>
        /// <returns>true if the current object is equal to the other parameter; otherwise, false.</returns>
        public bool Equals(ColumnInfo other)
        {
            if (other == null) return false;
            // Columns are equal when their aliases match, even if names differ. This comparison is
            // case-sensitive, and a column without an alias matches one whose alias equals its
            // name.
            return Alias == other.Alias;
        }

        /// <summary>
        /// Returns a string that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            // A column without an alias prints its name twice, e.g. "Id as Id".
            return String.Format("{0} as {1}", Name, Alias);
        }
    }
}
