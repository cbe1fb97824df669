using System;
using System.Data;
using System.Linq;
using talnerex.Portal.UI.Components;
using talnerex.Portal.UI.Components.Customizing;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema;
using talnerex.SPS.Utility;
using talnerex.Portal.Common.Utility;

namespace talnerex.Portal.UI
{
   /// <summary>
   /// Loads a page of records for ObjectClassId, optionally merged with archived ones, and binds
   /// them at PreRender. The result is cached until ResetData is called.
   /// </summary>
   public abstract class DataBoundUserControl : BaseUserControl
   {
      private IDataBoundControlAdapter _dataBoundAdapter;
      private bool _dataBoundAdapterInitialized;
      private DataTable _data;
      int _dataItemCount;
      string _lastRequestWhereExpression;



      protected abstract Guid ObjectClassId { get; }


      /// <summary>
      /// Gets the addition columns which are to be read
      /// </summary>
      /// <returns>comma separated addition columns</returns>
      protected abstract string GetAdditionalColumns();

      /// <summary>
      /// Gets the where expression based on which the corresponding data
      /// is being read. Implement GetWhereExpression() to define it.
      /// </summary>
      protected abstract string GetWhereExpression();


      /// <summary>
      /// Binds the given data to the user control view
      /// </summary>
      /// <param name="data">data which is bind</param>
      protected abstract void BindData(DataTable data);


      #region Properties

      protected override void OnInit(EventArgs e)
      {
         this.PreRender += this.DataBoundUserControlPreRender;

         base.OnInit(e);
      }

      /// <summary>
      /// Select parameters are initialised right before loading so subclasses can set paging and
      /// sorting from state changed during postback events.
      /// </summary>
      private void DataBoundUserControlPreRender(object sender, EventArgs e)
      {
         this.InitSelectParams(this.SelectParams);

         BindData();
      }

      private FragmentRequestParams _selectParams;

      /// <summary>
      /// Parameters which handels ranging and sorting functionality.
      /// Leave them if you do not need sorting or ordering.
      /// After you defined them in InitSelectParams(SelectParams selectParams) by
      /// overwriting this function which could be usefull if you want to define some
      /// default values. 
      /// </summary>
      protected FragmentRequestParams SelectParams
      {
         get
         {
            if (this._selectParams == null)
               this._selectParams = new FragmentRequestParams();
            return this._selectParams;
         }
      }

      public bool ConsiderArchivedData
      {
         get;
         set;
      }

      protected IDataBoundControlAdapter DataBoundAdapter
      {
         get
         {
            // The flag stops the cast being repeated when the control has no data bound adapter
            // and the result stays null.
            if (this._dataBoundAdapter == null && !this._dataBoundAdapterInitialized)
            {
               this._dataBoundAdapterInitialized = true;
               this._dataBoundAdapter = this.CustomizingAdapter as IDataBoundControlAdapter;
            }
            return this._dataBoundAdapter;
         }
      }
      #endregion

      #region Protected Methods

      /// <summary>
      /// This methode should be used to set the parameters
      /// which are used in the _selectParams attribute. Not inizialized
      /// properties in _selectParams are not used in reading data.
      /// E.g. In this methode after this.selectParams.ItemsCount
      /// is inizialized data any tables are loaded from database or service
      /// which contain only ItemsCount items. So you 'vae to make sure
      /// that at last this.selectParams.ItemsCount is initialized by any
      /// valid value. If you dont want to use ranging just initialize
      /// this.selectParams.ItemsCount to 0; 
      /// SelectParams should be defined by value
      /// after the call finished
      /// </summary>
      /// <param name="selectParams">this is the parameter which should be changed (needed for additional selections)</param>
      protected virtual void InitSelectParams(FragmentRequestParams selectParams) { }

      /// <summary>
      /// Returns the cached table when present, so call ResetData after changing filters or paging
      /// or the old rows are shown again.
      /// </summary>
      protected virtual DataTable GetData()
      {
         // Check datatable already initialized
         if (this._data != null)
            return this._data;


         // Step 1: Laod columns for first select
         string additionalColumns = GetAdditionalColumns();
         string adapterAdditionalColumns = string.Empty;
         if (DataBoundAdapter != null)
         {
            adapterAdditionalColumns = DataBoundAdapter.AdditionalColumns;
            // Adapter columns are appended after the control's own, with a comma only when both
            // lists are non empty.
            if (!string.IsNullOrEmpty(adapterAdditionalColumns))
            {
               if (!string.IsNullOrEmpty(additionalColumns))
                  additionalColumns += ",";
               additionalColumns += adapterAdditionalColumns;
            }
         }

         // Step 2: Load where condition. 
         string whereExpression = GetFinalWhereExpression();

         // Step 3: Try to load records from service. 
         IDataBoundData retval = GetDataFromService(whereExpression);
         if (retval?.Data != null)
         {
            // If it is from service check also if there are additional 
            // columns needed from database. If they are needed then try to 
            // load them. If you Load additional columns like this from 
            // database you have to use the class DataBoundUserControlData to
            // ve sure that TotalCount is loaded
            if (!string.IsNullOrEmpty(adapterAdditionalColumns))
            {
               // get sortings
               string orderByExpression = string.Empty;
               if (SelectParams.OrderByArray != null)
                  orderByExpression  = string.Join(",",  SelectParams.OrderByArray.Where((value, index) => index % 2 == 0).ToArray() );
               if (!string.IsNullOrEmpty(orderByExpression) )
                  adapterAdditionalColumns += "," + orderByExpression;

               // Load ID from already loaded records to guarantee that query
               // does not have to load all records
               string idColumn = "ID";
               // Restricting the second query to the IDs already loaded keeps it from reading
               // every record of the class.
               if (retval.Data.Columns.Contains(idColumn))
               {
                  Guid[] ids = retval.Data.Select().Select(r => ConvertHelper.ParseGuid(r[idColumn], Guid.Empty)).ToArray();
                  whereExpression = AsqlHelper.BuildInCondition(idColumn, ids);
               }

               DataTable t;
               // If itemCount and indexStart is 0 then query returned not the value
               // which is desired
               if (SelectParams.ItemsCount == 0 && SelectParams.Start == 0)
                  t = GetDataFromFragmentRequest(adapterAdditionalColumns, whereExpression).Data;
               else
                  t = GetDataFromFragmentRequest(adapterAdditionalColumns, whereExpression, 0, this.SelectParams.ItemsCount).Data;

               if (t != null)
               {
                  foreach (DataColumn tableCol in t.Columns)
                  {
                     if (!retval.Data.Columns.Contains(tableCol.ColumnName))
                     {
                        DataColumn col = new DataColumn(tableCol.ColumnName, tableCol.DataType);
                        col.ReadOnly = false;
                        retval.Data.Columns.Add(col);
                     }
                  }

                  // Extra values are copied into the service rows by position, not by ID, so both
                  // queries must return rows in the same order; surplus rows in t are ignored.
                  if (t.Rows.Count > 0)
                  {
                     int row = 0;
                     foreach (DataRow r in t.Rows)
                     {
                        if (row < retval.Data.Rows.Count)
                        {
                           foreach (DataColumn c in t.Columns)
                              if (!c.ReadOnly)
                                 retval.Data.Rows[row][c.ColumnName] = r[c.ColumnName];
                        }
                        row++;
                     }

                  }
               }
            }
         }
         else
         {
            // load tasks etc from database
            retval = GetDataFromFragmentRequest(additionalColumns, whereExpression, SelectParams.ColumnSelectionOption);
            // Live rows are marked with 0 before any archive rows are merged in, so both sources
            // stay distinguishable after the merge.
            AddArchiveColumnToResultDataTable(retval.Data, false);

            if (ConsiderArchivedData)
            {
               IDataBoundData archiveDb = null;
               // Inside the archive schema scope the same request reads from the archive store;
               // the scope ends before the merge.
               using (new SchemaContextScope(ArchiveContext.Archive))
               {
                  archiveDb = GetDataFromFragmentRequest(additionalColumns, whereExpression, SelectParams.ColumnSelectionOption);
               }
               // merge the data in a new table if available and table not empty
               if (archiveDb?.Data != null && retval.Data != null)
               {
                  AddArchiveColumnToResultDataTable(archiveDb.Data, true);

                  retval.Data.Merge(archiveDb.Data);
                  // The total is the sum of both counts, so paging over live and archived data
                  // together reflects both sources.
                  retval.TotalCount += archiveDb.TotalCount;
               }
            }            
         }

         this._data = retval.Data;
            
         this._dataItemCount = retval.TotalCount;
         return this._data;
      }
      

      /// <summary>
      /// Tables without rows get no IsArchived column, and a table that already has one keeps its
      /// existing values.
      /// </summary>
      private void AddArchiveColumnToResultDataTable(DataTable dataTable, bool isArchived)
      {
         // add a column to check if we lead data from archive db
         if (dataTable != null && dataTable.Rows.Count > 0)
         {
            if (!dataTable.Columns.Contains("IsArchived"))
            {
               dataTable.Columns.Add("IsArchived", typeof(int));
               foreach (DataRow row in dataTable.Rows)
                  row["IsArchived"] = isArchived ? 1 : 0;
            }
         }
      }


      /// <summary>
      /// Returning null makes GetData read from the database; override to supply data from a
      /// service instead.
      /// </summary>
      protected virtual IDataBoundData GetDataFromService(string whereExpression)
      {
         return null;
      }

      protected virtual IDataBoundData GetDataFromFragmentRequest(string additionalColumns, string whereExpression, ColumnSelectOption columnSelectOption = ColumnSelectOption.BusinessError)
      {
         return this.GetDataFromFragmentRequest(additionalColumns, whereExpression, SelectParams.Start, SelectParams.ItemsCount, columnSelectOption);
      }

      protected virtual IDataBoundData GetDataFromFragmentRequest(string additionalColumns,
                                            string whereExpression, int start, int itemsCount, ColumnSelectOption columnSelectOption = ColumnSelectOption.BusinessError)
      {
         FragmentRequestBase fragmentRequest = new FragmentRequestBase(this.ObjectClassId, columnSelectOption, additionalColumns);
         fragmentRequest.Where = whereExpression;

         // The ordering extension is added only when sorting or paging was requested; with 0 items
         // and start 0 and no order, all matching rows are read.
         if (SelectParams.OrderByArray != null || itemsCount > 0 || start > 0)
         {
            FragmentRequestExtensionOrdered extension = new FragmentRequestExtensionOrdered(itemsCount, start, SelectParams.OrderByArray);
            fragmentRequest.AddExtension(extension);
         }

         // The adapter may change the request, including its Where; the adjusted expression is the
         // one used for the total count.
         if (DataBoundAdapter != null)
            DataBoundAdapter.OnDataRequesting(fragmentRequest);

         _lastRequestWhereExpression = fragmentRequest.Where;
         fragmentRequest.Load();
         // The total count query runs only when the current page has rows; an empty page reports 0
         // even if earlier pages exist.
         var totalCount = fragmentRequest.DataSet.Tables[0].Rows.Count > 0 ?
                          DataLayerHelper.GetTotalCount(ObjectClassId, _lastRequestWhereExpression):
                          0;
         var retval = new DataBoundUserControlData()
         {
            Data = fragmentRequest.DataSet.Tables[0],
            TotalCount = totalCount
         };

         return retval;
      }

      /// <summary>
      /// Strings may be HTML encoded, dates are shifted from UTC to local time and shown as short
      /// date and time; a DB null value is returned as its string form.
      /// </summary>
      protected string GetDataString(string propertyName, DataRow row, bool encodeHtml)
      {
         if (row == null) return String.Empty;

         object o = row[propertyName];
         if (o is string)
            return encodeHtml ? HtmlEncoder.HtmlEncode((string)o) : (string)o;
         else if (o is DateTime)
         {
            DateTime dt = ConvertHelper.UTCtoLocalTime((DateTime)o);
            return dt.ToShortDateString() + " " + dt.ToShortTimeString();
         }
         else
            return o.ToString();
      }

      protected void ResetData()
      {
         _data = null;
      }

      protected int GetDataItemCount()
      {
         return _dataItemCount;
      }

      /// <summary>
      /// The adapter condition is wrapped in parentheses and joined with AND; for example "A=1" and
      /// "B=2" give "A=1 AND (B=2)", and an empty base gives " (B=2)".
      /// </summary>
      protected string GetFinalWhereExpression()
      {
         var whereExpression = GetWhereExpression();
         // customizing adapter extension: additional where clause
         if (DataBoundAdapter != null)
         {
            String additionalWhereClause = DataBoundAdapter.AdditionalWhereExpression;
            if (!string.IsNullOrEmpty(additionalWhereClause))
               whereExpression =
                  $"{whereExpression} {((string.IsNullOrEmpty(whereExpression)) ? "" : "AND")} ({additionalWhereClause})";
         }
         return whereExpression;
      }

      #endregion



      #region Base Class Override

      /// <summary>
      /// The adapter sees the same table the control bound, after binding has finished.
      /// </summary>
      protected virtual void BindData()
      {
         DataTable data = GetData();

         BindData(data);

         // customizing adapter extension
         if (DataBoundAdapter != null)
            DataBoundAdapter.OnBindData(data);
      }

      #endregion
   }
}
