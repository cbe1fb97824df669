using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.WebControls;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Utility;
using talnerex.SPS.WebUI.Components.Controls;
using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.WebUI.Components.Utility
{
  /// <summary>
  /// Represents a list control pickup.
  /// </summary>
  public class ListControlPickupItemsProvider : PickupItemsProvider
  {
    private readonly System.Web.UI.WebControls.ListControl _control;
    private System.Collections.Generic.List<System.Web.UI.WebControls.ListItem> _listItems;

    /// <summary>
    /// Initializes a new instance of the <see cref="ListControlPickupItemsProvider"/> class.
    /// </summary>
    /// <param name="control">The control.</param>
    /// <param name="pickupName">Name of the pickup.</param>
    public ListControlPickupItemsProvider( System.Web.UI.WebControls.ListControl control, string pickupName )
      : this( control, pickupName, "Value" ) { }

    /// <summary>
    /// Initializes a new instance of the <see cref="ListControlPickupItemsProvider"/> class.
    /// </summary>
    /// <param name="control">The control.</param>
    /// <param name="pickupName">Name of the pickup.</param>
    /// <param name="pickupValueAttributeName">Name of the pickup value attribute.</param>
    public ListControlPickupItemsProvider( System.Web.UI.WebControls.ListControl control, string pickupName, string pickupValueAttributeName )
      : base( pickupName, pickupValueAttributeName )
    {
      if ( control == null )
        throw new ArgumentNullException( "control" );

      _control = control;
    }

    /// <summary>
    /// Unlike the other constructors, attribute is dereferenced without a null check, so a null
    /// attribute throws NullReferenceException.
    /// </summary>
    public ListControlPickupItemsProvider( System.Web.UI.WebControls.ListControl control, ObjectAttribute attribute )
      : base( attribute )
    {
      if ( control == null )
        throw new System.ArgumentNullException( "control" );
      _control = control;
      if ( attribute.RelationOtherSide != null )
      {
        // Only relation attributes get hidden entries re-greyed before rendering.
        _control.PreRender += OnControlPreRender;
      }
    }

    void OnControlPreRender(object sender, EventArgs e)
    {
      // On postback the items may not be rebuilt through CreateItem, so disabled attributes are
      // reapplied from the hidden table.
      if ( _control.Page.IsPostBack )
      {
        DataTable table = PickupBroker.Instance.GetPickupHiddenDataTable( PickupName );
        if ( table != null )
        {
          foreach ( DataRow row in table.Rows )
          {
            // Hidden rows with no matching item in the control are skipped.
            ListItem li = _control.Items.FindByValue( row[ PickupValueAttributeName ].ParseString() );
            if ( li != null )
              li.Attributes[ "disabled" ] = "disabled";
          }
        }
      }
    }

    /// <summary>
    /// Gets the items as list items.
    /// </summary>
    /// <value>The items as list items.</value>
    public System.Web.UI.WebControls.ListItem[] ListItems
    {
      get
      {
        if ( _listItems == null )
        {
          // Building the item list fills _listItems as a side effect of CreateItem, so the cache
          // is ready after this call.
          GetItems();
        }

        return _listItems.ToArray();
      }
    }

    /// <summary>
    /// Gets or sets delegate that returns display name for pickup item.
    /// </summary>
    /// <value>The display name delegate.</value>
    public override Func<PickupItem, string> DisplayNameDelegate
    {
      get { return base.DisplayNameDelegate; }
      set
      {
        // Clearing the cache forces the next ListItems read to rebuild with the new labels.
        _listItems = null;
        base.DisplayNameDelegate = value;
      }
    }

    /// <summary>
    /// Gets or sets the type of the sort which is performed when selecting data from the database.
    /// </summary>
    /// <value>The type of the sort.</value>
    public override PickupSortType SortType
    {
      get { return base.SortType; }
      set
      {
        // A new sort order changes item order, so the cached list items are discarded.
        _listItems = null;
        base.SortType = value;
      }
    }

    /// <summary>
    /// Gets or sets the where clause which is added to the where restrictions in the select statement.
    /// </summary>
    /// <value>The where clause.</value>
    public override string WhereClause
    {
      get { return base.WhereClause; }
      set
      {
        // A different filter yields different rows, so cached list items must be rebuilt.
        _listItems = null;
        base.WhereClause = value;
      }
    }

    /// <summary>
    /// Creates the item.
    /// </summary>
    /// <param name="row">The row.</param>
    /// <returns></returns>
    protected override PickupItem CreateItem( DataRow row )
    {
      PickupItem item = base.CreateItem( row );

      ListItem li = new ListItem( item.DisplayString, item.Value.ParseString( string.Empty ) );

      if ( item.IsHidden )
      {
        li.Attributes[ "disabled" ] = "disabled";
      }

      // Relies on GetItems having created _listItems first; calling CreateItem on its own would
      // hit a null list.
      _listItems.Add( li );
      return item;
    }

    /// <summary>
    /// Gets the items.
    /// </summary>
    /// <returns></returns>
    public override PickupItem[] GetItems()
    {
      // Must run before base.GetItems, which calls CreateItem for each row and appends to this
      // list.
      _listItems = new List<ListItem>();
      PickupItem[] retVal = base.GetItems();

      // An empty result leaves the control with a tooltip explaining why nothing can be chosen.
      if ( retVal.Length == 0 )
      {
        _control.ToolTip = GRM.GetString(typeof(PickupItemsProvider), "NotPickupAttribute");
      }

      return retVal;
    }
  }
}
