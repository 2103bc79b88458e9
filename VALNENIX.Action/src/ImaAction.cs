/*
 * Runs one numbered action at a time against an IImaWrapper and tracks the running action in
 * m_currentAction, which is guarded by cur_lock. Execute maps the action ID to a private method.
 * Each of those methods first claims the slot through UpdateCurrentAction, then calls the wrapper,
 * logs any VALNENIXActionException as a warning, and finally resets the slot to NULL_ACTION.
 * Requests whose transition is not allowed are dropped without any call or log.
 */
namespace VALNENIX.Action
{
	using System;
	using VALNENIX.Native;
	using VALNENIX.Reporting;
	using Obrotro.IMA;
	using Obrotro.IMA.RemoteAccessClient;
	using Obrotro.IMA.SubSystems;

	public class ImaAction : BaseAction
	{
		/// <summary>
		/// Passed unchanged to the wrapper's RestartServices and StopServices; reboot and removal
		/// take no timeout.
		/// </summary>
		private const int TIMEOUT = 60000;
		private IImaWrapper m_ima;
		private int m_currentAction;
		private object cur_lock = new Object();

#region IMPLEMENT BASE CLASS CONTRACT
		public ImaAction()
		{
			m_ima = new ImaWrapper();
			m_currentAction = ActionID.NULL_ACTION;
		}

		/// <summary>
		/// Lets a caller supply the wrapper and the starting state. For example, starting at
		/// REBOOT_SERVER rejects every request until something resets the slot to NULL_ACTION.
		/// </summary>
		public ImaAction(IImaWrapper ima, int cur_action)
		{
			m_ima = ima;
			m_currentAction = cur_action;			
		}

		protected override void Execute(int actionID)
		{
			VALNENIXLogger.TraceEntry();

			switch(actionID)
			{
				case ActionID.STOP_SERVICES:
					StopServices();
					break;

				case ActionID.RESTART_SERVICES:
					RestartServices();
					break;

				case ActionID.REMOVE_SERVER:
					RemoveServerFromLoadTable();
					break;

				case ActionID.REBOOT_SERVER:
					RebootServer();
					break;

				// Unknown IDs, including NULL_ACTION, return here without the exit trace.
				default:
					return;
			}			
			
			VALNENIXLogger.TraceExit();
		}

		/// <summary>
		/// Returns true only when the transition is allowed, and only then stores the new ID.
		/// NULL_ACTION is always accepted. REBOOT_SERVER is accepted from idle or from any of the
		/// other three actions. REMOVE_SERVER is accepted only from idle. RESTART_SERVICES and
		/// STOP_SERVICES are accepted from idle or from REMOVE_SERVER. For example, with
		/// STOP_SERVICES running, a RESTART_SERVICES request returns false. Any ID not listed also
		/// returns false.
		/// </summary>
		private bool UpdateCurrentAction(int actionId)
		{ 
			bool update_state = false;

			lock (cur_lock)
			{
				switch(actionId)
				{
					case ActionID.NULL_ACTION:
					{
						m_currentAction = actionId;
						update_state = true;
					}
					break;

					case ActionID.REBOOT_SERVER:
					{    
						if( m_currentAction == ActionID.NULL_ACTION || 
							m_currentAction == ActionID.REMOVE_SERVER ||
							m_currentAction == ActionID.RESTART_SERVICES ||
							m_currentAction == ActionID.STOP_SERVICES )
						{
							m_currentAction = actionId;
							update_state = true;
						}								
					}
					break;

					case ActionID.REMOVE_SERVER:
					{
						if( m_currentAction == ActionID.NULL_ACTION)
						{
							m_currentAction = actionId;
							update_state = true;
						}
					}
					break;

					case ActionID.RESTART_SERVICES:
					case ActionID.STOP_SERVICES:
					{
						if( m_currentAction == ActionID.NULL_ACTION || 
							m_currentAction == ActionID.REMOVE_SERVER )
						{
							m_currentAction = actionId;
							update_state = true;
						}
					}
					break;
				}
			}
			return update_state;
		}

		private void RebootServer()
		{
			// is a reboot already in progress?
			if (UpdateCurrentAction(ActionID.REBOOT_SERVER))
			{
				try 
				{
					m_ima.RebootSystem();
				}
				catch (VALNENIXActionException e)
				{
					VALNENIXLogger.LogVALNENIXEvent(
						"CTX_ACTION_FAILURE", 
						System.Diagnostics.EventLogEntryType.Warning, 
						e.Message);
				}
				// Runs after both success and a logged VALNENIXActionException so the slot is freed;
				// any other exception type skips this reset and leaves the slot held.
				UpdateCurrentAction(ActionID.NULL_ACTION);
			}
		}

		private void RemoveServerFromLoadTable()
		{
			// Was a request to remove made already?
			if (UpdateCurrentAction(ActionID.REMOVE_SERVER))
			{
				try 
				{
					m_ima.RemoveServer();
				}
				catch (VALNENIXActionException e)
				{
					VALNENIXLogger.LogVALNENIXEvent(
						"CTX_ACTION_FAILURE", 
						System.Diagnostics.EventLogEntryType.Warning, 
						e.Message);
				}
				// Same release rule as the reboot path: only VALNENIXActionException is caught before
				// the slot is freed.
				UpdateCurrentAction(ActionID.NULL_ACTION);
			}
		}

		private void RestartServices()
		{			
			// is a request to restart in progress?
			if (UpdateCurrentAction(ActionID.RESTART_SERVICES))
			{
				try 
				{
					m_ima.RestartServices(TIMEOUT);
				}
				catch (VALNENIXActionException e)
				{
					VALNENIXLogger.LogVALNENIXEvent(
						"CTX_ACTION_FAILURE", 
						System.Diagnostics.EventLogEntryType.Warning, 
						e.Message);
				}
				// The reset is unconditional, so it also clears a REBOOT_SERVER that claimed the
				// slot while this restart was running.
				UpdateCurrentAction(ActionID.NULL_ACTION);
			}
		}	


		private void StopServices()
		{
			// is a stop request already being processed?
			if (UpdateCurrentAction(ActionID.STOP_SERVICES))
			{
				try 
				{
					m_ima.StopServices(TIMEOUT);
				}
				catch (VALNENIXActionException e)
				{
					VALNENIXLogger.LogVALNENIXEvent(
						"CTX_ACTION_FAILURE", 
						System.Diagnostics.EventLogEntryType.Warning, 
						e.Message);
				}
				UpdateCurrentAction(ActionID.NULL_ACTION);
			}
		}
#endregion
	}
}
