/*
 * Updates the rows matched by a where expression, setting named columns to value expressions. The
 * constructor stores the first column/expression pair. ValuePairs returns the live list, so
 * assignments added through it become part of the same command. IsUpdateProtected returns false
 * for every such command.
 */
using System;
using System.Collections.Generic;
using talnerex.SPS.DataLayer.Query;
using talnerex.SPS.DataLayer.Schema.Internal;

namespace talnerex.SPS.DataLayer.Persistence.Connector
{
    internal class DataCommandQueryUpdate : DataCommandQuery
    {
        private readonly List<ValueTuple<string, BaseExpression>> _valuePairs = new List<ValueTuple<string, BaseExpression>>();

        internal DataCommandQueryUpdate(ValueTuple<string, BaseExpression> valuePair, BaseExpression whereExpression, PrePostSecurity checkSecurity,
            AttributeSecurity attributeSecurity, ObjectClass baseClass, Guid typeId)
            : base(whereExpression, checkSecurity, attributeSecurity, baseClass, typeId)
        {
            _valuePairs.Add(valuePair);
        }

        public override void AcceptVisitor(DataCommandVisitor visitor)
        {
            visitor.Visit(this);
        }

        public List<ValueTuple<string, BaseExpression>> ValuePairs
        {
            get { return _valuePairs; }
        }

        internal bool IsUpdateProtected()
        {
            return false;
        }
    }
}
