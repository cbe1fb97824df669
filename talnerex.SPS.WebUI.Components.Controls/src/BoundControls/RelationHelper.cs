/*
 * Builds the extra column list used when related data is loaded for a class attribute, and loads
 * the fragment such an attribute points to. BuildStdAdditionalColumnsForClass reads schema
 * metadata and turns display expressions into aliased column terms. AddRelatedClassToObject passes
 * those terms to the object broker. GetRelationFragment resolves the referenced class from the
 * attribute and loads one fragment of it, and AddReferencedDataFragment copies that fragment's
 * first row into a relation's parent table. All members are static and keep no state between
 * calls.
 */
using System;
using System.Linq;
using System.Text;
using talnerex.SPS.DataLayer;
using System.Data;
using talnerex.SPS.DataLayer.Schema;

namespace talnerex.SPS.WebUI.Components.Controls.BoundControls
{
  public class RelationHelper
  {
    public static SPSFragment AddReferencedDataFragment(string className, string attributeName, Guid referencedFragmentID, DataRelation dataRelation)
    {
      // The fragment must hold at least one table with at least one row, because only
      // Tables[0].Rows[0] is read below.
      SPSFragment sourceFragment = GetRelationFragment(className, attributeName, referencedFragmentID);

      DataRow newRow = dataRelation.ParentTable.NewRow();

      foreach (DataColumn column in sourceFragment.FragmentDataSet.Tables[0].Columns)
      {
        // Columns that the parent table lacks are skipped. Parent columns that the fragment lacks
        // keep the new row's default values.
        if (dataRelation.ParentTable.Columns.Contains(column.ColumnName))
        {
          newRow[column.ColumnName] = sourceFragment.FragmentDataSet.Tables[0].Rows[0][column];
        }
      }
      dataRelation.ParentTable.Rows.Add(newRow);

      return sourceFragment;
    }

    public static SPSFragment GetRelationFragment(string objectClassName, string objectAttributeName, Guid referencedFragmentID)
    {
      Guid objectClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(objectClassName);
      // The fragment is requested for the class the attribute references, not for objectClassName
      // itself. objectAttributeName must name an attribute of that class.
      Guid referencedTypeID = SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID)[objectAttributeName].ReferencedClassID;
      string additionalColumns = BuildStdAdditionalColumnsForClass(objectClassID, objectAttributeName);
      FragmentRequest fragmentRequest = new FragmentRequest(referencedTypeID, referencedFragmentID);
      fragmentRequest.Load();

      return fragmentRequest.SpsFragment;
    }

    public static string BuildStdAdditionalColumnsForClass(Guid objectClassID, string objectAttributeName)
    {
      SPSReaderAttribute element = SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID)[objectAttributeName];
      string expression = null;
      // The display expression is chosen by which side of the relation the attribute sits on. Any
      // role other than LeftSide uses the right-side expression.
      if (element.RelationRole == AttributeRelationRole.LeftSide)
        expression = element.GetRelationMetaInfo("DisplayExpressionLeft");
      else
        expression = element.GetRelationMetaInfo("DisplayExpressionRight");

      // When the relation gives no expression, the referenced class's own display expression is
      // used instead.
      if (expression == null || expression == string.Empty)
      {
        expression = SPSDataEngineSchemaReader.ClassGetMetaInfo(element.ReferencedClassID, "DisplayExpression");
      }

      Guid referencedClassID = SPSDataEngineSchemaReader.ClassAttributeCollection(objectClassID)[objectAttributeName].ReferencedClassID;
      SPSReaderAttributeCollection attributeCollection = SPSDataEngineSchemaReader.ClassAttributeCollection(referencedClassID);

      StringBuilder additionalColumns = new StringBuilder();
      // The title term comes first, so the expression Name gives "Name as Expression_ObjectTitle".
      if (expression != null && expression != string.Empty)
      {
        additionalColumns.Append(expression);
        additionalColumns.Append(" as Expression_ObjectTitle");
      }

      foreach (SPSReaderAttribute refAttribute in attributeCollection)
      {
        // Selects attributes in a relation of class OneToMany or ManyToMany, plus right-side
        // attributes whose relation class is ManyToOne or NoRelation. Every other attribute gets
        // no column.
        if (!((refAttribute.RelationRole == AttributeRelationRole.NoRelation)
              || ((refAttribute.RelationClass != ObjectRelationType.OneToMany) && (refAttribute.RelationClass != ObjectRelationType.ManyToMany)))
          || (refAttribute.RelationRole == AttributeRelationRole.RightSide && (refAttribute.RelationClass == ObjectRelationType.ManyToOne || refAttribute.RelationClass == ObjectRelationType.NoRelation)))
        {
          string displayExpression = null;
          // Relation-level expressions of each referenced attribute are read only when the outer
          // attribute has a pickup setting. Otherwise the class-level fallback below decides.
          if (element.PickupAttribute != PickupAttribute.NoPickup)
          {
              if (refAttribute.RelationRole == AttributeRelationRole.LeftSide)
                displayExpression = refAttribute.GetRelationMetaInfo("DisplayExpressionLeft");
              else if (refAttribute.RelationRole == AttributeRelationRole.RightSide)
                displayExpression = refAttribute.GetRelationMetaInfo("DisplayExpressionRight");
          }

          // An empty expression on an attribute whose name starts with UsedInType stays empty, so
          // that attribute gets no column. A null expression, or an empty one on any other
          // attribute, falls back to the referenced class's expression.
          if (displayExpression == null || (displayExpression == string.Empty && !refAttribute.Name.StartsWith("UsedInType")))
          {
            displayExpression = SPSDataEngineSchemaReader.ClassGetMetaInfo(refAttribute.ReferencedClassName, "DisplayExpression");
          }

          if (displayExpression != null && displayExpression != string.Empty)
          {
            // A comma is added only after an earlier term, so the list never starts with a comma.
            if (additionalColumns.Length > 0) additionalColumns.Append(",");
            // The attribute name appears both before the bracketed expression and in the alias:
            // attribute Owner with expression Name gives Owner[Name] AS Expression_AttrOwner.
            additionalColumns.AppendFormat("{1}[{0}] AS Expression_Attr{1}", displayExpression, refAttribute.Name);
          }
        }
      }

      return additionalColumns.ToString();
    }

    public static void AddRelatedClassToObject(SPSObject dataObject, string objectClassName, string objectAttributeName, bool onlyProxy)
    {
      Guid objectClassID = SPSDataEngineSchemaReader.ClassGetIDFromName(objectClassName);
      string additionalColumns = BuildStdAdditionalColumnsForClass(objectClassID, objectAttributeName);
      // An empty column list is passed as null rather than as an empty string.
      DataLayer.ObjectBroker.AddRelatedClassToObject(dataObject, objectClassID, objectAttributeName, false, additionalColumns.Length > 0? additionalColumns.ToString() : null);
    }
  }

}
