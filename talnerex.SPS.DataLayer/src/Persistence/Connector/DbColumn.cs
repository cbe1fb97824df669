using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema;
using AttributeType = talnerex.SPS.DataLayer.Schema.AttributeType;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DbDefinitionTable
    {
        public string DbTableName { get; set; }

        public string DefinedTableName { get; private set; }

        public string DbSchema { get; private set; }

        public DbDefinitionColumn[] DbColumns { get; private set; }

        public List<SchemaDefinitionColumn> DefinedColumns { get; private set; }

        /// <summary>
        /// DbColumns gets one empty slot per defined column, filled later; the list's count at
        /// construction sets the array size, so columns added to the list afterwards get no slot.
        /// </summary>
        public DbDefinitionTable(List<SchemaDefinitionColumn> definedColumns, string definedTableName, string dbSchema="dbo")
        {
            DefinedTableName = definedTableName;
            DefinedColumns = definedColumns;
            DbSchema = dbSchema;
            DbColumns = new DbDefinitionColumn[DefinedColumns.Count];
        }
    }

    internal class DbDefinitionColumn
    {
        /// <summary>
        /// Die Information, ob ein Wert als NULL in die Datenbank geschrieben werden darf oder nicht.
        /// </summary>
        public bool IsNullable { get; set; }
        /// <summary>
        /// Wieviel Bytes belegt ein Wert, der separat (z.B. in einem Text-Feld) moeglicherweise gespeichert wird.
        /// Vgl. mit TypeLength
        /// </summary>
        public int OctetLength { get; set; }
        /// <summary>
        /// Der Typ welcher in der Datenbank gespeichert wird.
        /// </summary>
        public string DataType { get; set; }
        /// <summary>
        /// Wieviel Bytes belegt ein Wert in der Spalte/Zelle einer Tabellenzeile maximal.
        /// Vgl. mit OctetLength
        /// </summary>
        public int TypeLength { get; set; }
        /// <summary>
        /// Wieviele Stellen werden fuer den Zahlenwert gespeichert?
        /// </summary>
        public int Scale { get; set; }
        /// <summary>
        /// Mit diesem Attribut kann die Genauigkeit der gespreicherten Daten angegeben werden.
        /// Vgl mit Scale
        /// </summary>
        public int Precision { get; set; }
        /// <summary>
        /// Der Name der Spalte in der Datenbank.
        /// </summary>
        public string ColumnName { get; set; }
    }

    /// <summary>
    /// Speichert die Definition einer SPS Spalte.
    /// </summary>
    internal class SchemaDefinitionColumn
    {
        public SchemaDefinitionColumn()
        {
        }

        /// <summary>
        /// Scale and precision are taken in that order here, unlike some database type notations
        /// that put precision first.
        /// </summary>
        internal SchemaDefinitionColumn(string columnName, AttributeType attributeType, int attributeLength, int scale, int precision,
                                        AttributeAllowNull attributeAllowNull, AttributePrimaryKey attributePrimaryKey, AttributeTimeStamp attributeTimeStamp, 
                                        object defaultValue, bool autoIncrement = false, long autoIncrementSeed = 0)
        {
            ColumnName = columnName;
            AttributeType = attributeType;
            AttributeLength = attributeLength;
            AttributeAllowNull = attributeAllowNull;
            AttributePrimaryKey = attributePrimaryKey;
            AttributeTimeStamp = attributeTimeStamp;
            DefaultValue = defaultValue;
            Scale = scale;
            Precision = precision;
            AutoIncrement = autoIncrement;
            AutoIncrementSeed = autoIncrementSeed;
        }

        /// <summary>
        /// Expression columns always allow null and use ExpressionGuidType, whatever the expression
        /// yields.
        /// </summary>
        internal SchemaDefinitionColumn(string columnName, BaseExpression columnExpression)
        {
            ColumnName = columnName;
            ColumnExpression = columnExpression;
            AttributeAllowNull = AttributeAllowNull.AllowNull;
            AttributeType = AttributeType.ExpressionGuidType;
        }

        /// <summary>
        /// Set only by the expression constructor; null for plain attribute columns.
        /// </summary>
        public BaseExpression ColumnExpression { get; private set; }

        /// <summary>
        /// Der Name der Spalte in der spsObjects.
        /// </summary>
        public string ColumnName { get; set; }

        public AttributeType AttributeType { get; private set; }

        public int AttributeLength { get; set; }

        public int Scale { get; set; }

        public int Precision { get; set; }

        public AttributeAllowNull AttributeAllowNull { get; internal set; }

        public AttributePrimaryKey AttributePrimaryKey { get; private set; }

        public AttributeTimeStamp AttributeTimeStamp { get; private set; }
        /// <summary>
        /// Gibt den Standardwert wieder, welcher gesetzt werden soll,
        /// sollte der Benutzendenwert zum Schreiben in die Datenbank NULL sein.
        /// <remarks>
        /// Wurde als Standardwert "DBNull" angegeben, so handelt es Datenbankseitig sicht um so was wie NULL.
        /// </remarks>
        /// </summary>
        public object DefaultValue { get; set; }
        /// <summary>
        /// Gibt an, ob eine AutoIncrement Spalte einzurichten ist.
        /// <remarks>
        /// Fehler, wenn diese Spalte NULL geschrieben werden soll, da AutoIncrement Spalte dieses Verhalten unterstuetzen melden.
        /// </remarks>
        /// </summary>
        public bool AutoIncrement
        {
            get;
            private set;
        }
        /// <summary>
        /// Gibt den Wert an, wo die AutoIncrement Spalte zu zaehlen beginnen soll.
        /// </summary>
        public long AutoIncrementSeed
        {
            get;
            private set;
        }
    }
}
