using System;

namespace CymeNix.Framework
{
	/// <summary>
	/// Datos del cambio de estado de una seccion de un objeto.
	/// </summary>
	public class FxSectionChangeStateEventArgs : EventArgs
	{
		private string sectionName;
		private FxObjectSectionStates state;
		private FxObjectSectionStates oldState;

		/// <summary>
		/// Carries both old and new state so handlers can react to the transition; the values
		/// cannot change after construction.
		/// </summary>
		public FxSectionChangeStateEventArgs(string sectionName, FxObjectSectionStates state, FxObjectSectionStates oldState)
		{
			this.sectionName = sectionName;
			this.state = state;
			this.oldState = oldState;
		}

		public string SectionName
		{
			get { return this.sectionName; }
		}

		public FxObjectSectionStates State
		{
			get { return this.state; }
		}

		public FxObjectSectionStates OldState
		{
			get { return this.oldState; }
		}
	}
}
