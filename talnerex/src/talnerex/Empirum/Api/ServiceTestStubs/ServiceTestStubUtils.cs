/*
 * Fills any object's public instance properties with fixed sample values chosen by type, through
 * reflection, for the stub services' fake records.
 */
using System;
using System.Reflection;

namespace talnerex.Empirum.Api.ServiceTestStubs
{
	static class ServiceTestStubUtils
	{
		/// <summary>
		/// Fuellt alle Properties des Objekts mit Default-Werte des entsprechenden Typen
		/// </summary>
		public static void FillPropertiesWithDefaultValues(object x)
		{
			var properties = x.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);

			foreach (var pi in properties)
			{
				// Property types not matched below are passed null to SetValue.
				var newVal = (object)null;
				if (pi.PropertyType == typeof(string))
				{
					// Strings get their own property name; for example, a property Caption is set
					// to "Caption".
					newVal = pi.Name;
				}
				else if (pi.PropertyType == typeof(Guid))
				{
					newVal = Guid.NewGuid();
				}
				else if (pi.PropertyType == typeof(int))
				{
					newVal = 1;
				}
				else if (pi.PropertyType == typeof(bool))
				{
					newVal = false;
				}
				else if (pi.PropertyType == typeof(DateTime))
				{
					newVal = DateTime.Now;
				}
				else if (pi.PropertyType == typeof(Decimal))
				{
					newVal = 1M;
				}
				else if (pi.PropertyType == typeof(double))
				{
					newVal = 1F;
				}

				// Runs for every public instance property, so each one needs a public setter.
				pi.SetValue(x, newVal, null);
			}
		}
	}
}
