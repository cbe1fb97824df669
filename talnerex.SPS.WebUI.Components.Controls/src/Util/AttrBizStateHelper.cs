/*
 * Builds the HTML marker shown beside a field. The marker is a two-star "required" div, a one-star
 * "recommended" div, or an empty string. A control that reports itself mandatory wins outright.
 * Otherwise the class and attribute names are looked up in the schema reader, and the attribute's
 * BizState meta entry chooses the marker; if that entry is absent, the attribute's null setting
 * chooses it. Any exception during the lookup is traced and turned into an empty string, so
 * callers get a string in every case.
 */
using System;
using System.Diagnostics;
using talnerex.SPS.BizLayer.Client;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Transaction;
using talnerex.SPS.Engines;
using talnerex.SPS.WebUI.Components.Controls.BoundControls;
using talnerex.SPS.WebUI.Resources;
using talnerex.SPS.DataLayer.ObjectReflector;

namespace talnerex.SPS.WebUI.Components.Controls.Util
{
    public class AttrBizStateHelper
    {
        public static string GetAttributeAsterix(string spsClassName, string spsAttributeName)
        {
            // A null control can never be an IMandatoryControl, so the result rests entirely on
            // the schema lookup.
            return GetAttributeAsterix(spsClassName, spsAttributeName, null);
        }

        public static string GetAttributeAsterix(string spsClassName, string spsAttributeName, object control)
        {
            IMandatoryControl mandatoryControl = control as IMandatoryControl;
            // The as-cast yields null for a null control or one that doesn't implement
            // IMandatoryControl, so those fall through to the schema check.
            if (mandatoryControl != null && mandatoryControl.IsMandatory)
            {
                return GetRequiredImg();
            }
                // Without both names there is nothing to look up, so no schema call is made.
                if (string.IsNullOrEmpty(spsClassName) || string.IsNullOrEmpty(spsAttributeName))
                {
                    return string.Empty;
                }
             try
            {
                // We need Schema Information Only
                SPSReaderAttribute schema = SPSDataEngineSchemaReader.ClassGetReaderAttribute(spsClassName, spsAttributeName);
                // An unknown class or attribute gets no marker rather than an error.
                if(schema == null)
                {
                    return String.Empty;
                }
                    string bizStateString = schema.MetaInfo("BizState");
                    if (!string.IsNullOrEmpty(bizStateString))
                    {
                        // BizState is stored as integer text. Non-numeric text makes int.Parse
                        // throw. A number with no named member makes GetName return null, which
                        // makes Enum.Parse throw. Both exceptions land in the catch below and
                        // yield an empty string.
                        AttributeBizState state = (AttributeBizState)Enum.Parse(typeof(AttributeBizState), Enum.GetName(typeof(AttributeBizState), int.Parse(bizStateString)), true);

                        //if data reference and search - decoration should not be
                        if (!(schema.AttributeValueType == DataLayer.Schema.AttributeType.DataReference
                            && schema.PickupAttribute != DataLayer.Schema.PickupAttribute.HandlePickup))
                        {
                            // Reached only for attributes that aren't data references, or that are
                            // data references using HandlePickup. Other data references skip
                            // decoration and return empty at the line after the switch.
                            switch (state)
                            {
                                case AttributeBizState.BusinessRecommended:
                                    return GetRecommendedImg();
                                case AttributeBizState.BusinessRequired:
                                    return GetRequiredImg();
                                case AttributeBizState.NoConstraint:
                                    return string.Empty;
                                default:
                                    return string.Empty;
                            }
                        }
                        return string.Empty;
                    }                
                    else if (schema.AllowNull != DataLayer.Schema.AttributeAllowNull.AllowNull)
                    {
                        // Only used when no BizState entry exists: any attribute not marked
                        // AllowNull counts as required.
                        return GetRequiredImg();
                    }
            }
                catch(Exception e)
                {
                   Trace.WriteLine(e.ToString());
                   return String.Empty;
                }
                // A nullable attribute with no BizState entry gets no marker.
                return string.Empty;
        }

        public static string GetRecommendedImg()
        {
            return "<div class=\"RecommendedAsterix\">*</div>";
        }

        public static string GetRequiredImg()
        {
            return "<div class=\"RequiredAsterix\">**</div>";
        }
    }
}
