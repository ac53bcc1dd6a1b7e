/*
 * Abstract runner that invokes a delegate, records any exception in Exception instead of
 * rethrowing it, and can report the failure through a subclass's MessageBox. Each RunAction and
 * RunFunction overload follows the same order: Start clears the earlier error and closes Barriers,
 * the delegate runs inside try/catch, and Finish reopens the barriers and shows ErrorCaption when
 * AutomaticError is set and the run failed. Function overloads return default(TResult) when the
 * delegate throws, so callers check Success rather than the result.
 */
namespace ZenraTra.General
{
	using System;

	public abstract class ExceptionWrapperBase
	{
		#region Properties
		public Exception Exception
		{
			get;
			// Only code in the same assembly can set this; during a run it is changed by Start and
			// by the catch blocks.
			internal set;
		}
		public bool Success
		{
			get { return Exception == null; }
		}
		public string ErrorCaption
		{
			get;
			set;
		}
		public bool AutomaticError
		{
			get;
			set;
		}
		public Barrier[] Barriers
		{
			get;
			set;
		}
		protected BarrierGuardList BarrierList
		{
			get;
			set;
		}
		#endregion
		#region Constructors
		public ExceptionWrapperBase(bool bAutomaticError = true, string sCaption = null)
		{
			Exception = null;
			Barriers = null;
			BarrierList = null;
			AutomaticError = bAutomaticError;
			ErrorCaption = (sCaption != null) ? sCaption : "Exception Occurred";
		}

		public ExceptionWrapperBase(Barrier [] abar, bool bAutomaticError = true, 
									string sCaption = null)
			:this(bAutomaticError, sCaption)
		{
			Barriers = abar;
		}
		#endregion

		#region Abstract Method(s)
		/// <summary>
		/// Subclasses decide how a failure is shown; Finish calls this with ErrorCaption after the
		/// barriers have been released.
		/// </summary>
		public abstract void MessageBox(string sCaption);
		#endregion

		#region Algorithm Invocation
		/// <summary>
		/// Without barriers, BarrierList stays null and Finish skips the release. The error of an
		/// earlier run is cleared, so each run reports its own outcome.
		/// </summary>
		protected virtual void Start()
		{
			Exception = null;
			BarrierList = (Barriers != null) ? new BarrierGuardList(Barriers) : null;
		}
		protected virtual void Finish()
		{
			if (BarrierList != null)
			{
				((IDisposable)BarrierList).Dispose();
				BarrierList = null;
			}
			// Reporting comes after the barriers are disposed, so the message display runs outside
			// the guarded section.
			if (AutomaticError && !Success)
				MessageBox(ErrorCaption);
		}

		public void RunAction(Action act)
		{
			Start();
			// Exceptions are captured in Exception rather than rethrown.
			try
			{
				act();
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
		}

		public void RunAction<T1>(Action<T1> act, T1 t1)
		{
			Start();
			try
			{
				act(t1);
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
		}

		public void RunAction<T1,T2>(InOutAction<T1,T2> act, T1 a, out T2 b)
		{
			Start();
			// An out parameter must be assigned on every path, including the one where act throws;
			// on failure b holds this default unless the delegate wrote to it before throwing.
			b = default(T2);
			try
			{
				act(a, out b);
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
		}

		public delegate void InOutAction<T1, T2>(T1 a, out T2 b);

		public TResult RunFunction<TResult>(Func<TResult> fun)
		{
			Start();
			TResult tr = default(TResult);
			try
			{
				tr = fun();
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
			return tr;
		}

		public TResult RunFunction<T1,TResult>(Func<T1, TResult> fun, T1 t1)
		{
			Start();
			TResult tr = default(TResult);
			try
			{
				tr = fun(t1);
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
			return tr;
		}

		public TResult RunFunction<T1,T2,TResult>(Func<T1,T2,TResult> fun, T1 t1, T2 t2)
		{
			Start();
			TResult tr = default(TResult);
			try
			{
				tr = fun(t1, t2);
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
			return tr;
		}

		public delegate TResult InOutFunction<T1,T2,TResult>(T1 a, out T2 b);

		public TResult RunFunction<T1,T2,TResult>(InOutFunction<T1,T2,TResult> fun, T1 t1, out T2 t2)
		{
			t2 = default(T2);
			Start();
			TResult tr = default(TResult);
			try
			{
				tr = fun(t1, out t2);
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
			return tr;
		}

		public delegate TResult InInOutFunction<T1, T2, T3, TResult>(T1 a, T2 b, out T3 c);
		public TResult RunFunction<T1,T2,T3,TResult>(InInOutFunction<T1,T2,T3,TResult> fun, T1 t1, 
													 T2 t2, out T3 t3)
		{
			t3 = default(T3);
			Start();
			TResult tr = default(TResult);
			try
			{
				tr = fun(t1, t2, out t3);
			}
			catch (Exception ex)
			{
				Exception = ex;
			}
			Finish();
			return tr;
		}
		public string ExceptionMessage
		{
			get
			{
				// Returns an empty string after a successful run, never null.
				return (Exception != null)
						? FormatableException.ExtractMessages(Exception)
						: string.Empty;
			}
		}
		#endregion
	}

}
