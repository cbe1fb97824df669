using System;

namespace Valnonex.Workflows.Activities.Common.Features
{
	/// <summary>
	/// Specifies a feature for type
	/// </summary>
	/// <remarks>
	/// The specified feature class must derive <see cref="Feature"/>
	/// </remarks>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class FeatureAttribute : Attribute
	{
		/// <summary>
		/// Gets the feature type
		/// </summary>
		public Type FeatureType
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes a new FeatureAttribute instance
		/// </summary>
		/// <param name="featureType">Feature type</param>
		public FeatureAttribute(Type featureType)
		{
			if (featureType == null)
			{
				throw new ArgumentNullException("featureType");
			}

			// Feature itself is rejected too, because IsSubclassOf excludes the type itself.
			if (!featureType.IsSubclassOf(typeof(Feature)))
			{
				throw new ArgumentException("Invalid feature type.", "featureType");
			}

			FeatureType = featureType;
		}
	}
}
