using System;
using System.Collections.Generic;
using System.Data;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Schema.Internal;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Utility
{
  /// <summary>
  /// Reads the selectable values of a pickup through the pickup broker: the visible values, plus
  /// the hidden value that is the current <see cref="Value"/> so a stored selection still shows.
  /// </summary>
  public class PickupItemsProvider
  {
    private readonly string _pickupName;
    private readonly string _pickupValueAttributeName;
    private Func<PickupItem, string> _displayNameDelegate;
    private PickupSortType _sortType = PickupSortType.DisplayString;
    private string _whereClause;

    public PickupItemsProvider( string pickupName, string pickupValueAttributeName )
    {
      _pickupName = pickupName;
      _pickupValueAttributeName = pickupValueAttributeName;
    }

    /// <summary>
    /// The pickup is the class on the other side of the attribute's relation; an attribute that is
    /// no pickup relation gives a provider without items.
    /// </summary>
    public PickupItemsProvider( ObjectAttribute attribute )
    {
      ObjectClass otherSide = attribute.RelationOtherSide;
      if ( otherSide != null && otherSide.ClassType == talnerex.SPS.DataLayer.Schema.ObjectClassType.PickupValueClass )
      {
        _pickupName = otherSide.Name;
        ObjectAttribute otherAttribute = attribute.RelationAttributeOtherSide;
        _pickupValueAttributeName = otherAttribute != null && otherAttribute.IDForVirtualRelation != null ? otherAttribute.IDForVirtualRelation.Name : "Value";
      }
    }

    public PickupItemsProvider( SPSReaderAttribute attribute )
      : this( attribute.SchemaObjectAttribute ) { }

    public string PickupName
    {
      get { return _pickupName; }
    }

    public string PickupValueAttributeName
    {
      get { return _pickupValueAttributeName; }
    }

    /// <summary>
    /// The current value; it is listed even when it is hidden.
    /// </summary>
    public object Value { get; set; }

    public virtual Func<PickupItem, string> DisplayNameDelegate
    {
      get { return _displayNameDelegate; }
      set { _displayNameDelegate = value; }
    }

    public virtual PickupSortType SortType
    {
      get { return _sortType; }
      set { _sortType = value; }
    }

    public virtual string WhereClause
    {
      get { return _whereClause; }
      set { _whereClause = value; }
    }

    protected virtual PickupItem CreateItem( DataRow row )
    {
      return new PickupItem( row, _pickupValueAttributeName, _displayNameDelegate );
    }

    public virtual PickupItem[] GetItems()
    {
      List<PickupItem> items = new List<PickupItem>();
      if ( string.IsNullOrEmpty( _pickupName ) )
        return items.ToArray();

      DataTable table = PickupBroker.Instance.GetPickupAllDataTable( _pickupName, _whereClause, null );
      if ( table == null )
        return items.ToArray();

      string value = Value.ParseString( string.Empty );
      DataView view = new DataView( table );
      if ( _sortType == PickupSortType.DisplayString && table.Columns.Contains( "DisplayExpression" ) )
        view.Sort = "DisplayExpression";

      foreach ( DataRowView rowView in view )
      {
        DataRow row = rowView.Row;
        // Hidden values are left out unless they are the current value.
        if ( table.Columns.Contains( "Hidden" ) && row[ "Hidden" ].ParseInt( 0 ) > 0 && row[ _pickupValueAttributeName ].ParseString( string.Empty ) != value )
          continue;
        items.Add( CreateItem( row ) );
      }
      return items.ToArray();
    }
  }
}
