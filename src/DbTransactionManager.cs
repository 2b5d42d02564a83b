using System;
using System.Data.Common;

using DbTransactionNativeType = System.Data.Common.DbTransaction;

namespace DbIdiom
{
	sealed class DbTransactionManager : DbTransactionScope
	{
		#region Constructors and Destructor

		~DbTransactionManager()
		{
			this.DisposeCore(false);
		}

		public DbTransactionManager(DbTransactionNativeType transaction, Action unlinkTransaction)
		{
			// Initialize fields

			Transaction_ = transaction;

			UnlinkTransaction_ = unlinkTransaction;
		}

		#endregion

		#region DbTransactionScope

		/// <summary>
		/// Only marks the transaction for commit; the commit itself happens on disposal.
		/// </summary>
		public override void Complete()
		{
			CanCommit_ = true;
		}

		#region IDisposable implementations

		/// <summary>
		/// Unlinks first, so later commands no longer enlist in a transaction that is ending.
		/// </summary>
		void CommitOrRollbackTransaction()
		{
			// Unlink the transaction

			UnlinkTransaction_();

			if (CanCommit_)
			{
				Transaction_.Commit();
			}
			else
			{
				Transaction_.Rollback();
			}
		}

		protected override void DisposeCore(bool suppressFinalize)
		{
			if (false == Disposed_)
			{
				Disposed_ = true;

				// If this IDispose.Dispose method call (not from finalizer),

				// the instance of this class are not subject to clean up by GC.

				if (suppressFinalize)
				{
					GC.SuppressFinalize(this);

					// Commit or Rollback the transaction, then release it; the finalizer leaves
					// them to the connection, which may be in use or finalized.

					CommitOrRollbackTransaction();

					Transaction_.Dispose();
				}
			}
		}

		#endregion

		#endregion

		#region Fields

		DbTransactionNativeType Transaction_;

		bool CanCommit_;

		Action UnlinkTransaction_;

		volatile bool Disposed_;

		#endregion
	}
}
