/*
 * Declares an empty public class in the wrapper namespace, with no members or state.
 */
using ComPlusRegistrationWrapper;

namespace ComPlusRegistrationWrapper
{
	public class CtxRegsvcs
	{
	}
}
