/*
 * Gives data-query records a repository on the "PDRDataQueryType" type by passing that name and
 * the injected services to SpsRepository. It also keeps its own references to the provider, the
 * record factory and the schema service.
 */
using Valnonex.Pandora.Contracts;
using Valnonex.Pandora.Contracts.DataQuery;
using Valnonex.Hosting.Contracts;
using Valnonex.Pandora.Contracts.Internationalization;
using Valnonex.Pandora.Persistence.Contracts;
using Valnonex.DataLayer.Persistence;
using Valnonex.Persistence.Contracts;
using Valnonex.WorkProcess.Core;
using System.Data.Common;

namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
	public class DataQueryDirectRepository : SpsRepository<DataQueryRecord>, IDataQueryRepository
	{
		private readonly IDependencyResolver _resolver;
		private readonly IDbProvider _dbProvider;
		private readonly IDbRecordFactory _recordFactory;
		private readonly ISchemaService _schemaService;
		/// <summary>
		/// Both suffix properties return fixed literals, so every read yields the same string.
		/// </summary>
		public string RelationColumnSuffix => "_Value";
		public string OrderColumnSuffix => "_Order";

		/// <summary>
		/// The behavior provider goes only to the base constructor and is not stored here.
		/// </summary>
		public DataQueryDirectRepository(IDbProvider dbProvider, IDbRecordFactory recordFactory, IEntityBehaviorProvider behaviorProvider, ISchemaService schemaService)
			: base(dbProvider, recordFactory, behaviorProvider, "PDRDataQueryType", schemaService)
		{
			this._dbProvider = dbProvider;
			this._recordFactory = recordFactory;
			this._schemaService = schemaService;
		}
	}
}
