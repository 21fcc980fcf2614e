/*
 * Holds an in-memory dialog model shown through the deferred editor: icon, title, label, percent,
 * extra information, a countdown and the button set. Save does nothing, so it is never persisted.
 * Setters raise the matching Changed events so viewers can update, and Percent and AdditionalInfo
 * switch their visibility flags based on whether they are empty. A non-zero TimeOut starts a
 * one-second timer that counts down through the setter and finally sets each viewer's form to
 * Abort. Title, Label and AdditionalInfo are localized when read.
 */
using System;
using System.ComponentModel;
using CymeNix.Framework.UI;
using System.Windows.Forms;
namespace CymeNix.Framework.UI
{
	/// <summary>
	/// Descripción breve de FxDialogBox.
	/// </summary>
	[FxClassAttribute(Viewers = FxClassViewers.DeferredEditor, TabAppearance = TabAppearance.FlatButtons,
 MainTab = true, FormWidth = 530, FormHeight = 230, EscToCancel = true, EnterToAccept = true, Translate = false)]
	public class FxDialogBox : FxObject, IFxMessageBoxButtons
	{
	
		private MessageBoxIcon icon;
		private string title;
		private string label;
		private string percent;
		private bool percentVisible;
		private string additionalInfo;
		private bool additionalInfoVisible;
		private int timeout;
		private bool timeOutVisible;
		/// <summary>
		/// Buttons are shown unless a caller turns them off.
		/// </summary>
		private bool showButtons=true;
		private Timer timer;
		private MessageBoxButtons buttons;
		
		[FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Transparent, 
			 MaxPerRow = 2, ReadOnly = true)]
		public MessageBoxIcon Icon
		{
			get{return icon;}
			set
			{
				if(icon != value)
				{
					icon = value;
					// The event fires only when the value actually changes.
					if(IconChanged != null)
						IconChanged(this,EventArgs.Empty);
				}
			}
		}
		public event EventHandler IconChanged;

		[FxPropertyAttribute(NoDB = true, NoUI = true)]
		public string Title
		{
			get 
			{
				return FxFramework.Framework.Translator.GetLocalizedString(title);
			}
			set 
			{
				title = value;
			}
		}

		[FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Transparent, 
			 MaxPerRow = 2, IsHeightVariable = true, Transparent = true, Multiline = true)]
		public string Label
		{
			get 
			{
				return FxFramework.Framework.Translator.GetLocalizedString(label);
			}
			set 
			{
				label = value;
			}
		}

		[FxPropertyAttribute(NoDB = true, Wrapper = FxPropertyWrapperStyle.Transparent, Transparent = true)]
		public string Percent
		{
			get
			{
				return percent;
			}
			set
			{
				if(percent!= value)
				{
					percent = value;
					// A null or empty percent hides the field; a value such as "45%" shows it.
					PercentVisible=!string.IsNullOrEmpty(percent);
					if(PercentChanged != null)
						PercentChanged(this,EventArgs.Empty);
				}
			}
		}
		public event EventHandler PercentChanged;

		[FxPropertyAttribute(NoDB = true, NoUI = true)]
		public bool PercentVisible
		{
			get
			{
				return percentVisible;
			}
			set
			{
				if(percentVisible!= value)
				{
					percentVisible = value;
					if(PercentVisibleChanged != null)
						PercentVisibleChanged(this,EventArgs.Empty);
				}
			}
		}
		public event EventHandler PercentVisibleChanged;


		[FxPropertyAttribute(NoDB = true, 
			 Wrapper = FxPropertyWrapperStyle.Transparent, 
			 IsHeightVariable = true, Transparent = true, 
			 Multiline = true)]
		public string AdditionalInfo
		{
			get 
			{
				// The localized heading and a newline are always prepended, even when no
				// information is set, so AdditionalInfoVisible decides whether anything is
				// displayed.
				return FxFramework.Framework.Translator.GetLocalizedString("!strPropertyFxDialogBoxAdditionalInfoLabel") +
					"\n" + FxFramework.Framework.Translator.GetLocalizedString(additionalInfo);
			}
			set 
			{
				if(additionalInfo != value) 
				{
					additionalInfo = value;
				}
				// Visibility is recalculated on every assignment, including when the value is
				// unchanged.
				if(additionalInfo == null || additionalInfo == string.Empty) 
				{
					AdditionalInfoVisible = false;
				}
				else 
				{
					AdditionalInfoVisible = true;
				}
			}
		}

		public bool AdditionalInfoVisible
		{
			get
			{
				return additionalInfoVisible;
			}
			set
			{
				if(additionalInfoVisible!= value)
				{
					additionalInfoVisible = value;
					if(AdditionalInfoVisibleChanged != null)
						AdditionalInfoVisibleChanged(this,EventArgs.Empty);
				}
			}
		}
		public event EventHandler AdditionalInfoVisibleChanged;

		[FxPropertyAttribute(NoDB = true, 
			 ReadOnly = true)]
		public int TimeOut
		{
			get 
			{
				return timeout;
			}
			set 
			{
				// Zero only hides the countdown. It raises no TimeOutChanged and leaves a running
				// timer in place, so the next tick aborts the dialog.
				if(value == 0)
				{
					timeout = value;
					TimeOutVisible = false;
				}else
				{
					if(timeout != value) 
					{
						timeout = value;
						TimeOutVisible = true;
						// Only one timer is created per dialog; later non-zero values reuse it.
						if(timer == null)
							AddTimer();
						if(TimeOutChanged != null)
						   	TimeOutChanged(this,EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler TimeOutChanged;

		public bool TimeOutVisible
		{
			get
			{
				return timeOutVisible;
			}
			set
			{
				if(timeOutVisible!= value)
				{
					timeOutVisible = value;
					if(TimeOutVisibleChanged != null)
						TimeOutVisibleChanged(this,EventArgs.Empty);
				}
			}
		}
		public event EventHandler TimeOutVisibleChanged;


		void RemoveTimer()
		{
			if(timer!=null)
			{
				timer.Stop();
				timer.Tick-= new EventHandler(timer_Tick);
				timer.Dispose();
				timer = null;
			}
		}
		void AddTimer()
		{
			timer = new Timer();
			timer.Tick += new EventHandler(timer_Tick);
			// A 1000 ms interval makes TimeOut a count of seconds.
			timer.Interval = Convert.ToInt32(1000);
			timer.Start();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			try
			{
				if(timeout>0)
				{
					// Decrements through the setter so viewers get TimeOutChanged. For example,
					// with TimeOut 3 the ticks give 2, 1 and 0, and the fourth tick aborts, after
					// about four seconds.
					TimeOut -= 1;
				}
				else
				{
					// Every viewer's form is closed with Abort, after which the timer is stopped
					// and disposed.
					foreach(Control c in Viewers)
					{
						c.FindForm().DialogResult = DialogResult.Abort;
					}
					RemoveTimer();
				}
			}
			catch(Exception)
			{
				// Any exception during a tick ends that tick without further action.
				return;
			}
		}

		/// <summary>
		/// Overridden with an empty body so the dialog is never written to storage.
		/// </summary>
		public override void Save(bool checkVersion)
		{
			//do not save	
		}
		
		#region IFxMessageBoxButtons Members
		[FxPropertyAttribute(NoDB = true, NoUI=true)]
		public bool ShowButtons
		{
			get
			{
				return showButtons;
			}
			set
			{
				showButtons=value;
			}
		}

		[FxPropertyAttribute(NoDB=true, NoUI=true)]
		public System.Windows.Forms.MessageBoxButtons Buttons
		{
			get
			{
				return buttons;
			}
			set
			{
				buttons=value;
			}
		}
	
		/// <summary>
		/// Returns the same value as the Buttons property.
		/// </summary>
		public System.Windows.Forms.MessageBoxButtons GetMessageBoxButtons()
		{
			return buttons;
		}
	
		/// <summary>
		/// Returns the same value as ShowButtons.
		/// </summary>
		public bool VisibleButtons()
		{
			return showButtons;
		}



		

		#endregion
	
	}
}
