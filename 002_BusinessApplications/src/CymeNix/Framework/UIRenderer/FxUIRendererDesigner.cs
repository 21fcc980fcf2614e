/*
 * Design-time designer for FxUIRenderer that adds one verb to the component's designer menu.
 * Running the verb asks the renderer to validate itself, then shows either the number of
 * configured classes or the returned error in a message box.
 */
namespace CymeNix.Framework.UIRenderer
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Windows.Forms;

	/// <summary>
	///    Designer of the <see cref="FxUIRenderer"/> component: offers the verbs that
	///    check the configured render information and refresh it from the classes
	/// </summary>
	public class FxUIRendererDesigner : ComponentDesigner
	{
		private FxUIRenderer renderer;
		private DesignerVerbCollection verbs;

		public override void Initialize(IComponent component)
		{
			base.Initialize(component);
			this.renderer = component as FxUIRenderer;
		}

		public override DesignerVerbCollection Verbs
		{
			get
			{
				// The verb collection is built on first request and reused afterwards.
				if (this.verbs == null)
				{
					this.verbs = new DesignerVerbCollection();
					this.verbs.Add(new DesignerVerb("Check Render Information", new EventHandler(this.OnCheckRenderInformation)));
				}
				return this.verbs;
			}
		}

		private void OnCheckRenderInformation(object sender, EventArgs e)
		{
			// Initialize leaves the field null when the component is not a FxUIRenderer, and then
			// the verb does nothing.
			if (this.renderer == null)
			{
				return;
			}
			string error = this.renderer.IsValid();
			if (error == null)
			{
				MessageBox.Show("The render information of " + this.renderer.ClassInfos.Count + " classes is valid.",
					"User Interface Renderer", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			else
			{
				MessageBox.Show(error, "User Interface Renderer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}
	}
}
