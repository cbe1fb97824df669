/*
 * Finds attachment files whose owning object no longer exists and deletes them through the storage
 * service. RunCleaning first runs one SQL batch. It collects file records last updated more than a
 * day ago and marks those whose object row is gone, or whose object type no longer exists. It then
 * returns their file ids. Each id is passed in turn to the resolved IStorageService. A failure on
 * one file is logged and skipped, while a failure in the query is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Valnonex.Common;
using Valnonex.Hosting.Contracts;
using DependencyResolver = Valnonex.Hosting.Contracts.DependencyResolver;
using Valnonex.StorageService.Contracts;
using talnerex.SPS.Contracts.ServiceManager.ServiceContracts;
using talnerex.SPS.Config;
using talnerex.SPS.DataLayer.Command;
namespace talnerex.ServiceManager.BizLogic.Services
{
	public class AttachmentCleanerService : IAttachmentCleaner
	{
		private readonly ILog _logger = LogFactory.GetLog(typeof(AttachmentCleanerService));

		/// <summary>
		/// Every candidate starts with Keep=1, and only the updates below set it to 0. For each
		/// object type present in #Files, the cursor finds the data table that stores that type's
		/// ID attribute and runs one dynamic UPDATE against it. For example, a file of type T whose
		/// ObjectID has no row in dbo.[X] gets Keep=0. If T has ArchiveSchema=1, it gets Keep=0
		/// only when Archive.[X] also lacks the row. A file whose type has no matching table keeps
		/// Keep=1 unless the type itself is missing from SchemaObjectType.
		/// </summary>
		private const string _selectFileToDeleteSql = @"
CREATE TABLE #Files
(
	ObjectID uniqueidentifier,
	TypeID uniqueidentifier,
	UniqueFileId uniqueidentifier,
	Keep tinyint
)

INSERT INTO #Files (ObjectID, TypeID, UniqueFileId, Keep)
SELECT ObjectId, ObjectTypeID, UniqueFileId, 1
FROM DWPFileInfo
WHERE UpdatedOn <= DATEADD(DAY, -1, GETUTCDATE())

DECLARE @tablename nvarchar(max)
DECLARE @TypeID uniqueidentifier
DECLARE @Archived int

DECLARE @DeleteSQL nvarchar(max)

DECLARE TypeDDs CURSOR STATIC FOR
SELECT DISTINCT d.name, t.ID, t.ArchiveSchema 
FROM SchemaObjectType t
	INNER JOIN #Files f on t.id=f.TypeID
	INNER JOIN SchemaObjectClass c on t.DefiningSchemaObjectClass=c.id
	INNER JOIN SchemaObjectAttribute a on c.id=a.BelongsToSchemaObjectClass and a.Name='ID'
	INNER JOIN SchemaDataAttribute da on a.id=da.BelongsToSchemaObjectAttribute
	INNER JOIN SchemaDataTable d on da.StoredInSchemaDataTable=d.ID

OPEN TypeDDs 
IF (@@cursor_rows > 0)
BEGIN
	FETCH NEXT FROM TypeDDs INTO @tableName, @TypeId, @Archived
	
	WHILE (@@fetch_status = 0)
	BEGIN
		SET @DeleteSQL = 'UPDATE f SET 
			Keep=0 
			FROM #files f 
			WHERE TypeID=''' + cast(@TypeID as nvarchar(36)) + '''
				AND NOT EXISTS(SELECT * FROM dbo.[' + @tableName + '] t WHERE t.ID=f.ObjectID)'
			+ CASE WHEN @Archived = 1 THEN ' AND NOT EXISTS(SELECT * FROM Archive.[' + @tableName + '] ta WHERE ta.ID=f.ObjectID)' ELSE '' END

		EXEC (@DeleteSql)

		FETCH NEXT FROM TypeDDs INTO @tableName, @TypeId, @Archived
	END
END

CLOSE TypeDDs 
DEALLOCATE TypeDDs

UPDATE f SET Keep=0 from #files f WHERE NOT EXISTS (SELECT * FROM SchemaObjectType t WHERE t.id=f.TypeID)

SELECT f.UniqueFileId FROM DWPFileInfo f INNER JOIN #Files fd on f.UniqueFileId=fd.UniqueFileId
		WHERE fd.Keep=0

DROP TABLE #Files
";

		public void RunCleaning()
		{
			_logger.Info("Attachment cleaner started.");
			// The query runs before the storage service is resolved, so when there are no
			// candidates no resolver lookup happens.
			List<Guid> fileIdListToDelete = GetFileIdListToDelete();
			if (fileIdListToDelete.Count == 0)
			{
				_logger.Info("No obsolete attachments found to delete.");
			}
			else
			{
				_logger.Info($"{fileIdListToDelete.Count} obsolete attachments found to delete.");
				var dependencyResolver = DependencyResolver.ServiceLocator.Current.GetInstance<IDependencyResolver>();
				var storageService = dependencyResolver.Get<IStorageService>();
				// Files are deleted one at a time. DeleteFile catches its own errors, so one
				// failed deletion does not stop the rest of the list.
				foreach (Guid fileUniqueId in fileIdListToDelete)
				{
					DeleteFile(storageService, fileUniqueId);
				}
			}
		}

		private List<Guid> GetFileIdListToDelete()
		{
			var connectionString = Provider.Settings.GetString("talnerex.SPS.DataLayer-databaseConnectString", string.Empty);
			try
			{
				List<Guid> idList = new List<Guid>();
				DirectDbCommand.ExecuteReader(
					command =>
					{
						command.CommandText = _selectFileToDeleteSql;
						// The timeout is 180 seconds, because the batch scans every candidate file
						// and runs one dynamic UPDATE per type table.
						command.CommandTimeout = 180;
					},
					reader => idList.Add(ConvertHelper.ParseGuid(reader["UniqueFileId"].ToString())));
				return idList;
			}
			catch (Exception exception)
			{
				this._logger.Error("An exception occurred while getting ids of obsolete attachments. " + exception.Message, exception);
				// Rethrowing makes RunCleaning fail before any deletion, so no file is removed
				// from a partial list.
				throw;
			}
		}

		private void DeleteFile(IStorageService storageService, Guid fileUniqueId)
		{
			try
			{
				storageService.DeleteFile(fileUniqueId);
			}
			catch (Exception exception)
			{
				// The error is logged with the file id and then swallowed, so the caller's loop
				// moves on to the next file.
				this._logger.Error($"An exception occurred while deleting obsolete attachment with id {fileUniqueId}. " + exception.Message, exception);
			}
		}
	}
}
