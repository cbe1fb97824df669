using System;
using System.Activities.Presentation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Valnonex.Workflows.Activities.Common.Features
{
	/// <summary>
	/// Maintains activity features
	/// </summary>
	public static class FeatureManager
	{
		/// <summary>
		/// Registered features collection
		/// </summary>
		private static readonly Dictionary<Type, List<Feature>> _registeredFeatures = new Dictionary<Type, List<Feature>>();

		/// <summary>
		/// Initializes feature for type
		/// </summary>
		/// <param name="targetType">Feature target type</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="targetType"/> is <c>null</c>
		/// </exception>
		public static void RegisterTypeFeatures(Type targetType)
		{
			if (targetType == null)
			{
				throw new ArgumentNullException("targetType");
			}

			// TypeDescriptor is used so attributes added at runtime through type descriptor
			// providers are seen too.
			var featureAttributes = TypeDescriptor.GetAttributes(targetType).OfType<FeatureAttribute>();
			if (featureAttributes.Count() > 0)
			{
				// Re-registering a type replaces its earlier feature instances with new ones.
				_registeredFeatures[targetType] = featureAttributes.Select(x => (Activator.CreateInstance(x.FeatureType) as Feature)).ToList();
			}
		}

		/// <summary>
		/// Initializes registered features with the provided editing context
		/// </summary>
		/// <param name="editingContext">Design view editing context</param>
		/// <exception cref="ArgumentNullException">
		/// Thrown when <paramref name="editingContext"/> is <c>null</c>
		/// </exception>
		public static void InitializeRegisteredFeatures(EditingContext editingContext)
		{
			if (editingContext == null)
			{
				throw new ArgumentNullException("editingContext");
			}

			foreach (var typeFeatures in _registeredFeatures)
			{
				// Every registered feature is initialized again with each call, using its own
				// target type.
				typeFeatures.Value.ForEach(x => x.Initialize(editingContext, typeFeatures.Key));
			}
		}
	}
}
