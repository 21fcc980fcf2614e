/*
 * Describes one named parameter: whether it is mandatory, its default text and its usage text.
 */
namespace CymeNix.Framework {
	public struct FxParameter {
		public string Name;
		public bool Mandatory;
		public string Default;
		public string Usage;
		public FxParameter(string name, bool mandatory, string _default, string usage) {
			this.Name = name;
			this.Mandatory = mandatory;
			this.Default = _default;
			this.Usage = usage;
		}
	}
}
