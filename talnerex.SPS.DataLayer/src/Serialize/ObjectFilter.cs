/*
 * Parses an XML object filter, validated against an embedded XSD, into lookup tables of classes,
 * attributes, related attributes and computed additional columns, and turns those tables into
 * fragment requests. The constructors load and validate the XML. BuildClassList then walks each
 * Class element and stores its name in _className before the three Build*Hash helpers read that
 * name to select the class's child elements. Entries are keyed as "Class_Member", and the Is*
 * queries, AdditionalColumns and GenerateFragmentRequest rebuild or split that form by prefix. The
 * mode attribute of the Classes element chooses between selecting only the listed columns (Filter)
 * and adding computed columns to all columns (Add); with no Class elements the filter stays
 * NoFilter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Resources;
using System.Reflection;
using System.Collections;
using Valnonex.Resources;

namespace talnerex.SPS.DataLayer.Serialize
{
    using System.Linq;

    /// <summary>
    /// Filtert ein ObjectGet
    /// </summary>
    public class ObjectFilter
    {
        /// <summary>
        /// Class currently being processed by BuildClassList; the Build*Hash helpers read it, so it
        /// must be set before they are called.
        /// </summary>
        private string _className;
        /// <summary>
        /// Scratch field holding the member name of the element that the current Build*Hash loop is
        /// on.
        /// </summary>
        private string _attributeName;
        /// <summary>
        /// Set of class names from the filter, keyed by name with value true; it drives IsClass and
        /// the request generation loop.
        /// </summary>
        private readonly Hashtable _classes = new Hashtable();
        /// <summary>
        /// Keys are "Class_Attribute" for RelatedAttribute elements; only the presence of a key
        /// matters.
        /// </summary>
        private readonly Hashtable _relatedAttributes = new Hashtable();
        /// <summary>
        /// Keys are "Class_Attribute" for Attribute elements; only the presence of a key matters.
        /// </summary>
        private readonly Hashtable _attributes = new Hashtable();
        /// <summary>
        /// Maps "Class_Column" to the column's expression text, which GenerateFragmentRequest emits
        /// as "expression as Column".
        /// </summary>
        private readonly Hashtable _additionalColumns = new Hashtable();
        /// <summary>
        /// die verfügbaren Klassen
        /// </summary>
        private Hashtable _availableClasses = new Hashtable();
        /// <summary>
        /// Stays NoFilter unless BuildClassList finds at least one Class element.
        /// </summary>
        private Mode _mode = Mode.NoFilter;
        private bool _classFilterExists;

        /// <summary>
        /// Per class, the bitwise union of the FilterTypes kinds seen, so one class can carry
        /// Attribute, Relation and AdditionalColumn at once.
        /// </summary>
        private readonly Dictionary<string, FilterTypes> _attributeFilters = new Dictionary<string, FilterTypes>();
        /// <summary>
        /// Per class, the relations whose RelatedAttribute element had a return value of fragment
        /// or object, in document order.
        /// </summary>
        private readonly Dictionary<string, List<RelationToGet>> _relationsToGet = new Dictionary<string, List<RelationToGet>>();

        /// <summary>
        /// ThreadStatic, so each thread reads the embedded schema once and keeps its own XmlSchema
        /// instance.
        /// </summary>
        [ThreadStatic]
        private static XmlSchema _schema;
        private static XmlSchema Schema
        {
            get
            {
                if (_schema == null)
                {
                    _schema =
                        XmlSchema.Read(
                        typeof(ObjectFilter).Assembly.GetManifestResourceStream(
                            "talnerex.SPS.DataLayer.Serialize.ObjectFilter.xsd"), null);
                }

                return _schema;
            }
        }

        public Mode FilterMode => _mode;

        public bool ClassFilterExists => _classFilterExists;

        /// <summary>
        /// Validates and parses a clone, so adding the schema to its Schemas set leaves the
        /// caller's document untouched; a null document leaves the filter in NoFilter mode with
        /// empty tables.
        /// </summary>
        public ObjectFilter(XmlDocument filter)
        {
            if (filter != null)
            {
                XmlDocument filterClone =
                ((XmlDocument)filter.Clone());
                ValidateFilter(filterClone);
                BuildClassList(filterClone);
            }
        }

        /// <summary>
        /// Null or empty text becomes a document with an empty Classes element, which
        /// BuildClassList leaves in NoFilter mode; any other text is validated against the schema
        /// while it is read.
        /// </summary>
        public ObjectFilter(string filter)
        {
            var xml = new XmlDocument();
            if (filter == null || filter == string.Empty)
                xml.LoadXml(@"<ObjectFilter><Classes/></ObjectFilter>");
            else
            {
                var sr = new StringReader(filter);

                var reader = new XmlReaderSettings();
                reader.Schemas.Add(Schema);

                reader.ValidationEventHandler += this.ValidationHandler;
                // Because warnings are reported, they reach ValidationHandler along with errors.
                reader.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
                reader.ValidationType = ValidationType.Schema;

                var xr = XmlReader.Create(sr, reader);
                xml.Load(xr);
            }

            BuildClassList(xml);
        }

        private void ValidateFilter(XmlDocument filterXml)
        {
            filterXml.Schemas.Add(Schema);
            filterXml.Validate(this.ValidationHandler);
        }

        /// <summary>
        /// Any validation event that carries an exception aborts construction with an
        /// ArgumentException wrapping it.
        /// </summary>
        private void ValidationHandler(object sender, ValidationEventArgs args)
        {
            if (args.Exception != null)
                throw new ArgumentException(ResourceHelper.GetString(typeof(ObjectFilter), "IncorrectFilterStructure"), args.Exception);
        }

        private void BuildClassList(XmlDocument filterXml)
        {
            if (filterXml != null)
            {
                XmlNodeList list = filterXml.SelectNodes("/ObjectFilter/Classes/Class");
                // No Class elements means no filtering, so the method returns before the mode is
                // set and the filter stays NoFilter.
                if (list.Count == 0) return;
                XmlNode classNode = filterXml.SelectSingleNode("/ObjectFilter/Classes");
                // Only mode="add" selects Add; a missing or different value selects Filter.
                if (classNode != null && classNode.Attributes["mode"] != null &&
                    classNode.Attributes["mode"].Value == "add")
                    this._mode = Mode.Add;
                else
                    this._mode = Mode.Filter;
                foreach (XmlElement element in list)
                {
                    this._className = element.GetAttribute("name");
                    // Class elements without a name are skipped. A repeated name goes into
                    // _classes once but is processed again, and the helpers' key checks drop the
                    // duplicate members.
                    if (this._className == null || this._className == string.Empty) continue;
                    if (!this._classes.ContainsKey(this._className))
                        this._classes.Add(this._className, true);
                    BuildAttributeHash(element);
                    BuildAdditionalHash(element);
                    BuildAssocHash(element);
                    this._classFilterExists = true;
                }
            }
        }

        /// <summary>
        /// Records the RelatedAttribute children of the current class. The XPath starts at the
        /// document root and matches by name, so it reaches every Class element with that name, not
        /// just this node.
        /// </summary>
        private void BuildAssocHash(XmlElement node)
        {
            XmlNodeList list = node.SelectNodes(
                string.Format("/ObjectFilter/Classes/Class[@name='{0}']/RelatedAttribute", _className));
            foreach (XmlElement element in list)
            {
                this._attributeName = element.GetAttribute("name");
                string ret = element.GetAttribute("return");
                if (string.IsNullOrEmpty(_attributeName)) continue;
                var filterKey = string.Format("{0}_{1}", _className, _attributeName);

                // A return value of "fragment" or "object" also queues a RelationToGet; any other
                // value queues nothing here, but the attribute is still registered below.
                if (!string.IsNullOrEmpty(ret))
                {
                    if (!_relationsToGet.ContainsKey(_className))
                        _relationsToGet.Add(_className, new List<RelationToGet>());

                    switch (ret)
                    {
                        case "fragment":
                            _relationsToGet[_className].Add(new RelationToGet(_className, _attributeName, RelationGetMode.Fragment));
                            break;
                        case "object":
                            _relationsToGet[_className].Add(new RelationToGet(_className, _attributeName, RelationGetMode.Object));
                            break;
                    }
                }
                // The Relation flag and the key are added only the first time a given
                // Class_Attribute is seen.
                if (!_relatedAttributes.ContainsKey(filterKey))
                {
                    if (this._attributeFilters.ContainsKey(_className))
                        this._attributeFilters[_className] |= FilterTypes.Relation;
                    else
                        this._attributeFilters.Add(_className, FilterTypes.Relation);
                    _relatedAttributes.Add(filterKey, true);
                }
            }
        }

        /// <summary>
        /// Registers the Attribute children of the current class under "Class_Attribute" and sets
        /// the Attribute flag for the class.
        /// </summary>
        private void BuildAttributeHash(XmlElement node)
        {
            XmlNodeList list = node.SelectNodes(
                string.Format("/ObjectFilter/Classes/Class[@name='{0}']/Attribute", _className));

            foreach (XmlElement element in list)
            {
                this._attributeName = element.GetAttribute("name");
                if (string.IsNullOrEmpty(_attributeName)) continue;
                var filterKey = string.Format("{0}_{1}", _className, _attributeName);
                if (!_attributes.ContainsKey(filterKey))
                {
                    if (this._attributeFilters.ContainsKey(_className))
                        this._attributeFilters[_className] |= FilterTypes.Attribute;
                    else
                        this._attributeFilters.Add(_className, FilterTypes.Attribute);
                    _attributes.Add(filterKey, true);
                }
            }
        }

        /// <summary>
        /// Registers AdditionalColumn children. Both name and expression must be non-empty, and the
        /// first expression seen for a given name is the one kept.
        /// </summary>
        private void BuildAdditionalHash(XmlElement node)
        {
            XmlNodeList list = node.SelectNodes(
                string.Format("/ObjectFilter/Classes/Class[@name='{0}']/AdditionalColumn", _className));

            foreach (XmlElement element in list)
            {
                this._attributeName = element.GetAttribute("name");
                var expression = element.GetAttribute("expression");

                if (string.IsNullOrEmpty(_attributeName))
                    continue;

                if (string.IsNullOrEmpty(expression))
                    continue;

                var filterKey = string.Format("{0}_{1}", _className, _attributeName);

                if (!_additionalColumns.ContainsKey(filterKey))
                {
                    if (this._attributeFilters.ContainsKey(_className))
                        this._attributeFilters[_className] |= FilterTypes.AdditionalColumn;
                    else
                        this._attributeFilters.Add(_className, FilterTypes.AdditionalColumn);
                    _additionalColumns.Add(filterKey, expression);
                }
            }
        }

        /// <summary>
        /// Regroups the "Class_Column" keys by class, splitting each key at its first underscore;
        /// for example, "Order_Net_Total" yields class "Order" and column "Net_Total". A new
        /// dictionary is built on each access, in Hashtable enumeration order.
        /// </summary>
        public Dictionary<string, List<string>> AdditionalColumns
        {
            get
            {
                Dictionary<string, List<string>> ret = new Dictionary<string, List<string>>();
                ICollection keys = this._additionalColumns.Keys;

                foreach (string key in keys)
                {
                    int pos = key.IndexOf("_");
                    string cl = key.Substring(0, pos);
                    string attr = key.Substring(pos + 1, key.Length - pos - 1);

                    if (key.StartsWith(cl))
                    {
                        if (!ret.ContainsKey(cl))
                        {
                            ret.Add(cl, new List<string>());
                        }
                        ret[cl].Add(attr);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Ist die Klasse im Filter enthalten
        /// </summary>
        /// <param name="className"></param>
        public bool IsClass(string className)
        {
            if (className == null || className == string.Empty)
                return false;
            if (!_classes.ContainsKey(className)) return false;
            return true;
        }

        /// <summary>
        /// Name des Attributes
        /// </summary>
        public bool IsAttribute(string className, string attribute)
        {
            if (className == null || className == string.Empty || attribute == null || attribute == string.Empty)
                return false;
            // Uses the same "Class_Attribute" key form as BuildAttributeHash; for example,
            // ("Order", "Id") looks up "Order_Id".
            string filterKey = string.Format("{0}_{1}", className, attribute);
            if (!_attributes.ContainsKey(filterKey)) return false;
            return true;
        }
        /// <summary>
        /// Existiert das relAttribute als Klasse
        /// </summary>
        public bool IsRelatedAttribute(string className, string relAttribute)
        {
            if (className == null || className == string.Empty || relAttribute == null || relAttribute == string.Empty)
                return false;
            var filterKey = string.Format("{0}_{1}", className, relAttribute);
            if (!_relatedAttributes.ContainsKey(filterKey))
                return false;
            return true;
        }

        /// <summary>
        /// Returns the queued relations for one class, or null when the class had none with a
        /// return value; an empty class name throws.
        /// </summary>
        public List<RelationToGet> RelationToGet(string className)
        {
            if (string.IsNullOrEmpty(className))
            {
                throw new ArgumentException(ResourceHelper.GetString(typeof(ObjectFilter), "EmptyClassName"), "className");
            }

            if (!_relationsToGet.ContainsKey(className))
                return null;
            return _relationsToGet[className];
        }

        /// <summary>
        /// Flattens the relations of every class into one new list; the order between classes is
        /// not specified.
        /// </summary>
        public List<RelationToGet> RelationToGet()
        {
            List<RelationToGet> ret = new List<RelationToGet>();
            foreach (List<RelationToGet> l in _relationsToGet.Values)
                ret.AddRange(l);
            return ret;
        }
        /// <summary>
        /// Zusätzliche Spalte
        /// </summary>
        public bool IsAdditionalColumn(string className, string column)
        {
            if (!(!string.IsNullOrEmpty(className) && !string.IsNullOrEmpty(column)))
                return false;
            string tmp = string.Format("{0}_{1}", className, column);
            if (!_additionalColumns.ContainsKey(tmp)) return false;
            return true;

        }
        /// <summary>
        /// Ist Klasse verfügbar
        /// </summary>
        public bool IsClassAvailable(string name)
        {
            return _classes.ContainsKey(name);
        }

        /// <summary>
        /// Existiert ein Attributfilter für diese Klasse?
        /// </summary>
        public bool AttributeFilterSet(string className)
        {
            // True only when the class's flag set includes Attribute; a class with only relations
            // or additional columns returns false.
            if (!_attributeFilters.ContainsKey(className)) return false;

            if ((_attributeFilters[className] & FilterTypes.Attribute) == FilterTypes.Attribute) return true;

            return false;
        }
        /// <summary>
        /// Existiert ein RelatedAttribute Filter für diese Klasse?
        /// </summary>
        public bool RelatedAttributeFilterSet(string className)
        {
            if (!_attributeFilters.ContainsKey(className)) return false;

            if ((_attributeFilters[className] & FilterTypes.Relation) == FilterTypes.Relation) return true;

            return false;
        }

        /// <summary>
        /// Existieren AdditionalColumns für diese Klasse?
        /// </summary>
        public bool AdditionalColumnsSet(string className)
        {
            if (!_attributeFilters.ContainsKey(className)) return false;

            if ((_attributeFilters[className] & FilterTypes.AdditionalColumn) == FilterTypes.AdditionalColumn) return true;

            return false;
        }

        /// <summary>
        /// Generates all neccessary FragmentObjectRequests
        /// </summary>
        public List<FragmentRequestBase> GenerateFragmentRequest()
        {
            // loop through all filter classes and generate request strings
            List<FragmentRequestBase> lret = new List<FragmentRequestBase>();

            // In NoFilter mode _classes is empty, so the result is an empty list; otherwise there
            // is one request per filtered class.
            foreach (object key in _classes.Keys)
            {
                lret.Add(this.GenerateFragmentRequest(key.ToString()));
            }

            return lret;
        }

        /// <summary>
        /// Generates all neccessary FragmentObjectRequests
        /// </summary>
        public FragmentRequestBase GenerateFragmentRequest(string className)
        {
            // Filter mode: the column list holds only the listed attributes, the non-virtual
            // related attributes and the additional columns. For example, Attribute Order_Id plus
            // AdditionalColumn Order_Total with expression Price*Qty give "[Id],Price*Qty as
            // Total", in Hashtable order.
            if (this._mode == Mode.Filter)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in this._attributes.Keys)
                {
                    // The trailing underscore in the prefix keeps class "Order" from matching keys
                    // that belong to "OrderItem".
                    if (s.StartsWith(className + "_", StringComparison.Ordinal))
                    {
                        sb.Append("[" + s.Substring(className.Length + 1) + "]" + ",");
                    }
                }

                // Looks up the class in the current context's schema so that each related
                // attribute's type can be checked.
                var table = SPSDataEngine.Instance().GetSchemaManagerForActualContext().GetClass(className).AttributeTable;

                foreach (string s in this._relatedAttributes.Keys)
                {
                    var name = s.StartsWith(className + "_", StringComparison.Ordinal) ? s.Substring(className.Length + 1) : s;

                    // Related attributes of type VirtualRelationEnd are left out of the column
                    // list; because of the &&, the table lookup only runs for keys of this class.
                    if (s.StartsWith(className + "_", StringComparison.Ordinal) && (table[name].AttributeValueType != DataLayer.Schema.AttributeType.VirtualRelationEnd))
                    {
                        sb.Append(name + ",");
                    }
                }

                foreach (string s in this._additionalColumns.Keys)
                {
                    if (s.StartsWith(className + "_", StringComparison.Ordinal))
                    {
                        sb.Append(this._additionalColumns[s] + " as ");
                        sb.Append(s.Substring(className.Length + 1) + ",");
                    }
                }

                // Drops the trailing comma; an empty list stays empty.
                if (sb.Length > 0)
                    sb.Remove(sb.Length - 1, 1);

                FragmentRequestBase ret =
                    new FragmentRequestBase(className, ColumnSelectOption.Basic | ColumnSelectOption.List, sb.ToString());
                return ret;
            }

            // Add mode: all columns are selected, and only the additional columns are appended as
            // computed expressions.
            if (this._mode == Mode.Add)
            {
                StringBuilder sb = new StringBuilder();
                foreach (string s in this._additionalColumns.Keys)
                {
                    if (s.StartsWith(className + "_", StringComparison.Ordinal))
                    {
                        sb.Append(this._additionalColumns[s] + " as ");
                        sb.Append(s.Substring(className.Length + 1) + ",");
                    }
                }

                if (sb.Length > 0)
                    sb.Remove(sb.Length - 1, 1);

                FragmentRequestBase ret =
                    new FragmentRequestBase(className, ColumnSelectOption.All | ColumnSelectOption.List, sb.ToString());
                return ret;
            }

            // NoFilter mode produces no request.
            return null;
        }
    }
}
