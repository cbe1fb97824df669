/*
 * Reads and writes keyed values in the AppStorage table, where each row holds a StorageKey, a
 * string StorageValue and a LastUpdated time. StorageInfo objects are stored as XML produced by
 * XmlSerializer and read back into the type the caller names, with LastUpdated copied from the
 * row. Plain values are stored as strings. Every write goes through one upsert command that
 * updates the key's row or inserts it when no row changed. The public update and increment methods
 * run inside a serializable scope with history disabled, while reads join a given transaction or
 * open their own scope.
 */
using Valnonex.Common;
using Valnonex.DataLayer.Common;
using System;
using System.Data;
using System.IO;
using System.Xml.Serialization;
using SPSTransaction = talnerex.SPS.DataLayer.Transaction.SPSTransaction;
using SPSTransactionScope = talnerex.SPS.DataLayer.Transaction.SPSTransactionScope;

namespace talnerex.LicenseManager.BizLogic.Repository
{
    /// <summary>
    /// Класс-хелпер для работы с записями в таблице AppStorage
    /// </summary>
    public static class StorageHelper
    {
        private static readonly ILog log = LogFactory.GetLog(typeof(StorageHelper));

        /// <summary>
        /// Возвращает информацию о состоянии процесса
        /// </summary>
        /// <param name="key"></param>
        /// <param name="infoType">Тип объекта-наследника StorageInfo</param>
        /// <returns></returns>
        public static StorageInfo GetInfo(string key, Type infoType)
        {
            // No transaction is passed, so ExecuteGetInfo opens its own scope for the read.
            return GetInfo(key, infoType, null);
        }

        /// <summary>
        /// Возвращает информацию о состоянии процесса
        /// </summary>
        /// <param name="key"></param>
        /// <param name="infoType">Тип объекта-наследника StorageInfo</param>
        /// <param name="tran">Транзакция</param>
        /// <returns></returns>
        private static StorageInfo GetInfo(string key, Type infoType, SPSTransaction tran)
        {
            var table = ExecuteGetInfo(key, tran);

            // Returns null in three cases: no row for the key, a null or empty StorageValue, or
            // XML that Deserialize could not read.
            if (table.Rows.Count == 0)
                return null;

            var xml = table.Rows[0].IsNull("StorageValue") ? null : (string)table.Rows[0]["StorageValue"];
            if (string.IsNullOrEmpty(xml))
                return null;

            var info = Deserialize(infoType, xml);
            if (info == null)
                return null;

            // LastUpdated has no setter, so XmlSerializer never fills it; the row value is copied
            // here. A null column leaves the default DateTime.MinValue.
            if (!table.Rows[0].IsNull("LastUpdated"))
            {
                info.SetLastUpdated((DateTime)table.Rows[0]["LastUpdated"]);
            }

            return info;
        }

        /// <summary>
        /// Возвращает информацию о состоянии процесса
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetInfoByValue(string key)
        {
            return GetInfoByValue(key, null);
        }

        /// <summary>
        /// Возвращает информацию о состоянии процесса
        /// </summary>
        /// <param name="key"></param>
        /// <param name="tran">Транзакция</param>
        /// <returns></returns>
        private static string GetInfoByValue(string key, SPSTransaction tran)
        {
            var table = ExecuteGetInfo(key, tran);

            if (table.Rows.Count == 0)
                return null;

            // Returns the raw stored string without deserializing. An empty string comes back as
            // null, the same as a missing row.
            var value = table.Rows[0].IsNull("StorageValue") ? null : (string)table.Rows[0]["StorageValue"];
            if (string.IsNullOrEmpty(value))
                return null;

            return value;
        }

        /// <summary>
        /// Возвращает DataTable состоящую из 1-ой записи о состоянии процесса.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="tran">Транзакция</param>
        /// <returns></returns>
        private static DataTable ExecuteGetInfo(string key, SPSTransaction tran)
        {
            var ds = new DataSet();
            // The key is bound as the @key parameter rather than formatted into the SQL text.
            var query = @"SELECT * FROM AppStorage WHERE StorageKey = @key";
            // With a caller's transaction, the read runs inside it, so IncrementInfo reads and
            // writes under one serializable transaction.
            if (tran != null)
            {
                SPS.DataLayer.Command.DirectDbCommand.FillDataSet(cmd =>
                {
                    cmd.CommandText = query;
                    cmd.AddParameter("@key", key);
                }, ds, tran);
            }
            else
            {
                // Otherwise a new SPSTransactionScope wraps just this read and is completed right
                // after it.
                using (var scope = new SPSTransactionScope())
                {
                    SPS.DataLayer.Command.DirectDbCommand.FillDataSet(cmd =>
                    {
                        cmd.CommandText = query;
                        cmd.AddParameter("@key", key);
                    }, ds);
                    scope.Complete();
                }
            }

            // Returns a copy of the first table, detached from the local DataSet.
            var table = ds.Tables[0].Copy();
            return table;
        }

        public static void UpdateInfo(string key, StorageInfo info)
        {
            using (var scope = new SPSTransactionScope(SPS.DataLayer.Transaction.SPSTransactionScopeOption.Required, new SPS.DataLayer.Transaction.SPSTransactionOptions(System.Data.IsolationLevel.Serializable)) { DisableHistory = true })
            {
                // Passes SPSTransaction.Current so the write runs in the serializable,
                // history-disabled scope opened just above.
                UpdateInfo(key, info, SPSTransaction.Current);
                scope.Complete();
            }
        }

        public static void IncrementInfo(string key, StorageInfo info)
        {
            using (var scope = new SPSTransactionScope(SPS.DataLayer.Transaction.SPSTransactionScopeOption.Required, new SPS.DataLayer.Transaction.SPSTransactionOptions(System.Data.IsolationLevel.Serializable)) { DisableHistory = true })
            {
                // The read uses the runtime type of info, so the stored XML must match that type
                // for the merge to happen.
                var lastInfo = GetInfo(key, info.GetType(), SPSTransaction.Current);

                // With no readable stored value, the caller's info is written as is. Otherwise
                // Increment merges lastInfo into it first, which throws unless the StorageInfo
                // subclass overrides Increment.
                if (lastInfo != null)
                {
                    info.Increment(lastInfo);
                }

                // UpdateInfo also stamps info with the new LastUpdated time.
                UpdateInfo(key, info, SPSTransaction.Current);
                scope.Complete();
            }
        }

        public static void IncrementInfo(string key, object value, Type objType)
        {
            using (var scope = new SPSTransactionScope(SPS.DataLayer.Transaction.SPSTransactionScopeOption.Required, new SPS.DataLayer.Transaction.SPSTransactionOptions(System.Data.IsolationLevel.Serializable)) { DisableHistory = true })
            {
                // Writes value converted to objType as a string and replaces any stored value; the
                // existing row is not read. For value 5 and typeof(long), it stores "5".
                UpdateInfo(key, value, objType, SPSTransaction.Current);
                scope.Complete();
            }
        }

        public static void DeleteInfo(string key)
        {
            var query = "DELETE AppStorage WHERE StorageKey = @key";
            // Runs with null as the transaction argument, outside any scope this helper opens. A
            // key with no row simply deletes nothing.
            SPS.DataLayer.Command.DirectDbCommand.ExecuteNonQuery(new Action<System.Data.Common.DbCommand>(c =>
            {
                c.CommandText = query;
                c.AddParameter("@key", key);
            }), null);
        }

        private static void UpdateInfo(string key, object value, Type objType, SPSTransaction tran)
        {
            // Convert.ChangeType throws if value cannot be converted to objType, and then nothing
            // is written.
            string val = Convert.ChangeType(value, objType).ToString();
            ExecuteUpdate(key, tran, val);
        }

        /// <summary>
        /// Обновляет запись в AppStorage.
        /// Возвращает сохраненное значение поля LastUpdated.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="tran">Транзакция</param>
        /// <param name="val">Значение</param>
        /// <returns></returns>
        private static DateTime ExecuteUpdate(string key, SPSTransaction tran, string val)
        {
            // Upsert in one batch: update the key's row, and insert it only when no error occurred
            // and zero rows changed. @@ERROR and @@ROWCOUNT are captured in a single SELECT
            // because the next statement would reset them.
            var query = @"DECLARE @err INT, @cnt INT

UPDATE AppStorage
SET StorageValue = @val, LastUpdated = @dt
WHERE StorageKey = @key

SELECT @err = @@ERROR, @cnt = @@ROWCOUNT
IF(@err <> 0)
	RETURN

IF(@cnt = 0)
BEGIN
	INSERT AppStorage(StorageKey, StorageValue, LastUpdated)
	VALUES(@key, @val, @dt)
END";

            // Local time is used, and the same instant is both bound as @dt and returned to the
            // caller.
            DateTime now = System.DateTime.Now;
            var action = new Action<System.Data.Common.DbCommand>(c =>
            {
                c.CommandText = query;
                c.AddParameter("@key", key);
                c.AddParameter("@val", val);
                c.AddParameter("@dt", now);
            });

            if (tran != null)
            {
                SPS.DataLayer.Command.DirectDbCommand.ExecuteNonQuery(action, tran);
            }
            else
            {
                SPS.DataLayer.Command.DirectDbCommand.ExecuteNonQuery(action);
            }

            return now;
        }

        private static void UpdateInfo(string key, StorageInfo info, SPSTransaction tran)
        {
            // Serializing first means a serialization failure throws before anything is written.
            // LastUpdated is set on info only after the write returns.
            string strXml = Serialize(info);
            DateTime lastUpdated = ExecuteUpdate(key, tran, strXml);
            info.SetLastUpdated(lastUpdated);
        }

        #region Serialization

        /// <summary>
        /// Десериализация из строки в объект
        /// </summary>
        /// <param name="infoValue">Строка в формате xml</param>
        /// <returns></returns>
        private static StorageInfo Deserialize(Type infoType, string infoValue)
        {
            StorageInfo info = null;
            // Any deserialization failure, such as XML written for a different type, is logged and
            // turned into a null result.
            try
            {
                var xs = new XmlSerializer(infoType);
                info = (StorageInfo)xs.Deserialize(new StringReader(infoValue));
            }
            catch (Exception ex)
            {
                log.Error(ex.ToString());
            }

            return info;
        }

        /// <summary>
        /// Сериализация из объекта в строку
        /// </summary>
        /// <param name="info">Объект</param>
        /// <returns>Строка в формате xml</returns>
        private static string Serialize(StorageInfo info)
        {
            // Uses the runtime type, so subclass members are written. Reading them back needs the
            // same type passed to Deserialize.
            var xs = new XmlSerializer(info.GetType());
            var tw = new StringWriter();
            xs.Serialize(tw, info);
            return tw.ToString();
        }

        #endregion Serialization
    }
}
