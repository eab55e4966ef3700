/*
 * Serializable class without fields, built by a parameterless constructor.
 */
using System;

namespace Silver.Application
{
	[Serializable]
	public class ControllerSessionState
	{
		public ControllerSessionState()
		{
		}
	}
}
