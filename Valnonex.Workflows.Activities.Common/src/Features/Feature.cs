using System;
using System.Activities.Presentation;

namespace Valnonex.Workflows.Activities.Common.Features
{
	/// <summary>
	/// Adds behavior to an activity design surface
	/// </summary>
	public abstract class Feature
	{
		/// <summary>
		/// Initializes the feature
		/// </summary>
		protected abstract void InitializeInternal();

		/// <summary>
		/// Gets the designer editing context
		/// </summary>
		protected EditingContext EditingContext
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the type instances of which this feature can work for
		/// </summary>
		protected Type TargetType
		{
			get;
			private set;
		}

		/// <summary>
		/// Initializes the feature
		/// </summary>
		/// <param name="editingContext">Designer editing context</param>
		/// <param name="targetType">Target instance type</param>
		public void Initialize(EditingContext editingContext, Type targetType)
		{
			// Both arguments are checked before anything is assigned, so a failed call leaves the
			// earlier state unchanged.
			if (editingContext == null)
			{
				throw new ArgumentNullException("editingContext");
			}

			if (targetType == null)
			{
				throw new ArgumentNullException("targetType");
			}

			EditingContext = editingContext;
			TargetType = targetType;

			// Runs last, so overrides can rely on EditingContext and TargetType being set.
			InitializeInternal();
		}
	}
}
