using System;
using System.Collections;
using CymeNix.Framework.Reflection;

namespace CymeNix.Framework.UI {
	/// <summary>
	/// Representa una caja de diálogo para elegir la clase (no abstracta) de un objeto nuevo
	/// entre un tipo y sus descendientes.
	/// </summary>
	[FxClass(Viewers=FxClassViewers.DeferredEditor, TabAppearance=System.Windows.Forms.TabAppearance.FlatButtons, MainTab=false, Translate=false)]
	public class FxClassSelector : FxObject {
		#region Variables
		private Type baseType;
		private Type type;
		#endregion

		#region Constructor
		/// <summary>
		/// Preselects the first option, which is the base type itself when it is not abstract. With
		/// no concrete class, Type stays null.
		/// </summary>
		public FxClassSelector(Type baseType) {
			this.baseType = baseType;
			IList options = GetTypeOptions();
			if (options.Count > 0)
				this.type = (Type)((FxPropertyOption)options[0]).Value;
		}
		#endregion

		#region Propiedades
		/// <summary>
		/// Recupera o establece la clase elegida.
		/// </summary>
		[FxProperty(NoDB=true)]
		public Type Type {
			get { return type; }
			set {
				// TypeChanged fires only on an actual change.
				if (type != value) {
					type = value;
					if (TypeChanged != null)
						TypeChanged(this, EventArgs.Empty);
				}
			}
		}
		public event EventHandler TypeChanged;

		/// <summary>
		/// Las clases que se pueden elegir: el tipo base y sus descendientes no abstractos.
		/// </summary>
		public IList GetTypeOptions() {
			ArrayList options = new ArrayList();
			FxClassInfo ci = FxFramework.Framework.Reflector.GetClassInfo(baseType);
			ArrayList classes = new ArrayList();
			classes.Add(ci);
			classes.AddRange(ci.DescendantClasses);
			// Abstract classes are left out. The label falls back to the class name when no
			// ObjectName is set.
			foreach (FxClassInfo subCi in classes)
				if (!subCi.FxClassAttribute.Abstract)
					options.Add(new FxPropertyOption(subCi.ClassType, subCi.FxClassAttribute.ObjectName ?? subCi.ClassType.Name, subCi.GetIconIndex(0)));
			return options;
		}
		#endregion

		public override void Save(bool checkVersion) {
			// no se guarda
		}
	}
}
