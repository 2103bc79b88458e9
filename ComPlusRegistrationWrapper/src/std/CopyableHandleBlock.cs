/*
 * Declares a struct whose static CopyFrom takes destination and source pointers but has an empty
 * body.
 */
using System.Runtime.CompilerServices;
using std;

namespace std
{
	internal struct CopyableHandleBlock
	{
		public static unsafe void CopyFrom(CopyableHandleBlock* destination, CopyableHandleBlock* source)
		{
		}
	}
}
