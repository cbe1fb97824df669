using System;
using System.Data;
using System.Web;

namespace talnerex.SPS.DataLayer
{
    /// <summary>
    /// The title of an object: its type's (or, without a type, its class's) DisplayExpression evaluated on the
    /// object; Guid.Empty when the object is not found gives an empty title. Reads the archive too when
    /// UseArchivedData is set; html-encodes the title when asked to.
    /// </summary>
    public class DisplayExpressionGetter
    {
        private readonly Guid _typeId;
        private readonly Guid _classId;
        private readonly Guid _objectId;
        private readonly bool _htmlEncode;

        public DisplayExpressionGetter(Guid typeId, Guid objectId, bool htmlEncode)
            : this(typeId, SPSDataEngineSchemaReader.TypeGetClassIDFromID(typeId), objectId, htmlEncode)
        {
        }

        public DisplayExpressionGetter(Guid typeId, Guid classId, Guid objectId, bool htmlEncode)
        {
            _typeId = typeId;
            _classId = classId;
            _objectId = objectId;
            _htmlEncode = htmlEncode;
        }

        public bool UseArchivedData { get; set; }

        /// <summary>Header of a fragment dialog: the class's name, and for an existing fragment ": " and its display expression.</summary>
        public string GetClassTitle(Guid classId, Guid fragmentId, bool isNew)
        {
            string className = SPSDataEngineSchemaReader.ClassGetCultureInfo(classId);
            string expression = SPSDataEngineSchemaReader.ClassGetMetaInfo(classId, "DisplayExpression");
            if (isNew || fragmentId == Guid.Empty || string.IsNullOrEmpty(expression))
                return className;
            string title = Convert.ToString(DataReader.ClassReader.GetValue(classId, fragmentId, expression));
            return string.IsNullOrEmpty(title) ? className : string.Format("{0}: {1}", className, _htmlEncode ? HttpUtility.HtmlEncode(title) : title);
        }

        /// <summary>The class's icon (its "Icon" meta info), or empty.</summary>
        public string GetClassIcon(Guid classId)
        {
            return SPSDataEngineSchemaReader.ClassGetMetaInfo(classId, "Icon") ?? string.Empty;
        }

        public string GetObjectTitle()
        {
            string title = ReadObjectTitle();
            return _htmlEncode ? HttpUtility.HtmlEncode(title) : title;
        }

        /// <summary>The object's name (its display expression), html-encoded when asked to.</summary>
        public string GetObjectName(bool htmlEncode)
        {
            string name = ReadObjectTitle();
            return htmlEncode ? HttpUtility.HtmlEncode(name) : name;
        }

        /// <summary>The type's (culture) name, html-encoded when asked to.</summary>
        public string GetTypeName(bool htmlEncode)
        {
            string name = SPSDataEngineSchemaReader.TypeGetCultureInfo(_typeId);
            if (string.IsNullOrEmpty(name))
                name = SPSDataEngineSchemaReader.TypeGetNameFromID(_typeId);
            return htmlEncode ? HttpUtility.HtmlEncode(name) : name;
        }

        /// <summary>The type's icon (its "Icon" meta info), else its class's icon.</summary>
        public string GetObjectIcon()
        {
            string icon = _typeId != Guid.Empty ? SPSDataEngineSchemaReader.TypeGetMetaInfo(_typeId, "Icon") : null;
            return string.IsNullOrEmpty(icon) ? GetClassIcon(_classId) : icon;
        }

        /// <summary>
        /// The object's title (GetObjectTitle) with the type the object has, read from the object's row when
        /// no type was given, and its class; empty title and type when the object is not found.
        /// </summary>
        public string GetDisplayExpression(out Guid typeId, out Guid classId)
        {
            classId = _classId;
            typeId = _typeId;
            if (typeId == Guid.Empty)
            {
                var request = new FragmentRequestBase(_classId, ColumnSelectOption.TypeAndID, string.Empty);
                request.Where = string.Format("[Expression-ObjectID] = '{0}'", _objectId);
                request.UseMixedArchiveDbo = UseArchivedData;
                request.Load();
                DataTable table = request.DataSet.Tables.Count > 0 ? request.DataSet.Tables[0] : null;
                if (table == null || table.Rows.Count == 0 || !(table.Rows[0]["Expression-TypeID"] is Guid))
                    return string.Empty;
                typeId = (Guid)table.Rows[0]["Expression-TypeID"];
            }
            return new DisplayExpressionGetter(typeId, _classId, _objectId, _htmlEncode) { UseArchivedData = UseArchivedData }.GetObjectTitle();
        }

        private string ReadObjectTitle()
        {
            string expression = _typeId != Guid.Empty ? SPSDataEngineSchemaReader.TypeGetMetaInfo(_typeId, "DisplayExpression") : null;
            if (string.IsNullOrEmpty(expression))
                expression = SPSDataEngineSchemaReader.ClassGetMetaInfo(_classId, "DisplayExpression");
            if (string.IsNullOrEmpty(expression))
                return string.Empty;
            var request = new FragmentRequestBase(_classId, ColumnSelectOption.List, expression + " as DisplayExpressionTitle");
            request.Where = string.Format("[Expression-ObjectID] = '{0}'", _objectId);
            if (_typeId != Guid.Empty)
                request.RestrictToTypeIds = new[] { _typeId };
            request.UseMixedArchiveDbo = UseArchivedData;
            request.Load();
            DataTable table = request.DataSet.Tables.Count > 0 ? request.DataSet.Tables[0] : null;
            if (table == null || table.Rows.Count == 0 || table.Rows[0].IsNull("DisplayExpressionTitle"))
                return string.Empty;
            return Convert.ToString(table.Rows[0]["DisplayExpressionTitle"]);
        }
    }
}
