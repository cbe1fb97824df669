/*
 * Builds query text from a template by replacing each "@name" token that sits outside
 * single-quoted literals with a literal form of that parameter's value. GenerateExpression turns
 * every parameter of Expression into a serialized string keyed by lowercase name.
 * GetParameterMatches then finds the tokens, and Replace splices the values in.
 * GenerateSourceColumns instead reads runtime values for ExpressionParameters and renders them as
 * "value AS name" columns. Each constructor sets just one of Expression or ExpressionParameters;
 * Generate reads only Expression and GenerateSourceColumns reads only ExpressionParameters.
 */
using System;
using System.Activities;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valnonex.Workflows.Activities.Common.Data
{
    public class AsqlExpressionBuilder
	{
		public ObjectExpression Expression { get; private set; }
		public IList<ObjectExpressionParameter> ExpressionParameters { get; private set; }
		public string ErrorMessage { get; protected set; }
		public string WarningMessage { get; protected set; }

		private static readonly Regex _parametersRegExpression = new Regex("@(?<Parameter>\\w+)", RegexOptions.Compiled);

		public AsqlExpressionBuilder(ObjectExpression expression)
		{
			Expression = expression;
		}

		public AsqlExpressionBuilder(IList<ObjectExpressionParameter> expressionParameters)
		{
			ExpressionParameters = expressionParameters;
		}

		protected string GenerateExpression(ActivityContext context, IDictionary<string, InArgument> internalArgs, string paramValuesKeyPrefix = null)
		{
			var evaluatedParameters = new Dictionary<string, string>();

			foreach (ObjectExpressionParameter currentParameter in Expression.Parameters)
			{
				object param = null;
				string paramKeyName;

				if (string.IsNullOrEmpty(paramValuesKeyPrefix))
				{
					paramKeyName = currentParameter.Name.ToLower();
				}
				else
				{
					// Replace removes the prefix wherever it occurs in the name. With prefix "p_",
					// parameter "p_Id" is keyed "id", so the template must write it as "@Id" to be
					// found.
					paramKeyName = currentParameter.Name.Replace(paramValuesKeyPrefix, string.Empty).ToLower();
				}

				// Parameter names are compared without case, so a repeated name is evaluated only
				// once.
				if (evaluatedParameters.ContainsKey(paramKeyName))
				{
					continue;
				}

				// Generate rejects a null internalArgs, so only derived classes reach this branch.
				// It builds a value from VariableType instead of reading one at runtime.
				if (internalArgs == null)
				{

					if (currentParameter.VariableType == typeof(string))
					{
						param = "";
					}
					else
					{
						// EvaluateCollectionItem returns an item type only for IEnumerable<T> of a
						// registered base type; otherwise param stays null and the Activator
						// branch runs.
						if (currentParameter.VariableType.IsArray || currentParameter.VariableType.IsClass || currentParameter.VariableType.IsInterface)
						{
							Type itemType = DataTypeManager.Instance.EvaluateCollectionItem(currentParameter.VariableType);

							if (itemType != null)
							{
								// An array of two items serializes to a two-item list, e.g. "0,0"
								// for int.
								param = Array.CreateInstance(itemType, 2 /*length*/);
							}
						}

						if (param == null)
						{
							// Types with no parameterless constructor throw here.
							param = Activator.CreateInstance(currentParameter.VariableType);
						}
					}
				}
				else
				{
					// The argument is looked up by ParametersPrefix plus the original name, not by
					// the lowercased, prefix-stripped key.
					string parameterKey = Expression.ParametersPrefix + currentParameter.Name;
					InArgument internalArgument;
					if (internalArgs.TryGetValue(parameterKey, out internalArgument))
					{
						param = internalArgument.Get(context);
					}
					else
					{
						throw new InvalidOperationException(string.Format("Failed to evaluate Expression parameter '{0}' runtime value. Input Argument is missing", currentParameter.Name));
					}
				}

				// Cannot add a duplicate key, because repeated names were skipped above.
				evaluatedParameters.Add(paramKeyName, SerializeParameterValue(param));
			}

			// Checked after the loop, so a missing input argument still throws even when the
			// template is empty.
			if (string.IsNullOrEmpty(Expression.ExpressionTemplate))
			{
				return string.Empty;
			}

			List<Match> matches = GetParameterMatches(Expression.ExpressionTemplate);
			return Replace(Expression.ExpressionTemplate, matches, evaluatedParameters);
		}

		protected string GenerateSourceColumnsInternal(ActivityContext context, IDictionary<string, InArgument> internalArgs, string paramValuesKeyPrefix = null)
		{
			// Keys are the parameter names as given, and they are written unquoted as column
			// aliases.
			IDictionary<string, object> updateColumns = GetUpdateColumns(context, internalArgs, paramValuesKeyPrefix);

			// Each value is rendered as a literal aliased by its parameter name, e.g. "'a' AS
			// Name, 1 AS Qty".
			return string.Join(", ", updateColumns.Select(item => string.Format("{0} AS {1}", SerializeParameterPrimitiveValue(item.Value), item.Key)));
		}

		/// <summary>
		/// Collections become comma-joined item literals; for example, List&lt;int&gt; {1, 2} gives
		/// "1,2" and a string[] {"a"} gives "'a'". An empty string collection gives "", because
		/// string is not a value type.
		/// </summary>
		private string SerializeParameterValue(object param)
		{
			if (param == null)
			{
				return "''";
			}

			Type itemType = DataTypeManager.Instance.EvaluateCollectionItem(param.GetType());
			if (itemType != null)
			{
				string result = string.Empty;

				foreach (object p in param as System.Collections.IEnumerable)
				{
					if (result.Length != 0) result += ",";
					result += SerializeParameterPrimitiveValue(p);
				}

				// An empty value-type collection becomes a single default item, so a list such as
				// "IN ()" is never left empty.
				if (string.IsNullOrEmpty(result) && itemType.IsValueType)
				{
					result = SerializeParameterPrimitiveValue(Activator.CreateInstance(itemType));
				}

				return result;
			}

			return SerializeParameterPrimitiveValue(param);
		}

		/// <summary>
		/// Picks the literal form by runtime type; any unlisted type, such as int or long, uses its
		/// own ToString.
		/// </summary>
		private string SerializeParameterPrimitiveValue(object param)
		{
			if (param == null) return "''";
			else if (param is string)
			{
				// Single quotes are doubled, so a value cannot end the string literal.
				return "'" + ((string)param).Replace("'", "''") + "'";
			}
			else if (param is Guid)
			{
				return "'" + param + "'";
			}
			else if (param is bool)
			{
				return (bool)param ? "1" : "0";
			}
			else if (param is DateTime)
			{
				// Dates are wrapped in '#', e.g. #2020-01-31 13:05:00#.
				return ((DateTime)param).ToString("#yyyy-MM-dd HH:mm:ss#");
			}
			else if (param is decimal)
			{
				// Invariant culture keeps '.' as the decimal separator whatever the thread culture
				// is, so 1.50m gives "1.50".
				return ((decimal)param).ToString("G", CultureInfo.InvariantCulture);
			}
			else if (param is double || param is float)
			{
				return ((IFormattable)param).ToString(null, CultureInfo.InvariantCulture);
			}
			else return param.ToString();
		}

		/// <summary>
		/// Entry point for the runtime path; both null checks mean values always come from the
		/// workflow context here.
		/// </summary>
		public string Generate(ActivityContext context, IDictionary<string, InArgument> internalArgs, string paramValuesKeyPrefix = null)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (internalArgs == null) throw new ArgumentNullException("internalArgs");
			return GenerateExpression(context, internalArgs, paramValuesKeyPrefix);
		}

		public string GenerateSourceColumns(ActivityContext context, IDictionary<string, InArgument> internalArgs, string paramValuesKeyPrefix = null)
		{
			if (context == null) throw new ArgumentNullException("context");
			if (internalArgs == null) throw new ArgumentNullException("internalArgs");
			return GenerateSourceColumnsInternal(context, internalArgs, paramValuesKeyPrefix);
		}

		protected List<string> ParseParameters()
		{
			var parsedParameters = new List<string>();

			if (Expression == null || string.IsNullOrEmpty(Expression.ExpressionTemplate))
			{
				return parsedParameters;
			}

			List<System.Text.RegularExpressions.Match> paramMatches = GetParameterMatches(Expression.ExpressionTemplate);

			foreach (System.Text.RegularExpressions.Match currentMatch in paramMatches)
			{
				string paramKeyName = currentMatch.Groups[1].Value;
				if (!parsedParameters.Contains(paramKeyName))
				{
					parsedParameters.Add(paramKeyName);
				}
			}

			return parsedParameters;
		}

		private static string Replace(string expression, List<System.Text.RegularExpressions.Match> matches, Dictionary<string, string> arguments)
		{
			var result = expression;

			// Replaces from the last match to the first, so the indexes of earlier matches stay
			// valid.
			for (int i = matches.Count - 1; i >= 0; i--)
			{
				System.Text.RegularExpressions.Match currentMatch = matches[i];
				// A template parameter with no evaluated value throws KeyNotFoundException.
				result = string.Format("{0}{1}{2}", result.Substring(0, currentMatch.Index), arguments[currentMatch.Groups[1].Value.ToLower()], result.Substring(currentMatch.Index + currentMatch.Value.Length));
			}

			return result;
		}

		private static List<System.Text.RegularExpressions.Match> GetParameterMatches(string expression)
		{
			List<System.Text.RegularExpressions.Match> results = new List<System.Text.RegularExpressions.Match>();

			if (string.IsNullOrEmpty(expression)) return results;

			foreach (System.Text.RegularExpressions.Match currentMatch in _parametersRegExpression.Matches(expression))
			{
				if (currentMatch.Success)
				{
					// An odd number of quotes before the match means it is inside a string
					// literal, so it is skipped.
					bool isMatchOutsideOfQuotation = (expression.Substring(0, currentMatch.Index).Count(c => c == '\'') % 2) == 0;
					if (isMatchOutsideOfQuotation)
					{
						results.Add(currentMatch);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// A null prefix concatenates as empty. A repeated parameter name makes Dictionary.Add
		/// throw ArgumentException.
		/// </summary>
		private IDictionary<string, object> GetUpdateColumns(ActivityContext context, IDictionary<string, InArgument> internalArgs, string paramValuesKeyPrefix = null)
		{
			Dictionary<string, object> updateColumns = new Dictionary<string, object>();

			foreach (ObjectExpressionParameter currentParameter in ExpressionParameters)
			{
				// Each parameter must have an argument keyed by prefix plus name; a missing one
				// throws KeyNotFoundException.
				InArgument runtimeValue = internalArgs[paramValuesKeyPrefix + currentParameter.Name];
				updateColumns.Add(currentParameter.Name, runtimeValue.Get(context));
			}

			return updateColumns;
		}
	}
}
