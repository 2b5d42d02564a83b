using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace DbIdiom
{
	public sealed class DbAsyncResult<T>
	{
		#region Properties

		/// <summary>
		/// Must be set before the wait handle or completion properties are read, or they throw
		/// NullReferenceException.
		/// </summary>
		internal IAsyncResult AsyncResult
		{
			get;
			set;
		}

		public WaitHandle AsyncWaitHandle
		{
			get
			{
				return AsyncResult.AsyncWaitHandle;
			}
		}

		public bool CompletedSynchronously
		{
			get
			{
				return AsyncResult.CompletedSynchronously;
			}
		}

		public bool IsCompleted
		{
			get
			{
				return AsyncResult.IsCompleted;
			}
		}

		internal Action<T> ResultCallback
		{
			get;
			set;
		}

		public T Result
		{
			get
			{
				const int SpinLimit = 50;

				int wait_count = 0;

				// Spins briefly and sleeps 1 ms on every 50th round, or on every round on a single
				// processor, so waiting does not starve the completing thread.
				while (!HasResult_)
				{
					if (1 == Environment.ProcessorCount || 0 == ++wait_count % SpinLimit)
					{
						// Sleep the thread in order for the logical core to execute other running threads.

						Thread.Sleep(1);
					}
					else
					{
						// Perform busy loop for a while in order for the current logical core to hold the context as possible.

						Thread.SpinWait(20);
					}
				}

				// A failed end call or mapper is thrown here, to the reader of Result.
				if (null != Exception_)
				{
					ExceptionDispatchInfo.Throw(Exception_);
				}

				return Result_;
			}
			internal set
			{
				Result_ = value;
				// The flag is set before the callback runs, so a waiting reader is released even
				// if the callback throws.
				HasResult_ = true;

				if (null != ResultCallback)
				{
					ResultCallback(Result_);
				}
			}
		}

		/// <summary>
		/// Sets Result from the completion. If the end call or the mapper in it throws, the wait
		/// ends with that error for the reader of Result, not on the pool thread, and the callback
		/// is not called.
		/// </summary>
		internal void Complete(Func<T> completion)
		{
			T result;

			try
			{
				result = completion();
			}
			catch (Exception exception)
			{
				Exception_ = exception;
				HasResult_ = true;
				return;
			}

			Result = result;
		}

		#endregion

		#region Fields

		/// <summary>
		/// Volatile, so the polling loop sees a write made by the completing thread.
		/// </summary>
		volatile bool HasResult_;

		T Result_;

		Exception Exception_;

		#endregion
	}
}
