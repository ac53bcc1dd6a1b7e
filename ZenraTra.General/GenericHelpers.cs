/*
 * Small generic containers and conversion utilities. Pair and Triple hold two or three values
 * whose setters reject null, though the constructors accept null and the parameterless ones start
 * every slot at its default. The static helpers build arrays of new instances, copy between
 * ArrayList and typed arrays, and map enum values to and from their names.
 */
using System;
using System.Collections;

namespace ZenraTra.General
{
	static public class GenericHelpers
	{
		public class Pair<L, R>
		{
			#region private as
			private L left;
			private R right;
			#endregion
			#region constructors
			public Pair()
			{
				left = default(L);
				right = default(R);
			}

			public Pair(L l, R r)
			{
				left = l;
				right = r;
			}
			#endregion

			#region public interface
			public L Left
			{
				get { return left; }
				set { 
					// For a value-type L this test is never true, so the check only guards
					// reference and nullable types.
					if(value == null)
						throw new ApplicationException(string.Format("Pair: left assigned null ({0})", this.GetType().ToString()));
					left = value; }
			}
			public R Right
			{
				get { return right; }
				set {
					if (value == null)
						throw new ApplicationException(string.Format("Pair: right assigned null ({0})", this.GetType().ToString()));
					right = value; }
			}
			#endregion
		}

		public class Triple<L, M, R>
		{
			#region private as
			private L left;
			private M middle;
			private R right;
			#endregion
			#region constructors
			public Triple()
			{
				left = default(L);
				middle = default(M);
				right = default(R);
			}

			public Triple(L l, M m, R r)
			{
				left = l;
				middle = m;
				right = r;
			}
			#endregion

			#region public interface
			public L Left
			{
				get { return left; }
				set
				{
					if (value == null)
						throw new ApplicationException(string.Format("Triple: left assigned null ({0})", this.GetType().ToString()));
					left = value;
				}
			}
			public M Middle
			{
				get { return middle; }
				set
				{
					if (value == null)
						throw new ApplicationException(string.Format("Triple: middle assigned null ({0})", this.GetType().ToString()));
					middle = value;
				}
			}
			public R Right
			{
				get { return right; }
				set
				{
					if (value == null)
						throw new ApplicationException(string.Format("Triple: right assigned null ({0})", this.GetType().ToString()));
					right = value;
				}
			}
			#endregion
		}
		
		static public T [] ArrayOf<T>(int iCount) where T : new()
		{
			T[]
				at = new T[iCount];
			for(int c = 0; c < iCount; c++)
				at[c] = new T();
			return at;
		}

		/// <summary>
		/// The foreach casts each element to T, so an element of another type throws
		/// InvalidCastException partway through the copy.
		/// </summary>
		static public T[] Convert<T>(ArrayList alst)
		{
			T[] at = new T[alst.Count];
			int c = 0;
			foreach (T t in alst)
				at[c++] = t;
			return at;
		}

		static public ArrayList Convert<T>(T[] atin)
		{
			ArrayList alst = new ArrayList();

			foreach (T t in atin)
				alst.Add(t);
			return alst;
		}

		static public string EnumName<EnumType>(EnumType et)
		{
			return Enum.GetName(typeof(EnumType), et);
		}

		/// <summary>
		/// Names are matched ignoring case through StringsEqual. When nothing matches,
		/// default(EnumType) is returned, which is the zero value and can equal a real member, so a
		/// miss cannot be told apart from that member.
		/// </summary>
		static public EnumType EnumFromString<EnumType>(string sEnum)
		{
			Array a = Enum.GetValues(typeof(EnumType));
			foreach (EnumType e in a)
			{
				string s = Enum.GetName(typeof(EnumType), e);
				if (StandardHelpers.StringsEqual(s, sEnum))
					return e;
			}
			return default(EnumType);
		}
	}
}
