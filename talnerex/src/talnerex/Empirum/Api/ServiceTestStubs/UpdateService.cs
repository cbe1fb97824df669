/*
 * Stub update service that returns the same three-byte contents for every request and ignores the
 * request's fields.
 */
using Valnonex.Empirum.Api.Service.Core;
using talnerex.Empirum.Api.Service.Core;

namespace talnerex.Empirum.Api.ServiceTestStubs
{
	public class UpdateService : IUpdateService
	{
		#region IUpdateService Members

		public UpdateServiceInstallDetailsResponse GetUpdateInstallationDetails(UpdateServiceInstallDetailsRequest Request)
		{
			return new UpdateServiceInstallDetailsResponse()
			{
				DetailsFileContents = new byte[] { 0x01, 0x10, 0x20 }
			};
		}
		#endregion
	}
}
