/*
 * Holds upgrade state for the UI: swapping in a different version list raises a change event, and
 * a disk-load request is passed on as an event for handlers to act on.
 */
using System;


namespace CymeNix.Supervisor.UI
{
	public class SpvUpgrades
	{
		SpvUpdateVersionList updateVersionList;
		public SpvUpdateVersionList UpdateVersionList
		{
			get
			{
				return updateVersionList;
			}
			set
			{
				// Assigning a value that compares equal raises no event.
				if( updateVersionList != value )
				{
					updateVersionList = value;
					if (UpdateVersionListChanged != null)
						UpdateVersionListChanged( this, new EventArgs() );
				}
			}
		}
		public event EventHandler UpdateVersionListChanged;

		public void GetUpgradesFromDisk( string filePath )
		{
			// Handlers get the file path as the sender, not in the event args; with no handler
			// attached, the request is dropped.
			if( GetUpgradesFromDiskRequested != null )
				GetUpgradesFromDiskRequested( filePath, new EventArgs() );
		}
		public event EventHandler GetUpgradesFromDiskRequested;


		CymeNix.Framework.FxException lastError;
		public CymeNix.Framework.FxException LastError
		{
			get
			{
				return lastError;
			}
			set
			{
				lastError = value;
			}
		}
	}
}
