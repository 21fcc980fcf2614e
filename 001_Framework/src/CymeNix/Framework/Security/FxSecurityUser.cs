/*
 * Represents a security user stored in the Users table, with a password, its confirmation, a group
 * and an internal name that identifies built-in users. AssertExistence creates a missing default
 * user or removes an outdated one, and AssertExistenceFieldGroup gives an existing default user a
 * group. The administrator user is recognised by its internal name. The enabled and visible flags
 * derive from that test, and PrepareForView raises their change events. Validate requires a unique
 * name, matching passwords and a group. GetPropertyValue, SetPropertyValue and the serialization
 * pair map properties by name.
 */
using System;
using System.Security.Principal;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Data.OleDb;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Database;

namespace CymeNix.Framework.Security
{
    [Serializable()]
	[FxClass(TableName = "Users", MatrixView = System.Windows.Forms.View.Details, FormWidth = 600, FormHeight = 300, RightBorder = 10, LeftBorder = 10, TopBorder = 10, BottomBorder = 10)]
	public class FxSecurityUser : FxSecurityItem 
	{
		private string internalName;
		private string password;
		private string confirmPassword;
		FxReference group;
	    public static bool adminUserJustCreated = false;
        private EventHandler groupEnabledChanged = null;
	    private EventHandler nameUIEnabledChanged = null;
	    private EventHandler descriptionUIEnabledChanged = null;
	    private string defUserText;
	    private EventHandler defUserTextVisibleChanged = null;
        private bool newUserVersion3;
		
	    public FxSecurityUser()
	    {}
	    
		/// <summary>
		/// Values go through the properties, so each one marks the object dirty.
		/// </summary>
		internal FxSecurityUser(DefaultUsers internalName, string name, string description, string password)
		{
			this.Name = name;
			this.Description = description;
			this.Password = password;
			this.InternalName = internalName.ToString();
		}

		internal static FxSecurityUser AssertExistence(DefaultUsers internalName, DefaultGroup groupInternalName, string name, string description, string password, ref bool justCreated)
		{
			justCreated = false;
			FxSecurityUser user = FxFramework.Server.SecurityManager.GetSecurityUser(internalName);
			// A missing user is created unless internalName is the one default user tested for
			// here. That same user, if it is found without NewUserVersion3 set, is deleted
			// instead.
			if (user == null && internalName != DefaultUsers.Misarel)
			{
				user = new FxSecurityUser(internalName, FxFramework.Framework.Translator.GetLocalizedString(name), FxFramework.Framework.Translator.GetLocalizedString(description), password);
				// The password passed in is overwritten, so a newly created default user starts
				// with an empty password.
				user.Password = string.Empty;
				user.Group = (FxReference)FxFramework.Server.SecurityManager.GetSecurityGroup(groupInternalName);
				user.Save(true);
				// The cached copy is returned in place of the saved object, and justCreated tells
				// the caller that a user was made.
				user = (FxSecurityUser)user.GetCachedVersion();
				justCreated = true;
			}
            else if (user != null && internalName == DefaultUsers.Misarel && user.NewUserVersion3 == false)
            {
                // A failing delete is swallowed and user keeps its value, so the caller gets the
                // old object back. After a successful delete it gets null.
                try 
                { 
                    user.Delete();
                    user = null;
                }
                catch { }
                
            }
			return user;
		}

        public static void AssertExistenceFieldGroup(DefaultUsers internalName, DefaultGroup groupInternalName)
        {
            FxSecurityUser user = FxFramework.Server.SecurityManager.GetSecurityUser(internalName);
            // Only a user that exists and has no group is changed. The group is set on an edit
            // clone, which is then written with Update.
            if (user != null && user.Group == null)
            {
                FxSecurityUser localUser = (FxSecurityUser) user.GetEditClone();
                localUser.Group = (FxReference) FxFramework.Server.SecurityManager.GetSecurityGroup(groupInternalName);
                localUser.Update();
                user = (FxSecurityUser) localUser.GetCachedVersion();
            }
        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // These keys must match the ones read in the serialization constructor, so a field
            // added to one side must be added to the other.
            info.AddValue("InternalName", this.InternalName, typeof(string));
            info.AddValue("Password", this.Password, typeof(string));
            info.AddValue("Group", this.Group, typeof(FxReference));
            info.AddValue("NameUI", this.NameUI, typeof(string));
            info.AddValue("DescriptionUI", this.DescriptionUI, typeof(string));
            info.AddValue("DefUserText", this.DefUserText, typeof(string));
            info.AddValue("NewUserVersion3", this.NewUserVersion3, typeof(bool));
        }
        
	    public FxSecurityUser(SerializationInfo info, StreamingContext context) : base(info, context)
	    {
	        if (info != null)
            {
	            this.InternalName = info.GetValue("InternalName", typeof(string)) as string;
	            this.Password = info.GetValue("Password", typeof(string)) as string;
	            this.Group = info.GetValue("Group", typeof(FxReference)) as FxReference;
	            this.NameUI = info.GetValue("NameUI", typeof(string)) as string;
	            this.DescriptionUI = info.GetValue("DescriptionUI", typeof(string)) as string;
                this.DefUserText = info.GetValue("DefUserText", typeof(string)) as string;
                this.NewUserVersion3 = (bool) info.GetValue("NewUserVersion3", typeof(bool));
	        }
	        // Called even when info is null.
	        this.AfterSerializeConstructor(info, typeof(FxSecurityUser));
	    }



	    [FxProperty(Label="!strPropertyFxDBObjectNameLabel", Length = 100, NoDB = true, Sites = FxPropertySites.Edit)]
	    public string NameUI
	    {
	        get
	        {
	            // Reads and writes the same storage as Name, but under its own property
	            // attributes: Edit site and no database column.
	            return base.Name;
	        }
	        set
	        {
	            base.Name = value;
	        }
	    }

	    [FxProperty(Label="!strPropertyFxDBObjectDescriptionLabel", NoDB = true, MinHeight= true, Multiline = true, Sites = FxPropertySites.Edit)]
	    public string DescriptionUI
	    {
	        get
	        {
	            return base.Description;
	        }
	        set
	        {
	            base.Description = value;
	        }
	    }
	    
		[FxProperty(Unique=true, NoUI = true)]
		public string InternalName
		{
			get { return this.internalName; }
			set
			{
				// SetDirty is called only on a real change, so assigning the same value keeps the
				// object clean.
				if (this.internalName != value)
				{
					this.internalName = value;
					this.SetDirty();
				}
			}
		}
        
		[FxProperty(Length=50, Encrypted = true, Sites = FxPropertySites.Edit)]
		public string Password
		{
			get { return this.password; }
			set
			{
				if (this.password != value)
				{
					this.password = value;
					this.SetDirty();
				}
			}
		}

		[FxProperty(Length=50, NoDB = true, Cloned = true, Encrypted = true, Sites = FxPropertySites.Edit)]
		public string ConfirmPassword
		{
			get { return this.confirmPassword; }
			set
			{
				if (this.confirmPassword != value)
				{
					// Not marked dirty: the confirmation is not stored, only compared in Validate.
					this.confirmPassword = value;
				}
			}
		}

		[FxProperty(Label = "!strPropertyFxSecurityGroupUserGroupLabel", Wrapper = FxPropertyWrapperStyle.Framed, ReferencedClass = typeof(FxSecurityGroup), Sites = FxPropertySites.All, Sort = true)]
		public FxReference Group
		{
			get { return group; }
			set 
			{
				if (!object.Equals(group, value))
				{
					group = value; 
					this.SetDirty();
				}
			}
		}

        protected override void PrepareForView()
        {
            // Copying the password makes the confirmation match, so an unchanged password passes
            // Validate. The events then let bound controls re-read the flags that depend on the
            // administrator test.
            this.ConfirmPassword = password;
            if (groupEnabledChanged != null)
                this.groupEnabledChanged(this, EventArgs.Empty);
            if (nameUIEnabledChanged != null)
                this.nameUIEnabledChanged(this, EventArgs.Empty);
            if (descriptionUIEnabledChanged != null)
                this.descriptionUIEnabledChanged(this, EventArgs.Empty);
            if (defUserTextVisibleChanged != null)
                this.defUserTextVisibleChanged(this, EventArgs.Empty);
                
            base.PrepareForView();
        }

		public override void AfterRead()
		{
			// The same copy happens after loading, for the same check in Validate.
			this.ConfirmPassword = password;
            base.AfterRead();
		}


		
		[FxProperty(NoDB = true, NoUI = true)]
		public bool GroupEnabled
		{
			get
			{
				// False for the administrator user. NameUIEnabled and DescriptionUIEnabled use the
				// same test.
				return (!this.IsAdministratorUser());
			}
		}
		
		public event EventHandler GroupEnabledChanged
		{
			add
			{
				this.groupEnabledChanged += value;
			}

			remove
			{
				this.groupEnabledChanged -= value;
			}
		}

        [FxProperty(NoUI = true, Length = 100, Sites= FxPropertySites.Tree | FxPropertySites.List | FxPropertySites.View | FxPropertySites.Filter)]
        public override string Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;
            }
            
        }
        
        [FxProperty(MinHeight = true, Multiline = true, Sites= FxPropertySites.Tree | FxPropertySites.List | FxPropertySites.View | FxPropertySites.Filter)]
        public override string Description
        {
            get { return base.Description; }
            set
            {
                base.Description = value;
            }
            
        }

		[FxProperty(NoDB = true, NoUI = true)]
		public bool NameUIEnabled
		{
			get
			{
				return (!this.IsAdministratorUser());
			}
		}

		public event EventHandler NameUIEnabledChanged
		{
			add
			{
				this.nameUIEnabledChanged += value;
			}

			remove
			{
				this.nameUIEnabledChanged -= value;
			}
		}

		[FxProperty(NoDB = true, NoUI = true)]
		public bool DescriptionUIEnabled
		{
			get
			{
				return (!this.IsAdministratorUser());
			}
		}

		public event EventHandler DescriptionUIEnabledChanged
		{
			add
			{
				this.descriptionUIEnabledChanged += value;
			}

			remove
			{
				this.descriptionUIEnabledChanged -= value;
			}
		}
        
        public override void Save(bool checkVersion)
        {
			// A user saved without an internal name takes its display name. Every save also sets
			// NewUserVersion3, which AssertExistence checks.
			if (string.IsNullOrEmpty(this.InternalName))
				this.InternalName = this.Name;
			this.NewUserVersion3 = true;
            base.Save(checkVersion);
        }

		public override string DenyDeletionMessage()
		{
			// The administrator user gets its own message, and other users get the base result.
			if (this.IsAdministratorUser())
				return "!strInfoDefaultUser";
			else
				return base.DenyDeletionMessage();
		}

		public override FxException Validate(bool throwException)
		{
			FxException exception = base.Validate(throwException);
			if (exception == null)
			{
				// Every stored user is loaded, and this user's Name is compared case-insensitively
				// with each other user's Name and InternalName. Example: a user with internal name
				// "Administrator" makes the name "administrator" taken. The object itself is
				// skipped through Equals.
				bool exists = false;
				FxCollection users = new FxCollection(typeof(FxSecurityUser));
                users.GetObjects();
				if (users.HaveObjects())
				{

					foreach (FxSecurityUser user in users.Objects)
					{
						if ((user.Name.ToLower() == this.Name.ToLower()) ||
							(user.InternalName.ToLower() == this.Name.ToLower()))
						{
							if (this.Equals(user) == false)
							{
								exists = true;
								break;
							}							
						}
					}
				}
				
				// The checks are ordered: a name clash wins over a password mismatch, and the
				// missing-group check runs only when both of those passed.
				if (exists)
					exception = new FxException("!strExceptionUserNameAlreadyExist");
				else if (this.password != this.confirmPassword)
					exception = new FxException("!strExceptionDifferentPassword");
				
				if (exception == null && this.group == null)
					exception = new FxException("!strExceptionSelectOneGroup");
					
				if (throwException)
				{
					// DiscardChanges runs just before the throw, and only when throwException is
					// true.
					if (exception != null)
					{
						this.DiscardChanges();
						throw exception;
					}	
				}
				
			}
			return exception;
		}

        internal bool IsAdministratorUser()
        {
            // Compares with the enum member's name, so the stored internal name must be exactly
            // that text, including case.
            return (this.internalName == DefaultUsers.Administrator.ToString());            
        }
		
		[FxProperty(NoDB = true, ForeColor=System.Drawing.KnownColor.LightSalmon, Wrapper = FxPropertyWrapperStyle.Transparent, Transparent = true, Multiline = true, Sites = FxPropertySites.Edit)]
		public string DefUserText
		{
			get 
			{
				// A null or empty text is replaced on read by the localized default message, so
				// setting an empty string brings the default back.
				if (string.IsNullOrEmpty(this.defUserText))
					this.defUserText = FxFramework.Framework.Translator.GetLocalizedString("!strInfoDefaultUser");
				return this.defUserText;
			}
			set 
			{
				this.defUserText = value;
			}
		}
		
		[FxProperty(NoDB = true, NoUI = true)]
		public bool DefUserTextVisible
		{
			get
			{
				return this.IsAdministratorUser();
			}
			// Assignments are ignored, and the value is always derived from IsAdministratorUser.
			set {}
		}

		public event EventHandler DefUserTextVisibleChanged
		{
			add
			{
				this.defUserTextVisibleChanged += value;
			}

			remove
			{
				this.defUserTextVisibleChanged -= value;
			}
		}

        [FxProperty(NoUI = true)]
        public bool NewUserVersion3
        {
            get { return this.newUserVersion3; }
            set
            {
                if (this.newUserVersion3 != value)
                {
                    this.newUserVersion3 = value;
                    this.SetDirty();
                }
            }
        }
        
		public override object GetPropertyValue(string property, ref bool find)
		{
			find = true;
			object value = null;
			// Names must equal the property names exactly. Unknown names fall through to the base
			// class, which sets find.
			switch (property)
			{
				case "InternalName":
					value = this.InternalName;
					break;
				case "Password":
					value = this.Password;
					break;
				case "Group":
					value = this.Group;
					break;
				case "ConfirmPassword":
					value = this.ConfirmPassword;
					break;
				case "NameUI":
					value = this.NameUI;
					break;
				case "DescriptionUI":
					value = this.DescriptionUI;
					break;
				case "DefUserText":
					value = this.DefUserText;
					break;
                case "NewUserVersion3":
                    value = this.NewUserVersion3;
                    break;
				default:
					find = false;
					break;
			}
			if (find == false)
				value = base.GetPropertyValue(property, ref find);
			return value;
		}

		public override bool SetPropertyValue(string property, object value)
		{
			bool find = true;
			// Values are cast directly, so a value of the wrong type throws InvalidCastException,
			// and null for NewUserVersion3 throws when unboxed.
			switch (property)
			{
				case "InternalName":
					this.InternalName = (string) value;
					break;
				case "Password":
					this.Password = (string) value;
					break;
				case "Group":
					this.Group = (FxReference) value;
					break;
				case "ConfirmPassword":
					this.ConfirmPassword = (string) value;
					break;
				case "NameUI":
					this.NameUI = (string) value;
					break;
				case "DescriptionUI":
					this.DescriptionUI = (string) value;
					break;
				case "DefUserText":
					this.DefUserText = (string) value;
					break;
                case "NewUserVersion3":
                    this.NewUserVersion3 = (bool) value;
                    break;
				default:
					find = false;
					break;
			}
			if (find == false)
				find = base.SetPropertyValue(property, value);
			return find;
		}
	}
}
