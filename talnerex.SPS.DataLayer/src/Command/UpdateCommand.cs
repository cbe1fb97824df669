using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Command
{
    /// <summary>
    /// Base command for all commands updating database (within SchemaManager context), only the <see cref="UpdateQueryCommand"/> is currently usable for customers.
    /// </summary>
    public abstract class UpdateCommand : CommandBase
    {
        #region construction & destruction
        internal UpdateCommand(SchemaManager schemaManager)
        {
            this.SchemaManager = schemaManager;
            // Each command gets its own builder, so ForceRecompile affects only this command.
            this.InternalCommandBuilder = new QueryCommandBuilder(schemaManager, null);
        }

        #endregion
        #region public properties


        /// <summary>
        /// Gets or sets a value indicating whether if this command should be recompiled.
        /// </summary>
        public bool ForceRecompile
        {
            get { return CommandBuilder.ForceRecompile; }
            set { CommandBuilder.ForceRecompile = value; }
        }

        #endregion

        #region internal Properties

        internal SchemaManager SchemaManager { get; }

        /// <summary>
        /// Null if InternalCommandBuilder was replaced by a builder of another type.
        /// </summary>
        internal QueryCommandBuilder CommandBuilder { get { return InternalCommandBuilder as QueryCommandBuilder; } }

        #endregion


    }
}
