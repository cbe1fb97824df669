/*
 * Serializable state shared by the rebook wizard pages: the selected and additional bookings, the
 * original and new cost center and consumer, and two approval flags. FirstPage fills the IDs,
 * while FinishPage sets the flags and reads everything in OnComplete. GetAllBookingsID merges the
 * booking lists, and FillBookingsServiceNameFromRelation turns relations from the rebook check
 * into service names for messages.
 */
using System;
using System.Collections.Generic;

namespace talnerex.Portal.WebUI.Wizards.RebookServices
{
	[Serializable]
	public class RebookServicesInfo
	{
		/// <summary>
		/// Both approval flags start as true until FinishPage.CollectPageData overwrites them.
		/// </summary>
		public bool ApproveUninstallBookings = true;

		public bool ApproveInstallBookings = true;

		/// <summary>
		/// Выбранные бронирования
		/// </summary>
		public List<Guid> BookingsObjectID = new List<Guid>();
		
		/// <summary>
		/// Связанные бронирования указанные пользователем 
		/// </summary>
		public List<Guid> AdditionalBookingsToRebook = new List<Guid>();

		/// <summary>
		/// Новый Cost Center
		/// </summary>
		public Guid NewCostCenterID;

		/// <summary>
		/// Новый Consumer
		/// </summary>
		public Guid NewConsumerID;

		public Guid OriginalCostCenterID;

		public Guid OriginalConsumerID;

		public Guid[] GetAllBookingsID()
		{
			var result = new List<Guid>();
			
			// If BookingsObjectID is null, the result is empty even when additional bookings
			// exist.
			if (BookingsObjectID != null)
			{
				result.AddRange(BookingsObjectID);
				
				// Additional bookings follow the selected ones and skip IDs already present, so
				// order is kept and no ID appears twice.
				foreach (Guid bookingObjectId in AdditionalBookingsToRebook)
				{
					if (!result.Contains(bookingObjectId))
					{
						result.Add(bookingObjectId);
					}
				}
			}

			return result.ToArray();
		}

		public void FillBookingsServiceNameFromRelation(Dictionary<Guid, List<Guid>> relation,
			Dictionary<Guid, string> bookingsServiceName, out List<string> serviceNames, out List<string> relatedServiceNames)
		{
			serviceNames = new List<string>();
			
			relatedServiceNames = new List<string>();

			// Both output lists are always created, so callers get empty lists when either
			// dictionary is null. IDs missing from bookingsServiceName are skipped, and repeated
			// related names are kept.
			if (relation != null && bookingsServiceName != null)
			{
				foreach (var pair in relation)
				{
					if (bookingsServiceName.ContainsKey(pair.Key))
					{
						serviceNames.Add(bookingsServiceName[pair.Key]);
					}
					if(pair.Value != null)
					{
						foreach (Guid relatedService in pair.Value)
						{
							if (bookingsServiceName.ContainsKey(relatedService))
							{
								relatedServiceNames.Add(bookingsServiceName[relatedService]);
							}
						}
					}
				}
			}
		}
	}
}
