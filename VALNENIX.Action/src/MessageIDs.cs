/*
 * Integer IDs for the success and failure messages of the four actions; the private constructor
 * stops instances from being created outside the class.
 */
namespace VALNENIX.Action
{
	using System;

	internal class MessageIDs
	{
		internal const int RebootServerID = 1;
		internal const int RemoveServerID = 2;
		internal const int RestartServicesID = 3;
		internal const int StopServicesID = 4;
		internal const int RebootServerFailureID = 5;
		internal const int RemoveServerFailureID = 6;
		internal const int RestartServicesFailureID = 7;
		internal const int StopServicesFailureID = 8;

		private MessageIDs()
		{
		}
	}
}
