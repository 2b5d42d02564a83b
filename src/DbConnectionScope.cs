/*
 * Base for a disposable connection scope; the explicit Dispose calls DisposeCore with true, so
 * subclasses can tell it apart from a finalizer call.
 */
using System;
using System.Data;

namespace DbIdiom
{
	public abstract class DbConnectionScope : IDisposable
	{
		public abstract void Open();

		public abstract ConnectionState State { get; }

		public abstract void Close();

		#region IDisposable implementations

		protected abstract void DisposeCore(bool suppressFinalize);

		void IDisposable.Dispose()
		{
			this.DisposeCore(true);
		}

		#endregion
	}
}
