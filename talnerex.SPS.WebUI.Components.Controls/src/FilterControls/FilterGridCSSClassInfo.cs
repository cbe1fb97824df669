/*
 * Holds the CSS class names and pager image paths that a filter grid renders with, and lets
 * XmlSerializer read and write them as attributes of a FilterGridCSSClassInfo element. Each field
 * starts with a built-in default. The full constructor overrides only the values that are
 * supplied, while the property setters store whatever they receive, including null or empty
 * strings.
 */
using System.Xml.Serialization;

namespace talnerex.SPS.WebUI.Components.Controls.FilterControls
{
  [System.Serializable, XmlRootAttribute("FilterGridCSSClassInfo")]
  public class FilterGridCSSClassInfo
  {
    private string _alternativeRowCSSClass = "fgrid-aic";
    private string _rowCSSClass = "fgrid-ic";
    private string _headerRowCSSClass = "fgrid-hc";
    private string _footerRowCSSClass = "fgrid-f";
    private string _selectRowCSSClass = "fgrid-sic";
    private string _tableCSSClass = "fgrid-gv";
    private string _prevPageImage = "/SPS/Images/Icons/16x16/navigate_left.png";
    private string _nextPageImage = "/SPS/Images/Icons/16x16/navigate_right.png";
		
    /// <summary>
    /// XmlSerializer creates the object through this constructor and then assigns only the
    /// attributes it finds, so any attribute missing from the XML keeps its field default.
    /// </summary>
    public FilterGridCSSClassInfo(){
    }
    /// <summary>
    /// A null or empty argument keeps that field's default, so callers can pass null or "" for
    /// values they don't want to change; for example, passing null for tableCSSClass leaves
    /// "fgrid-gv".
    /// </summary>
    public FilterGridCSSClassInfo(string alternativeRowCSSClass, string rowCSSClass, string headerRowCSSClass, string footerRowCSSClass, string selectRowCSSClass, string tableCSSClass, string prevPageImage, string nextPageImage){
      if (alternativeRowCSSClass!= null && alternativeRowCSSClass != "") _alternativeRowCSSClass = alternativeRowCSSClass;
      if (rowCSSClass!= null && rowCSSClass != "") _rowCSSClass = rowCSSClass;
      if (headerRowCSSClass!= null && headerRowCSSClass != "") _headerRowCSSClass = headerRowCSSClass;
      if (footerRowCSSClass!= null && footerRowCSSClass != "") _footerRowCSSClass = footerRowCSSClass;
			if (selectRowCSSClass!= null && selectRowCSSClass != "") _selectRowCSSClass = selectRowCSSClass;
			if (tableCSSClass!= null && tableCSSClass != "") _tableCSSClass = tableCSSClass;
      if (prevPageImage!= null && prevPageImage != "") _prevPageImage = prevPageImage;
      if (nextPageImage!= null && nextPageImage != "") _nextPageImage = nextPageImage;
      }

    [XmlAttribute("AlternativeRowCSSClass")]
    public string AlternativeRowCSSClass{
      get{ return _alternativeRowCSSClass; }
      set{ _alternativeRowCSSClass = value; }
      }

    [XmlAttribute("RowCSSClass")]
    public string RowCSSClass{
      get{ return _rowCSSClass; }
      set{ _rowCSSClass = value; }
      }

    [XmlAttribute("HeaderRowCSSClass")]
    public string HeaderRowCSSClass{
      get{ return _headerRowCSSClass; }
      set{ _headerRowCSSClass = value; }
      }

    /// <summary>
    /// This property has no XmlAttribute, so XmlSerializer writes it as a child element and not as
    /// an attribute like the others.
    /// </summary>
    public string FooterRowCSSClass{
      get{ return _footerRowCSSClass; }
      set{ _footerRowCSSClass = value; }
      }

    [XmlAttribute("SelectRowCSSClass")]
    public string SelectRowCSSClass{
      get{ return _selectRowCSSClass; }
      set{ _selectRowCSSClass = value; }
      }

    [XmlAttribute("TableCSSClass")]
    public string TableCSSClass{
      get{ return _tableCSSClass; }
      set{ _tableCSSClass = value; }
      }
    [XmlAttribute("PrevPageImage")]
    public string PrevPageImage{
      get{ return _prevPageImage; }
      set{ _prevPageImage = value; }
      }

    [XmlAttribute("NextPageImage")]
    public string NextPageImage{
      get{ return _nextPageImage; }
      set{ _nextPageImage = value; }
      }
    }
  }
