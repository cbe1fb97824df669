namespace talnerex.Portal.UI.Components.ServiceList
{
	using Valnonex.ServiceCatalog.Contracts.DataContracts;
	using talnerex.Portal.Common.DataContracts;

	/// <summary>
	/// The implementation of the adjustment order services list view
	/// </summary>
	public class AdjustmentOrderServicesList : OrderServicesList
	{
		#region Properties

		/// <summary>
		/// Gets the order type.
		/// </summary>
		/// <value>The type of the order.</value>
		public override SelfServiceOrderType OrderType => SelfServiceOrderType.Rebook;

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="AdjustmentOrderServicesList"/> class.
		/// </summary>
		public AdjustmentOrderServicesList()
		{
			// Adjustment orders run as a rebook process and report the rebook order type, but
			// never show additional forms.
			_isRebookProcess = true;
			_showAdditionalForms = false;
		}
		#endregion Constructors
	}
}
