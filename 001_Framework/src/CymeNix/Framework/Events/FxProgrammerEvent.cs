/*
 * Records a programming error as a stored event that owns one child exception record for each
 * exception in the InnerException chain. The constructor sets the name and description, inserts
 * the event, and then creates the child records. The child records are reached through the
 * Exceptions collection. Selecting rows in that collection sets SelectedException, which raises
 * SelectedExceptionChanged. GetPropertyValue and SetPropertyValue expose Exceptions by name and
 * hand every other name to the base class.
 */
using System;
using System.Windows.Forms;
using System.Runtime.Serialization;

namespace CymeNix.Framework.Events {
	/// <summary>
	/// Representa un error de programación.
	/// </summary>
	[Serializable, FxAccessPermissions(FxAccessLevel.AddNewAccess, new Type[] {}), FxClass(TableName="ProgrammerEvents", LogEvents=false), FxAccessPermissions(FxAccessLevel.ReadAccess, new Type[] {typeof(FxProgrammerPermission)})]
	public class FxProgrammerEvent : FxEvent {
		#region Variables
		private FxCollection exceptions;
		private FxProgrammerEventException selectedException;
		#endregion

		#region Construcción y Destrucción
		public FxProgrammerEvent(Exception e) {
			Name = FxFramework.Framework.Translator.GetLocalizedString(ClassInfo.FxClassAttribute.ObjectName);
			Description = e.Message;
			// The event is inserted before the loop, so each child is built from the
			// GetCachedVersion result of an event that already exists.
			Insert();
			// The loop walks from outermost to innermost. For example, an exception that wraps one
			// inner exception yields two child records in that order.
			while(e != null) {
				// The result is not kept here, because the child constructor stores the reference
				// and calls Insert itself.
				new FxProgrammerEventException((FxProgrammerEvent)GetCachedVersion(), e);
				e = e.InnerException;
			}
		}
		#endregion

		#region Serialización
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
		}

		public FxProgrammerEvent(SerializationInfo info, StreamingContext context) : base(info, context) {
			if (info != null) {
				// Exceptions is not written by GetObjectData, so it is rebuilt from the stored
				// relation instead of read from info.
				InitCollectionFromObject(typeof(FxProgrammerEvent), "Exceptions");
			}
			AfterSerializeConstructor(info, typeof(FxProgrammerEvent));
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece las excepciones incluidas en este evento.
		/// </summary>
		/// <value>Un CymeNix.Framework.FxCollection que contiene las excepciones incluidas en este evento.</value>
		[FxProperty(ReferencedClass=typeof(FxProgrammerEventException), ReferencedProperty="Event", AutoSelect=true, ShowSelection=true, MaxPerRow=2)]
		public FxCollection Exceptions {
			get { return exceptions; }
			set {
				// The inequality check stops the same collection from being subscribed twice.
				if (exceptions != value) {
					if (exceptions != null) {
						// The handler is detached first, so selection changes in a replaced
						// collection stop updating this event.
						exceptions.SelectedRowsChanged -= new EventHandler(exceptions_SelectedRowsChanged);
					}
					exceptions = value;
					if (exceptions != null) {
						exceptions.SelectedRowsChanged += new EventHandler(exceptions_SelectedRowsChanged);
					}
				}
			}
		}

		/// <summary>
		/// Recupera o establece la excepción seleccionada.
		/// </summary>
		/// <value>Un CymeNix.Framework.Events.FxProgrammerEventException que contiene la excepción seleccionada.</value>
		[FxProperty(NoDB=true, Sites=FxPropertySites.All, MaxPerRow=2)]
		public FxProgrammerEventException SelectedException {
			get { return selectedException; }
			set {
				if (selectedException != value) {
					selectedException = value;
					// The event is raised only on a real change, so setting the current value
					// again is silent.
					if (SelectedExceptionChanged != null) {
						SelectedExceptionChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		#endregion

		#region Eventos
		/// <summary>
		/// Este evento ocurre cuando se cambia la excepción seleccionada.
		/// </summary>
		public event EventHandler SelectedExceptionChanged;
		#endregion

		#region Event Handlers
		private void exceptions_SelectedRowsChanged(object sender, EventArgs e) {
			// Only the first selected row is used. A null or empty selection clears
			// SelectedException.
			if ((exceptions.SelectedRows != null) && (exceptions.SelectedRows.Count > 0)) {
				SelectedException = (FxProgrammerEventException)exceptions.SelectedRows[0];
			} else {
				SelectedException = null;
			}
		}
		#endregion

		#region Acceso a Propiedades
		public override object GetPropertyValue(string property, ref bool find) {
			// find starts as true so that a matched case returns with it set.
			find = true;
			switch(property) {
				case "Exceptions": return Exceptions;
			}
			// find is reset before delegating, so the base class decides whether the name is
			// known.
			find = false;
			return base.GetPropertyValue(property, ref find);
		}

		public override bool SetPropertyValue(string property, object value) {
			switch(property) {
				case "Exceptions": Exceptions = (FxCollection)value; return true;
			}
			return base.SetPropertyValue(property, value);
		}
		#endregion
	}
}
