/*
 * Holds one link in a chain of extensions hung off a FragmentRequestBase, which calls the head's
 * hooks while preparing, building and finalizing a load. Each hook by default forwards to the next
 * extension, so the whole chain runs in turn. The container's AddExtension sets Container and then
 * makes the extension the head or appends it here.
 */
using talnerex.SPS.DataLayer.Persistence;
using talnerex.SPS.DataLayer.Persistence.Connector;
using talnerex.SPS.DataLayer.Security;

namespace talnerex.SPS.DataLayer
{
	/// <summary>
	/// Base-Class for FragmentRequestsExtensions
	/// </summary>
	public abstract class FragmentRequestExtension
	{
		private FragmentRequestBase _container;
		private FragmentRequestExtension _subExtension;

		/// <summary>
		/// Recurses to the tail, so extensions run in the order they were added.
		/// </summary>
		internal void AddSubExtension(FragmentRequestExtension subExtension)
		{
			if (_subExtension == null)
				_subExtension = subExtension;
			else
				_subExtension.AddSubExtension(subExtension);
		}

		internal virtual FragmentRequestBase Container
		{
			get
			{
				return _container;
			}
			set
			{
				_container = value;
			}
		}

		internal virtual bool BuildsAdditionalFragments
		{
			get
			{
				return true;
			}
		}

		internal virtual FragmentRequestBase AdditionalFragment
		{
			get
			{
				return null;
			}
		}

		internal FragmentRequestExtension SubExtension
		{
			get
			{
				return _subExtension;
			}
		}

		/// <summary>
		/// Reads through the container, so Container must be set before this is used.
		/// </summary>
		internal IsSecured IsSecured
		{
			get
			{
				return _container.IsSecured;
			}
		}

		/// <summary>
		/// An override that skips the base call stops every later extension from running this step.
		/// </summary>
		internal virtual void AddAdditionalPropertiesToExpressionQuery(ExpressionQuery fragmentExpressionQuery)
		{
			if (_subExtension != null)
				_subExtension.AddAdditionalPropertiesToExpressionQuery(fragmentExpressionQuery);
		}

		internal virtual void BuildAdditionalFragments(ISelectQueryBuilder selectCommandBuilder, CreateSqlQueryParameters createQueryParameters)
		{
			if (_subExtension != null)
				_subExtension.BuildAdditionalFragments(selectCommandBuilder, createQueryParameters);
		}

		internal virtual void PrepareBuildCommand()
		{
			if (_subExtension != null)
				_subExtension.PrepareBuildCommand();
		}

		internal virtual void FinalizeLoad()
		{
			if (_subExtension != null)
				_subExtension.FinalizeLoad();
		}
	}
}
