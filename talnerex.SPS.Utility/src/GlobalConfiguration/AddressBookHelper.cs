/*
 * Rebuilds the status filter of one fixed address-book widget. It reads the widget's current
 * FilterExpression and builds a clause from the three show flags and the comma-separated
 * hidden-status lists. It then places that clause in a section fenced by comment markers and
 * writes the expression back. The old marked section is stripped before the new one is added, so
 * repeated calls replace the clause instead of stacking it. IsWrappedInParentheses decides whether
 * the rest of the expression needs its own parentheses before the section is appended with "and".
 */
using System;
using talnerex.SPS.DataLayer;
using talnerex.SPS.DataLayer.Command;
using Valnonex.Common.Extensions;
using System.Text.RegularExpressions;

namespace talnerex.SPS.Utility.GlobalConfiguration
{
    /// <summary>
    /// Helper class to handle Address Book widget settings
    /// </summary>
    public static class AddressBookHelper
    {
        /// <summary>
        ///     update PDRContentWidgetClassList inline with settings from SPSGlobalConfigurationClassGlobal
        /// </summary>
        /// <param name="portalEmployeeHiddenStatuses">value of user's statuses separated by coma that should not be in address book</param>
        /// <param name="portalBusinessContactHiddenStatuses">value of contact's statuses separated by coma that should not be in address book</param>
        /// <param name="portalBusinessPartnersHiddenStatuses">value of supplier's statuses separated by coma that should not be in address book</param>
        /// <returns>GUID of updated widget</returns>
        public static Guid UpdateConfig(string portalEmployeeHiddenStatuses, string portalBusinessContactHiddenStatuses, string portalBusinessPartnersHiddenStatuses, bool showEmployee, bool showBusinessContact, bool showBusinessPartners)
        {
            // The widget row to edit is fixed, and both the load and the update below are filtered
            // by this ID.
            var widgetId = new Guid("48BF10D8-223A-E711-758E-305A3A7F938C");
            var widgetStatuses = "";
            var statusSectionStart = "/*master data config*/";
            var statusSectionEnd = "/*master data config end*/";
            // Only '*' is escaped, so the pattern matches from the start marker to the end marker
            // with anything between. With default regex options "." does not match a line break.
            var widgetStatusRegexpPattern = statusSectionStart.Replace("*", @"\*") + @".*" + statusSectionEnd.Replace("*", @"\*");
            // get FilterExpression & ObjectId from db.PDRContentWidgetClassList
            var dataTable = FragmentRequestBase.SimpleLoad(SPSDataEngineSchemaReader.ClassGetIDFromName("PDRContentWidgetClassList"), "[Expression-ObjectID] as ObjectId, FilterExpression", $"ID = '{widgetId}'");
            // Unless exactly one widget row is found, nothing is written and Guid.Empty is
            // returned.
            if (dataTable.Rows.Count != 1) return Guid.Empty;

            // A null or blank stored expression becomes "" so the regex and the emptiness checks
            // below always work on a string.
            var widgetExpression = dataTable.Rows[0]
                .GetField<string>("FilterExpression").IfNullOrWhiteSpace("");

            // Each clause picks rows where only one of the three joined base classes is present,
            // which keeps employees, contacts and suppliers apart.
            const string employeeWhereClause = "T(SPSUserClassBase).ID is not null and T(SPSContactClassBase).ID is null and T(SPSSupplierClassBase).ID is null";
            const string contactWhereClause = "T(SPSUserClassBase).ID is null and T(SPSContactClassBase).ID is not null and T(SPSSupplierClassBase).ID is null";
            const string supplierWhereClause = "T(SPSUserClassBase).ID is null and T(SPSContactClassBase).ID is null and T(SPSSupplierClassBase).ID is not null";
            const string noneClause = "T(SPSUserClassBase).ID is null and T(SPSContactClassBase).ID is null and T(SPSSupplierClassBase).ID is null";

            // With all three flags off, noneClause requires all three IDs to be null, which hides
            // every entry instead of leaving the filter empty.
            if (!showEmployee && !showBusinessContact && !showBusinessPartners)
            {
                widgetStatuses += noneClause;
            }
            else
            {
                if (showEmployee)
                {
                    var whereClause = employeeWhereClause;
                    if (!string.IsNullOrEmpty(portalEmployeeHiddenStatuses))
                    {
                        // The hidden statuses are pasted in as given, so they must already be a
                        // comma-separated list such as "3,7". Employees are filtered on
                        // SPSCommonClassBase.State, while the other two groups use the State of
                        // their own class.
                        whereClause += " and T(SPSCommonClassBase).State not in (" +
                                       portalEmployeeHiddenStatuses + ")";
                    }

                    widgetStatuses += "(" + whereClause + ")";
                }

                if (showBusinessContact)
                {
                    var whereClause = contactWhereClause;
                    if (!string.IsNullOrEmpty(portalBusinessContactHiddenStatuses))
                    {
                        whereClause += " and T(SPSContactClassBase).State not in (" +
                                       portalBusinessContactHiddenStatuses + ")";
                    }

                    // " or " is inserted only when an earlier clause exists. Example: employees
                    // shown with "3,7", contacts shown with no statuses and partners hidden gives
                    // "(employee clause and T(SPSCommonClassBase).State not in (3,7)) or (contact
                    // clause)".
                    if (!string.IsNullOrEmpty(widgetStatuses))
                    {
                        widgetStatuses += " or ";
                    }

                    widgetStatuses += "(" + whereClause + ")";
                }

                if (showBusinessPartners)
                {
                    var whereClause = supplierWhereClause;
                    if (!string.IsNullOrEmpty(portalBusinessPartnersHiddenStatuses))
                    {
                        whereClause += " and T(SPSSupplierClassBase).State not in (" +
                                       portalBusinessPartnersHiddenStatuses + ")";
                    }

                    if (!string.IsNullOrEmpty(widgetStatuses))
                    {
                        widgetStatuses += " or ";
                    }

                    widgetStatuses += "(" + whereClause + ")";
                }

            }

            // Removes the section written by an earlier call, so only the rest of the expression
            // remains.
            widgetExpression = Regex.Replace(widgetExpression, widgetStatusRegexpPattern, "");
            if (!string.IsNullOrEmpty(widgetStatuses))
            {
                // When nothing else is left, the marked section alone becomes the whole
                // expression.
                if (string.IsNullOrEmpty(widgetExpression))
                {
                    widgetStatuses = statusSectionStart + widgetStatuses + statusSectionEnd;
                    widgetExpression = widgetStatuses;
                }
                else
                {
                    widgetStatuses = statusSectionStart + " and (" + widgetStatuses + ")" + statusSectionEnd;
                    // An expression already wrapped in one outer pair of parentheses is not wrapped
                    // again. "(a) or (b)" is wrapped.
                    if (IsWrappedInParentheses(widgetExpression))
                    {
                        widgetExpression += widgetStatuses;
                    }
                    else
                    {
                        widgetExpression = "(" + widgetExpression + ")" + widgetStatuses;
                    }
                }
            }

            // Single quotes are doubled so the expression can be written as a quoted string
            // literal in the update.
            var cmd = new UpdateQueryCommand(SPSDataEngineSchemaReader.ClassGetIDFromName("PDRContentWidgetClassList"), "FilterExpression", "'" + widgetExpression.Replace("'", "''") + "' as FilterExpression", $"ID = '{widgetId}'");
            cmd.Execute();

            // The returned ObjectId comes from the row read before the update.
            return dataTable.Rows[0].
                   GetField<Guid>("ObjectId");
        }

        /// <summary>
        /// Returns true only when the first '(' of the trimmed text closes at its last character,
        /// tracked by a depth counter from left to right. "(a) or (b)" reaches depth 0 at index 2,
        /// before the end, so it gives false. "((a) or (b))" stays above 0 until the final ')', so
        /// it gives true. The unbalanced "((a)" ends at depth 1 and gives false.
        /// </summary>
        private static bool IsWrappedInParentheses(string expression)
        {
            var trimmed = expression.Trim();
            if (!trimmed.StartsWith("(") || !trimmed.EndsWith(")")) return false;
            var depth = 0;
            for (var i = 0; i < trimmed.Length; i++)
            {
                if (trimmed[i] == '(') depth++;
                else if (trimmed[i] == ')') depth--;
                if (depth == 0 && i < trimmed.Length - 1) return false;
            }
            return depth == 0;
        }
    }
}
