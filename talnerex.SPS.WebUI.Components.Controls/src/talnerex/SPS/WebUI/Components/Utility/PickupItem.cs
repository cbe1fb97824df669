using System;
using System.Data;
using talnerex.SPS.Utility;

namespace talnerex.SPS.WebUI.Components.Utility
{
  /// <summary>
  /// Represents a items which is selectable in a pickup control.
  /// </summary>
  public class PickupItem
  {
    private readonly DataRow _itemData;
    private readonly string _valueColumn;
    private readonly bool _hasDisplayExpression;
    private readonly Func<PickupItem, string> _displayNameDelegate;
    private readonly bool _hasIcon;

    public PickupItem( DataRow itemData, string valueColumn, Func<PickupItem, string> displayNameDelegate )
    {
      if ( itemData == null )
        throw new ArgumentNullException( "itemData" );
      if ( string.IsNullOrEmpty( valueColumn ) )
        throw new ArgumentNullException( "valueColumn" );

      _itemData = itemData;
      _valueColumn = valueColumn;
      // Without a delegate, the label falls back to DisplayExpression or the raw value.
      _displayNameDelegate = displayNameDelegate ?? GetDisplayString;
      // Column presence is checked once here so each display or icon read avoids a schema lookup.
      _hasDisplayExpression = _itemData.Table.Columns.Contains( "DisplayExpression" );
      _hasIcon = _itemData.Table.Columns.Contains( "Icon" );
    }

    public object this[ string key ]
    {
      get { return _itemData[ key ]; }
    }

    private static string GetDisplayString( PickupItem item )
    {
      // A null or DBNull column reads as an empty label rather than failing.
      return item._hasDisplayExpression ? item._itemData[ "DisplayExpression" ].ParseString( String.Empty ) : item.Value.ParseString( String.Empty );
    }

    /// <summary>
    /// Gets the display string.
    /// </summary>
    /// <value>The display string.</value>
    public string DisplayString
    {
      get { return _displayNameDelegate( this ); }
    }

    /// <summary>
    /// Gets the value.
    /// </summary>
    /// <value>The value.</value>
    public object Value
    {
      get { return _itemData[ _valueColumn ]; }
    }

    /// <summary>
    /// Gets a value indicating whether this instance is hidden.
    /// </summary>
    /// <value><c>true</c> if this instance is hidden; otherwise, <c>false</c>.</value>
    public bool IsHidden
    {
      // Any positive Hidden value counts as hidden; zero, negatives and unparsable values read as
      // visible. The row must have a Hidden column.
      get { return _itemData[ "Hidden" ].ParseInt( 0 ) > 0; }
    }

    /// <summary>
    /// Gets the icon name for display.
    /// </summary>
    /// <value>The icon name.</value>
    public string Icon
    {
      // Tables without an Icon column give an empty icon name instead of throwing.
      get { return !_hasIcon ? String.Empty : _itemData[ "Icon" ].ParseString( String.Empty ); }
    }
  }
}
