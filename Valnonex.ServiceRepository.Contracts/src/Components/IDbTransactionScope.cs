/*
 * Disposable transaction scope with a Complete call, obtained from
 * IDbProvider.GetTransactionScope.
 */
using System;

namespace Valnonex.ServiceRepository.Contracts.Components
{
	public interface IDbTransactionScope : IDisposable
	{
		void Complete();
	}
}
