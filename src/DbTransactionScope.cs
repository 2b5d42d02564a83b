/*
 * Base for a disposable transaction scope: Complete marks the work as done, and the explicit
 * Dispose calls DisposeCore with true to finish it.
 */
using System;

using DbTransaction = System.Data.Common.DbTransaction;

namespace DbIdiom
{
	public abstract class DbTransactionScope : IDisposable
	{
		public abstract void Complete();

		#region IDisposable implementations

		protected abstract void DisposeCore(bool suppressFinalize);

		void IDisposable.Dispose()
		{
			this.DisposeCore(true);
		}

		#endregion
	}
}
