using System;
using System.Data;

using DbConnection = System.Data.Common.DbConnection;

namespace DbIdiom
{
	sealed class DbConnectionManager : DbConnectionScope
	{
		#region Constructors and Destructor

		~DbConnectionManager()
		{
			this.DisposeCore(false);
		}

		/// <summary>
		/// The unlink action is run on disposal to reset the connection behavior that the scope
		/// linked.
		/// </summary>
		public DbConnectionManager(DbConnection connection, DbConnectionScopeBehavior behavior, Action unlinkBehavior)
		{
			// Initialize fields

			Connection_ = connection;

			Behavior_ = behavior;

			UnlinkBehavior_ = unlinkBehavior;

			// Open connection

			if (DbConnectionScopeBehavior.StartConnected == behavior)
			{
				this.Open();
			}
		}

		#endregion

		#region DbConnectionScope Overrides

		public override void Open()
		{
			if (ConnectionState.Open != Connection_.State)
			{
				Connection_.Open();
			}
		}

		public override ConnectionState State
		{
			get
			{
				return Connection_.State;
			}
		}

		public DbConnection Connection
		{
			get
			{
				return Connection_;
			}
		}

		public override void Close()
		{
			if (ConnectionState.Closed != Connection_.State)
			{
				Connection_.Close();
			}
		}

		#region IDisposable implementations

		/// <summary>
		/// Unlinks before closing, so later commands no longer follow this scope's behavior.
		/// </summary>
		protected override void DisposeCore(bool suppressFinalize)
		{
			if (false == Disposed_)
			{
				Disposed_ = true;

				// If this IDispose.Dispose method call (not from finalzer),

				// the instance of this class are not subject to clean up by GC.

				if (suppressFinalize)
				{
					GC.SuppressFinalize(this);

					// Unlink the connection behavior; the finalizer leaves it and the connection
					// alone, as another scope may be using them or the connection may be finalized.

					UnlinkBehavior_();

					this.Close();
				}
			}
		}

		#endregion

		#endregion

		#region Fields

		DbConnection Connection_;

		DbConnectionScopeBehavior Behavior_;

		Action UnlinkBehavior_;

		volatile bool Disposed_;

		#endregion
	}
}
