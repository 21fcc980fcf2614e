using System;
using CymeNix.Framework;
using System.Windows.Forms;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.UI
{
	#region Class SpvUpgradesWrapper

	/// <summary>
	/// Especial para componentes de Supervisor, wrapper para poder personalizar la edicion
	/// de las actualizaciones
	/// </summary>
	[FxClass(Viewers=FxClassViewers.Edit|FxClassViewers.List, FormWidth=900, FormHeight=675)]
	public class SpvUpgradesWrapper: FxObject
	{
		private SpvUpgrades upgrades;

		[FxProperty(NoDB=true, Wrapper=FxPropertyWrapperStyle.Embedded, Label="!strClassSpvUpgradesObjectName")]
		public SpvUpgrades Upgrades
		{
			get{ return this.upgrades; }
			set
			{	// AQUi no hace falta marcar como dirty el objeto modificado, porque como
				// tiene el atributo Wrapper, al terminar la edicion, se queda el valor seleccionado.
				// Lo que hay que hacer es, disparar un evento para cuando el objeto de tipo SpvUpgrades ha sido modificado
				if (this.upgrades != value)
				{
					this.upgrades = value;
					if (this.UpgradesChanged != null)
					{
						this.UpgradesChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Evento que se dispara cuando ha cambiado el objeto
		/// </summary>
		public event EventHandler UpgradesChanged;
	}
	#endregion
}
