using System.Collections.Generic;

namespace ZenraTra.Imaging
{
	/// <summary>
	/// Additional structure to aid in sorting lists of EXIF tag type
	/// descriptors by common arguments. The argument delegate and
	/// passed constructor value isn't strictly needed as the sort
	/// key could be known to the comparator implementation.
	/// </summary>
	public class EXIFTypeSorter : IComparer<ExifTypeDescriptor>
	{
		/// <summary>
		/// Fixed at construction, so a sorter always orders by one key.
		/// </summary>
		private ESortKey esk;

		public EXIFTypeSorter( ESortKey esk )
		{
			this.esk = esk;
		}

		/// <summary>
		/// Shared does-the-work subroutine.
		/// </summary>
		/// <param name="exdesc"></param>
		/// <returns></returns>
		private string SortString( ExifTypeDescriptor exdesc )
		{
			string s = null;
			switch ( esk )
			{
				case ESortKey.CodeName:
					s = exdesc.CodeName();
					break;
				case ESortKey.TypeName:
					s = exdesc.TypeName();
					break;
				case ESortKey.General:
				// Unknown keys fall back to ToString, which starts with the code name.
				default:
					s = exdesc.ToString();
					break;
			}
			return s;
		}
		int IComparer<ExifTypeDescriptor>.Compare( ExifTypeDescriptor x, ExifTypeDescriptor y )
		{
			// Culture-sensitive comparison. A null string, such as a missing code name, sorts
			// before any other.
			return string.Compare( SortString( x ), SortString( y ) );
		}
		/// <summary>
		/// Sort keys used in this comparator/comparison delegate.
		/// </summary>
		public enum ESortKey
		{
			General,
			CodeName,
			TypeName
		}
	}
}
