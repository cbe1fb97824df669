/*
 * Loads data-query filters straight from the database by ID and turns each one's stored JSON into
 * a query filter group. GetFilterQueryGroups calls GetFilters to read the rows. It keeps only the
 * filters that belong to the requested data query and keys the result by filter ID.
 */
using Valnonex.Common;
using Valnonex.Common.Json;
using Valnonex.Pandora.Contracts.DataQuery;
using Valnonex.Pandora.Persistence.Contracts.DataContracts;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using talnerex.SPS.DataLayer.Command;

namespace talnerex.LicenseManager.BizLogic.Services.DataQuery
{
	class DataQueryDirectFilterService
	{
		/// <summary>
		/// Returns an empty dictionary when the request's DataQueryId is Guid.Empty. Each value is
		/// a one-element array. Two rows with the same Id would make ToDictionary throw.
		/// </summary>
		public Dictionary<Guid, QueryFilterGroup[]> GetFilterQueryGroups(Guid[] filterIds, DataQueryRequestInfo dataQueryRequest)
		{
			var filters = GetFilters(filterIds);

			// A row passes only if its DataQuery equals the request's non-empty ID. Rows whose
			// DataQuery failed to parse hold Guid.Empty, so they drop out here.
			return filters.Where(f => filterIds.Contains(f.Id) && dataQueryRequest.DataQueryId != Guid.Empty && f.DataQuery == dataQueryRequest.DataQueryId)
				.ToDictionary(f => f.Id, f => new[] { f.QueryFilter.FromJson<QueryFilterGroup>() });
		}

		private DataQueryFilterData[] GetFilters(Guid[] filterIds)
		{
			// Quotes each GUID and joins them with commas, so two IDs become "'id1','id2'" inside
			// the IN clause.
			var filters = String.Join(",", filterIds.Select(id => "'" + id.ToString() + "'"));
			var lst = new List<DataQueryFilterData>();
			// The first callback sets the command text; the second runs once per result row and
			// adds one filter to lst.
			DirectDbCommand.ExecuteReader(c =>
			{
				c.CommandText = 
								@"
					SELECT 
						f.[Expression-ObjectID] as ObjId, 
						f.ID as FragmentId, 
						f.Name, 
						f.Description, 
						f.Position, 
						f.QueryFilter, 
						f.Parent, 
						f.QuickFilter,
						b.ShowInNavigation AS ShowInNavigation, 
						b.Hidden AS Hidden, 
						b.ConsiderParentFilters AS ConsiderParentFilters, 
						q.[Expression-ObjectID] AS DataQuery, 
						v.[Expression-ObjectID] AS DatasetView, 
						b.System AS System, 
						b.Owner as Owner
					FROM PDRDataQueryClassFilter f 
					INNER JOIN PDRDataQueryFilterClassBase b ON f.[Expression-ObjectID] = b.[Expression-ObjectID]
					INNER JOIN PDRDataQueryClassBase q ON b.DataQuery = q.ID
					INNER JOIN PDRContentWidgetClassList v on b.DatasetView = v.ID
					WHERE f.ID IN (" + filters + ") AND b.DataQuery IS NOT NULL\r\n";
			}, row =>
			{
				// The Guid? casts yield null for DBNull. The ConvertHelper calls fall back to
				// Guid.Empty or 0 when a value does not parse.
				lst.Add(new DataQueryFilterData
				{
					ObjectId = (Guid)row["ObjId"],
					Title = row["Name"].ToString(),
					Description = row["Description"].ToString(),
					Id = (Guid)row["FragmentId"],
					DataQuery = ConvertHelper.ParseGuid(row["DataQuery"], Guid.Empty),
					Owner = ConvertHelper.ParseGuid(row["Owner"], Guid.Empty),
					QueryFilter = row["QueryFilter"].ToString(),
					Parent = row["Parent"] as Guid?,
					ShowInNavigation = ConvertHelper.ParseBool(row["ShowInNavigation"]),
					Hidden = ConvertHelper.ParseBool(row["Hidden"]),
					ConsiderParentFilters = ConvertHelper.ParseBool(row["ConsiderParentFilters"]),
					Position = ConvertHelper.ParseInt(row["Position"], 0),
					QuickFilter = ConvertHelper.ParseInt(row["QuickFilter"], 0),
					System = ConvertHelper.ParseBool(row["System"]),
					DatasetView = row["DatasetView"] as Guid?
				});
			});
			return lst.ToArray();


		}
	}
}
