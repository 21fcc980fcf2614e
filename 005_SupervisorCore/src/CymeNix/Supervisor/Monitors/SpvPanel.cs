using System;
using System.Data;
using System.Windows.Forms;
using System.Runtime.Serialization;
using CymeNix.Framework.Security;
using CymeNix.Framework;
using CymeNix.Framework.UI;

namespace CymeNix.Supervisor.Monitors
{
	/// <summary>
	/// Summary description for SpvPanel.
	/// </summary>
	[Serializable()]
	[FxClass(
		 TableName				=	"Panels")]
	public class SpvPanel : FxDBObject
	{
		#region Serialization

		/// <summary>
		/// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"></see> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"></see>) for this serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// The geometry is written as float and PanelIndex as int. The constructor unboxes with
			// these exact types, so the two sides must stay in step.
			info.AddValue("PanelIndex", PanelIndex, typeof(int));
			info.AddValue("Height", Height, typeof(float));
			info.AddValue("Left", Left, typeof(float));
			info.AddValue("Top", Top, typeof(float));
			info.AddValue("Width", Width, typeof(float));
			info.AddValue("QuadsLayout", QuadsLayout, typeof(FxReference));
		}

		public SpvPanel(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			if (info != null)
			{
				// A deserialized panel starts in Editing state just as a new one does. This is set
				// before the setters restore the fields.
				State = FxObjectState.Editing;
				// GetValue throws on a missing key, and the unboxing casts throw if the stored
				// type differs.
				PanelIndex = (int)info.GetValue("PanelIndex", typeof(int));
				Height = (float)info.GetValue("Height", typeof(float));
				Left = (float)info.GetValue("Left", typeof(float));
				Top = (float)info.GetValue("Top", typeof(float));
				Width = (float)info.GetValue("Width", typeof(float));
				QuadsLayout = info.GetValue("QuadsLayout", typeof(FxReference)) as FxReference;
			}
			// Call if relevant
			base.AfterSerializeConstructor (info, typeof(SpvPanel));
		}
		#endregion
		FxReference quadsLayout;
		/// <summary>
		/// Gets or sets the quad layout.
		/// </summary>
		/// <value>The quad layout.</value>
		[FxProperty(ReferencedClass		=	typeof(SpvQuadsLayout),
			NoUI						=	true)]
		public FxReference QuadsLayout
		{
			get
			{
				return quadsLayout;
			}
			set
			{
				if(this.quadsLayout != value)
				{
					quadsLayout = value;
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// When a panel is created by SpvQuadsLayout.AssertExistence, this is the rectangle's
		/// position in the array passed to it.
		/// </summary>
		int panelIndex;
		/// <summary>
		/// Gets or sets the index of the panel.
		/// </summary>
		/// <value>The index of the panel.</value>
		[FxProperty(NoUI				=	true)]
		public int PanelIndex
		{
			get
			{
				return panelIndex;
			}
			set
			{
				if (panelIndex != value)
				{
					panelIndex = value;
					this.SetDirty();
				}
			}
		}

		/// <summary>
		/// Left, Top, Width and Height carry no FxProperty attribute, but they are still reachable
		/// through GetPropertyValue and SetPropertyValue.
		/// </summary>
		float left;
		/// <summary>
		/// Gets or sets the left.
		/// </summary>
		/// <value>The left.</value>
		public float Left
		{
			get
			{
				return left;
			}
			set
			{
				// Exact float comparison. NaN never equals itself, so assigning NaN marks the
				// panel dirty every time.
				if (left != value)
				{
					left = value;
					SetDirty();
				}
			}
		}

		float top;
		/// <summary>
		/// Gets or sets the top.
		/// </summary>
		/// <value>The top.</value>
		public float Top
		{
			get
			{
				return top;
			}
			set
			{
				if (top != value)
				{
					top = value;
					SetDirty();
				}
			}
		}

		float width;
		/// <summary>
		/// Gets or sets the width.
		/// </summary>
		/// <value>The width.</value>
		public float Width
		{
			get
			{
				return width;
			}
			set
			{
				if (width != value)
				{
					width = value;
					SetDirty();
				}
			}
		}

		float height;
		/// <summary>
		/// Gets or sets the height.
		/// </summary>
		/// <value>The height.</value>
		public float Height
		{
			get
			{
				return height;
			}
			set
			{
				if (height != value)
				{
					height = value;
					SetDirty();
				}
			}
		}
		/// <summary>
		/// Get the value of someone property.
		/// </summary>
		/// <param name="property">The name of the property.</param>
		/// <param name="find">Tells if the property is found</param>
		/// <returns>The value od the property.</returns>
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object value = null;
			switch (property)
			{
				case "PanelIndex":
					value = PanelIndex;
					break;
				case "Height":
					value = Height;
					break;
				case "Left":
					value = Left;
					break;
				case "Top":
					value = Top;
					break;
				case "Width":
					value = Width;
					break;
				case "QuadsLayout":
					value = QuadsLayout;
					break;
				default:
					find = false;
					break;
			}
			if (!find)
				value = base.GetPropertyValue (property, ref find);
			return value;
		}
		/// <summary>
		/// Set the value of a given property
		/// </summary>
		/// <param name="property">Name of the property</param>
		/// <param name="value">Value to set</param>
		/// <returns>False if property name is not found</returns>
		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			switch (property)
			{
				case "PanelIndex":
					// Unboxing needs the exact type. A boxed double passed for Left, Top, Width or
					// Height throws InvalidCastException, and so does a boxed long for PanelIndex.
					PanelIndex = (int)value;
					break;
				case "Height":
					Height = (float)value;
					break;
				case "Left":
					Left = (float)value;
					break;
				case "Top":
					Top = (float)value;
					break;
				case "Width":
					Width = (float)value;
					break;
				case "QuadsLayout":
					QuadsLayout = (FxReference)value;
					break;
				default:
					find = false;
					break;
			}
			if (!find)
				find = base.SetPropertyValue(property, value);
			return find;
		}
		/// <summary>
		/// Initializes a new instance of the <see cref="SpvPanel"/> class.
		/// </summary>
		public SpvPanel() : base()
		{
			// New panels start in Editing state.
			State = FxObjectState.Editing;
		}
	}
}
