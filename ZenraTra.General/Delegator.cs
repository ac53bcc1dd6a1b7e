/*
 * Runs a caller's delegate of zero to three arguments while a BarrierGuardList holds the given
 * barriers closed, and returns any exception the delegate threw instead of letting it escape; a
 * null result means success. The Actor classes store a delegate and a barrier array once so that
 * Run can be called again with new arguments, each forwarding to the matching PerformAction
 * overload. ExtractMessages joins an exception chain into one line for reporting.
 */
using System;

namespace ZenraTra.General
{
	/// <summary>
	/// This class provides a standardized error handling 
	/// with delegations in 1 or more parameters
	/// </summary>
	public class Delegator
	{
		public delegate void GenericAction0();
		public delegate void GenericAction1<T>(T t);
		public delegate void GenericAction2<T,U>(T t, U u);
		public delegate void GenericAction3<T,U,V>(T t, U u, V v);

		/// <summary>
		/// Recurses down InnerException, putting each inner message in parentheses after its outer
		/// one: outer "A" with inner "B" whose inner is "C" gives "A (B (C))".
		/// </summary>
		static public string ExtractMessages(Exception ex)
		{
			string sinner = "";
			if (ex.InnerException != null)
				sinner = string.Format(" ({0})", ExtractMessages(ex.InnerException));
			return string.Format("{0}{1}", ex.Message, sinner);
		}

		public class Actor0
		{
			private GenericAction0 act0;
			/// <summary>
			/// Defaults to an empty array, so an actor built with the single-argument constructor
			/// takes no barriers and BarrierGuardList acquires nothing.
			/// </summary>
			private Barrier[] abar = new Barrier[0];

			public Actor0(GenericAction0 act0)
			{
				this.act0 = act0;
			}
			public Actor0(Barrier[] abar, GenericAction0 act0)
			{
				this.abar = abar;
				this.act0 = act0;
			}
			public Exception Run()
			{
				return PerformAction0(abar, act0);
			}
		}
		public class Actor1<T>
		{
			private GenericAction1<T> actt;
			private Barrier[] abar = new Barrier[0];

			public Actor1(GenericAction1<T> actt)
			{
				this.actt = actt;
			}
			public Actor1(Barrier[] abar, GenericAction1<T> actt)
			{
				this.abar = abar;
				this.actt = actt;
			}
			public Exception Run(T t)
			{
				return PerformAction1(abar, actt, t);
			}
		}
		public class Actor2<T, U>
		{
			private GenericAction2<T,U> actt;
			private Barrier[] abar = new Barrier[0];

			public Actor2(GenericAction2<T,U> actt)
			{
				this.actt = actt;
			}
			public Actor2(Barrier[] abar, GenericAction2<T, U> actt)
			{
				this.abar = abar;
				this.actt = actt;
			}
			public Exception Run(T t, U u)
			{
				return PerformAction2(abar, actt, t, u);
			}
		}
		public class Actor3<T, U, V>
		{
			private GenericAction3<T, U, V> actt;
			private Barrier[] abar = new Barrier[0];

			public Actor3(GenericAction3<T, U, V> actt)
			{
				this.actt = actt;
			}
			public Actor3(Barrier[] abar, GenericAction3<T, U, V> actt)
			{
				this.abar = abar;
				this.actt = actt;
			}
			public Exception Run(T t, U u, V v)
			{
				return PerformAction3(abar, actt, t, u, v);
			}
		}

		#region Perform Invoke with 0 to 3 parameters

		static public Exception PerformAction0(GenericAction0 act0)
		{
			return PerformAction0(new Barrier[0], act0);
		}
		/// <summary>
		/// The guard closes the barriers with Allow(false) in array order when it is built, and
		/// reopens them in reverse order when the using block ends. That happens after the catch,
		/// so the barriers are released whether or not the delegate threw.
		/// </summary>
		static public Exception PerformAction0(Barrier[] abar, GenericAction0 act0)
		{
			Exception ex = null;
			// An exception raised while acquiring the barriers happens outside the try, so it
			// reaches the caller rather than being returned.
			using (BarrierGuardList bl = new BarrierGuardList(abar))
			{
				try
				{
					act0();
				}
				catch (Exception exin)
				{
					ex = exin;
				}
			}
			return ex;
		}
		/// <summary>
		/// Like each overload without a barrier array, this passes an empty array, so no barrier is
		/// touched.
		/// </summary>
		static public Exception PerformAction1<T>(GenericAction1<T> actt, T t)
		{
			return PerformAction1<T>(new Barrier[0], actt, t);
		}
		static public Exception PerformAction1<T>(Barrier[] abar, GenericAction1<T> actt, T t)
		{
			Exception ex = null;
			using (BarrierGuardList bl = new BarrierGuardList(abar))
			{
				try
				{
					actt(t);
				}
				catch (Exception exin)
				{
					ex = exin;
				}
			}
			return ex;
		}
		static public Exception PerformAction2<T,U>(GenericAction2<T,U> acttu, T t, U u)
		{
			return PerformAction2<T,U>(new Barrier[0], acttu, t, u);
		}
		static public Exception PerformAction2<T, U>(Barrier[] abar, GenericAction2<T, U> acttu, T t, U u)
		{
			Exception ex = null;
			using (BarrierGuardList bl = new BarrierGuardList(abar))
			{
				try
				{
					acttu(t, u);
				}
				catch (Exception exin)
				{
					ex = exin;
				}
			}
			return ex;
		}
		static public Exception PerformAction3<T,U,V>(GenericAction3<T,U,V> acttuv, T t, U u, V v)
		{
			return PerformAction3<T, U, V>(new Barrier[0], acttuv, t, u, v);
		}
		static public Exception PerformAction3<T, U, V>(Barrier[] abar, GenericAction3<T, U, V> acttuv, T t, U u, V v)
		{
			Exception ex = null;
			using (BarrierGuardList bl = new BarrierGuardList(abar))
			{
				try
				{
					acttuv(t, u, v);
				}
				catch (Exception exin)
				{
					ex = exin;
				}
			}
			return ex;
		}
		#endregion
	}

}
