using System;
using System.Collections.Generic;

namespace ZenraTra.General
{
	/// <summary>
	/// This class defines an boolean barrier to execute threads
	/// safely so that a windows message cannot interrupt them
	/// at critical points. One puts calls to the Allow(false)
	/// method as appropriate during a critical section and
	/// Allow(true) around the various boundaries and then lastly
	/// checks the call to "Allowed".
	/// 
	/// If you don't want the hassle of having to do a maunal
	/// Allow(true) then consider using a BarrierGuard, C#'s
	/// using feature and a "scoping block". Just get a
	/// BarrierGuard and invoke Allow(false) on it and scope
	/// the critical section with a using block.
	/// </summary>
	public class Barrier
	{
		#region private as
		/// <summary>
		/// A nesting count; zero means access is allowed. Each Allow(false) adds one and each
		/// Allow(true) removes one.
		/// </summary>
		private int cBlock;
		#endregion
		#region constructors
		/// <summary>
		/// Default constructor for a barrier that allows access
		/// automatically.
		/// </summary>
		public Barrier()
		{
		}

		/// <summary>
		/// Construct a barrier that may block access immediately
		/// in order to perform an initialization procedure.
		/// </summary>
		/// <param name="iInitialCount">Set to 0 to not block, and 1
		/// or greater to place in blocked condition.</param>
		public Barrier(int iInitialCount)
		{
			cBlock = iInitialCount;
		}
		#endregion

		/// <summary>
		/// Call Allow to inform the system of critical section boundaries. Set b to false
		/// to close off access (the critical section), otherwise, set it to true.
		/// </summary>
		/// <param name="b">True to allow, false to block</param>
		virtual public void Allow(bool b)
		{
			cBlock += b ? -1 : +1;
			// Extra Allow(true) calls clamp at zero, so they cannot store credit against later
			// blocks.
			if (cBlock < 0)
				cBlock = 0;
		}

		/// <summary>
		/// Determine if the barrier allows access
		/// </summary>
		public bool Allowed
		{
			get { return cBlock == 0; }
		}

		/// <summary>
		/// Determine if the barrier forbids any access.
		/// </summary>
		public bool Forbidden
		{
			get { return !Allowed; }
		}

		/// <summary>
		/// Reset the barrier so that it is open for access.
		/// </summary>
		/// <returns>Previous count of open-closes before.</returns>
		virtual public int Reset()
		{
			int cb = cBlock;
			cBlock = 0;
			return cb;
		}

		/// <summary>
		/// Return a count of the open-closes.
		/// </summary>
		/// <returns></returns>
		public int Count()
		{
			return cBlock;
		}

		/// <summary>
		/// Checks to see if all the given barriers are allowed to permit access.
		/// </summary>
		/// <param name="abar">Array of barriers</param>
		/// <returns>True if all allow access</returns>
		static public bool AllAllowed(params Barrier[] abar)
		{
			// An empty array counts as all allowed; a null element throws.
			foreach(Barrier bar in abar)
			{
				if(!bar.Allowed)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Check to see if any of the barriers forbid access.
		/// </summary>
		/// <param name="abar">Barriers to check</param>
		/// <returns>True if any are forbidding.</returns>
		static public bool AnyForbidden(params Barrier[] abar)
		{
			return !AllAllowed(abar);
		}
	}

	/// <summary>
	/// This class provides a barrier which observes where it is invoked
	/// only for Allow() boundaries. It allows the user to begin and end
	/// a critical section with delegates that are provided.
	/// </summary>
	public class BracketBarrier : Barrier
	{
		#region Associated Events
		public delegate void DlgBegin();
		public delegate void DlgEnd();
		#endregion
		#region private as
		/// <summary>
		/// The delegate to invoke at the start of the critical section
		/// </summary>
		protected DlgBegin dbu;
		/// <summary>
		/// The delegate to invoke at the end of the critical section
		/// </summary>
		protected DlgEnd deu;
		#endregion
		#region Constructors
		/// <summary>
		/// Construct a bracket barrier which calls the two provided functions when the critical
		/// section is entered or exited.
		/// </summary>
		/// <param name="dbu">Delegate to perform at the start</param>
		/// <param name="deu">Delegate to perform at the end</param>
		public BracketBarrier(DlgBegin dbu, DlgEnd deu)
		{
			this.dbu = dbu;
			this.deu = deu;
		}
		public BracketBarrier() { }
		#endregion

		/// <summary>
		/// Allow execution within the barrier. Monitor for changes from or to
		/// zero and invoke appropriate events, Begin and End.
		/// </summary>
		/// <param name="b">True to allow, False to disallow</param>
		public override void Allow(bool b)
		{
			int cbPrev = Count();
			base.Allow(b);
			int cbNext = Count();

			// Begin fires only on the 0 to 1 transition and End only on the 1 to 0 transition, so
			// nested blocks do not fire again. A barrier that starts above 1 never fires Begin.
			if (cbPrev == 0 && cbNext == 1)
			{
				if (dbu != null)
					dbu();
			}
			else if (cbPrev == 1 && cbNext == 0)
			{
				if (deu != null)
					deu();
			}
			// else a nested count.
		}
		/// <summary>
		/// Reset all the way back to zero.
		/// </summary>
		/// <returns>cb If non-zero, invoke End event.</returns>
		public override int Reset()
		{
			int cb = base.Reset();
			// End fires once if any blocks were outstanding, however deep the nesting was.
			if (cb > 0 && deu != null)
				deu();
			return cb;
		}
	}

	/// <summary>
	/// BarrierGuard is a class which implements the IDisposible interface so that it can
	/// be used with a C# using construct. When a using block is established with a local
	/// variable, the block automatically invokes the IDisposable.Dispose method at the end
	/// of the block. The BarrierGuard constructor does the initial Allow(false) call to block
	/// access to threads, and the Dispose call does the Allow(true) call to allow access.
	/// </summary>
	public class BarrierGuard : IDisposable
	{
		private Barrier
			bar;
		/// <summary>
		/// Constructor which uses the barrier provided and blocks access to threads
		/// immediately by calling Allow(false).
		/// </summary>
		/// <param name="bar">Barrier to create a guard for</param>
		public BarrierGuard(Barrier bar)
		{
			this.bar = bar;
			this.bar.Allow(false);
		}

		#region IDisposable Members

		/// <summary>
		/// Dispose method which allows the barrier protected by this scoping device
		/// to be allowed access again.
		/// </summary>
		public void Dispose()
		{
			// Clearing the reference makes a second Dispose a no-op, so the barrier is released
			// only once.
			if (bar != null)
				bar.Allow(true);
			bar = null;
		}

		#endregion
	}

	/// <summary>
	/// A barrier guard which takes a list of the same and does them all in an order which is
	/// presented by the list object (for List<Barrier>, it's an ordered array, for the array version
	/// it is the same)
	/// </summary>
	public class BarrierGuardList : IDisposable
	{
		private Barrier[] abar;

		/// <summary>
		/// Construct a BarrierGuardList with a List object.
		/// </summary>
		/// <param name="lbar">List with a precedence array</param>
		public BarrierGuardList(List<Barrier> lbar)
		{
			// The list is copied, so later changes to the list do not affect which barriers get
			// released.
			abar = new Barrier[lbar.Count];

			// convert to an array like the other constructors.
			for (int c = 0; c < lbar.Count; c++)
				abar[c] = lbar[c];

			Acquire();
		}
		/// <summary>
		/// Construct a barrier guard with an array of barriers.
		/// </summary>
		/// <param name="abar">Array of barriers</param>
		public BarrierGuardList(Barrier[] abar)
		{
			this.abar = abar;

			Acquire();
		}
		/// <summary>
		/// Construct a barrier guard with a single barrier.
		/// </summary>
		/// <param name="bar">Barrier to guard</param>
		public BarrierGuardList(Barrier bar)
		{
			abar = new Barrier[1];
			abar[0] = bar;

			Acquire();
		}

		/// <summary>
		/// Perform the Allow(false) calls on all the barriers passed in
		/// by the constructor.
		/// </summary>
		protected void Acquire()
		{
			// Barriers are taken in the given order and released in reverse, so nested bracket
			// delegates unwind like a stack.
			for(int c = 0; c < abar.Length; c++)
			{
				Barrier bar = abar[c];
				bar.Allow(false);
			}
		}

		/// <summary>
		/// Perform the Allow(true) calls on the barriers passed in by the
		/// constructor in the reverse order.
		/// </summary>
		protected void Release()
		{
			int c;
			for (c = abar.Length; --c >= 0; )
			{
				Barrier bar = abar[c];
				bar.Allow(true);
			}
		}
		#region IDisposable Members

		/// <summary>
		/// Dispose has no guard, so disposing twice releases every barrier twice.
		/// </summary>
		void IDisposable.Dispose()
		{
			Release();
		}

		#endregion
	}

}
