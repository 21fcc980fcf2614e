/*
 * Builds, for one class and identity, what a client UI shows: column and tree-node property lists,
 * named sections of view/edit properties and commands, and toolbar and command palette command
 * lists. FilterClassProperties starts from the base class's already built session and keeps what
 * this class's attributes and access level still allow. It then adds this class's own readable
 * properties and FxCommand methods through AddUIProperty and AddUICommand, and may reorder
 * properties and sections by sort number. Those helpers share currentSection, so an item without a
 * section name joins the last selected section. Image and palette members load lazily, once, from
 * embedded resources.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Security;
namespace CymeNix.Framework.Reflection
{
	/// <summary>
	/// Information relative to a class. Specialization for client use.
	/// </summary>
	public class FxClientClassSessionInfo : FxClassSessionInfo
	{
		#region Properties

		/// <summary>
		/// List of property information (FxClassPropertyInfo) being displayed in columns.
		/// </summary>
		public IList ColumnProperties
		{
			get
			{
				return columnProperties;
			}
		}

		/// <summary>
		/// List of property information (FxClassPropertyInfo) being displayed in tree nodes.
		/// </summary>
		public IList NodeProperties
		{
			get
			{
				return nodeProperties;
			}
		}

		/// <summary>
		/// List of command information (FxClassCommandInfo) being displayed in a toolbar.
		/// </summary>
		internal IList ToolBarCommands
		{
			get
			{
				return toolBarCommands;
			}
		}

		/// <summary>
		/// List of command information (FxClassCommandInfo) being displayed in a command palette.
		/// </summary>
		internal IList CommandPaletteCommands
		{
			get
			{
				return commandPaletteCommands;
			}
		}

		#endregion
		#region Methods

		/// <summary>
		/// Removes class members the user is not allowed to access from lists.
		/// </summary>
		/// <param name="uiInfo">True to compute FxPropertyInfo lists; false to compute only FxClass* and FxCommand* attributes.</param>
		internal override void FilterClassProperties(bool uiInfo)
		{
			// When uiInfo is false only the base filtering runs, and every list here keeps its
			// previous value.
			base.FilterClassProperties(uiInfo);
			if (uiInfo)
			{
				// Section tables are rebuilt on every call with uiInfo true, so sections and lists
				// from an earlier call are discarded.
				sectionsByName = new Hashtable();
				sectionsByCreationOrder = new ArrayList();
				// A root class starts from one unnamed section, which is also the current one, so
				// properties and commands without a section name go there.
				if (ClassInfo.BaseClassInfo == null)
				{
					// no base
					columnProperties = new ArrayList();
					nodeProperties = new ArrayList();
					currentSection = new FxSectionInfo(string.Empty);
					sectionsByName.Add(currentSection.Name, currentSection);
					sectionsByCreationOrder.Add(currentSection);
					toolBarCommands = new ArrayList();
					commandPaletteCommands = new ArrayList();
				}
				else
				{
					// get base info
					columnProperties = new ArrayList();
					// Base lists are read directly, so the base class's session must already have
					// been filtered with uiInfo true, or these lists are null. An inherited
					// property is kept only if the attribute returned for this class still has the
					// List site.
					foreach (FxClientClassPropertyInfo cpInfo in ClassInfo.BaseClassInfo.ClientSessionInfo.columnProperties)
					{
						FxPropertyAttribute attribute = cpInfo.GetFxPropertyAttribute(ClassInfo);
						if ((attribute.Sites & FxPropertySites.List) == FxPropertySites.List)
						{
							columnProperties.Add(cpInfo);
						}
					}

					nodeProperties = new ArrayList();
					foreach (FxClientClassPropertyInfo cpInfo in ClassInfo.BaseClassInfo.ClientSessionInfo.nodeProperties)
					{
						FxPropertyAttribute attribute = cpInfo.GetFxPropertyAttribute(ClassInfo);
						if ((attribute.Sites & FxPropertySites.Tree) == FxPropertySites.Tree)
						{
							nodeProperties.Add(cpInfo);
						}
					}

					// Sections are copied as new FxSectionInfo objects, so additions for this
					// class leave the base's sections unchanged. Properties are kept only if they
					// have View or Edit for this class. Commands are kept only if this session's
					// AccessLevel contains every bit of their RequiredAccessLevel.
					foreach (FxSectionInfo sInfo in ClassInfo.BaseClassInfo.ClientSessionInfo.sectionsByCreationOrder)
					{
						FxSectionInfo sInfoNew = new FxSectionInfo(sInfo.Name);

						foreach (FxClientClassPropertyInfo cpInfo in sInfo.Properties)
						{
							FxPropertyAttribute attribute = cpInfo.GetFxPropertyAttribute(ClassInfo);
							if ((attribute.Sites & (FxPropertySites.View | FxPropertySites.Edit)) != 0)
							{
								sInfoNew.Properties.Add(cpInfo);
							}
						}

						foreach (FxClassCommandInfo commandInfo in sInfo.Commands)
						{
							if ((AccessLevel & commandInfo.FxCommandAttribute.RequiredAccessLevel) == commandInfo.FxCommandAttribute.RequiredAccessLevel)
							{
								sInfoNew.Commands.Add(commandInfo);
							}
						}

						// Column filtering check
						if(sInfoNew.Name == string.Empty || sInfoNew.Properties.Count > 0 || sInfoNew.Commands.Count > 0)
						{							
							// Kept: the unnamed section even when empty, so the lookup of the
							// empty name below finds it. Named sections left empty by filtering
							// are dropped.
							sectionsByCreationOrder.Add(sInfoNew);
							sectionsByName.Add(sInfoNew.Name, sInfoNew);						
						}
					}

					currentSection = (FxSectionInfo) sectionsByName[string.Empty];
					// ArrayList.Clone is a shallow copy: the command objects are shared with the
					// base session, but adding this class's commands leaves the base lists
					// unchanged.
					toolBarCommands = (ArrayList) ClassInfo.BaseClassInfo.ClientSessionInfo.toolBarCommands.Clone();
					commandPaletteCommands = (ArrayList) ClassInfo.BaseClassInfo.ClientSessionInfo.commandPaletteCommands.Clone();

				}

				// Own properties need a readable getter and ReadAccess in this session. Column use
				// also needs CanShowAsText. Tree use needs a collection or a property type derived
				// from FxDBObject. View or Edit puts the property into a section, and one property
				// can go to all three places.
				foreach (FxClientClassPropertyInfo cpInfo in ClassInfo.PropertiesByCreationOrder)
				{
					FxPropertyAttribute attribute = cpInfo.GetFxPropertyAttribute(ClassInfo);
					if (cpInfo.Property.CanRead && (cpInfo.AccessLevel & FxAccessLevel.ReadAccess) == FxAccessLevel.ReadAccess)
					{
						if (cpInfo.CanShowAsText && (attribute.Sites & FxPropertySites.List) == FxPropertySites.List)
						{
							columnProperties.Add(cpInfo);
						}
						if ((attribute.Sites & FxPropertySites.Tree) == FxPropertySites.Tree)
						{
							if (cpInfo.Type == FxPropertyType.FxCollection || cpInfo.Property.PropertyType.IsSubclassOf(typeof(FxDBObject)))
							{
								nodeProperties.Add(cpInfo);
							}
						}
						if ((attribute.Sites & (FxPropertySites.View | FxPropertySites.Edit)) != 0)
						{
							AddUIProperty(cpInfo, attribute);
						}
					}
				}

				// DeclaredOnly keeps inherited methods out; inherited commands were already taken
				// from the base session above.
				BindingFlags bfnf = (BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public);
				// If this is a core class - and this class is being intialized from the core object model, add NonPublic bindflag as well
				// This is done so that core classes can have 'non public' methods that are private helper functions
				// which can be included in the UIInfo so that they may be invoked via the UIRenderer
				if(ClassInfo.ClassType.Assembly == typeof(FxClassInfo).Assembly)
				{
					bfnf |= BindingFlags.NonPublic;
				}
				MethodInfo[] classMethods = ClassInfo.ClassType.GetMethods(bfnf);
				foreach (MethodInfo method in classMethods)
				{
					// Passing false means only an FxCommandAttribute declared on this method
					// itself counts.
					FxCommandAttribute cta = (FxCommandAttribute) Attribute.GetCustomAttribute(method, typeof(FxCommandAttribute), false);
					if (cta != null)
					{
						FxClassCommandInfo commandInfo = new FxClassCommandInfo(ClassInfo, method, cta);
						// fal starts as just the session's read bit, and ANDing with the access
						// the command's Permissions give this Identity can only clear it. The
						// command is shown only if that bit survives and AccessLevel contains
						// every bit of RequiredAccessLevel.
						FxAccessLevel fal = AccessLevel & FxAccessLevel.ReadAccess;
						if (commandInfo.Permissions != null)
						{
							fal &= commandInfo.Permissions.GetAccessLevelFor(Identity, fal, false);
						}
						if ((fal & FxAccessLevel.ReadAccess) == FxAccessLevel.ReadAccess
							&& (AccessLevel & commandInfo.FxCommandAttribute.RequiredAccessLevel) == commandInfo.FxCommandAttribute.RequiredAccessLevel)
						{
							AddUICommand(commandInfo);
						}
					}
				}

				// Second pass, after all items are placed. Within a section, properties are
				// reordered by SortNumber when HaveToSortSectionProperties asks for it. If any
				// section instead has its first two properties sharing one number, whole sections
				// are reordered.
				if(Sections != null && Sections.Count > 0)
				{
					bool setAnyNewOrders				= false;
					
					foreach(FxSectionInfo section in Sections)
					{
						// Sections without properties neither sort nor set the section-order flag.
						if(section.Properties == null || section.Properties.Count <= 0)
						{
							continue;
						}

						bool setNewOrder				= false;

						if(HaveToSortSectionProperties(section, ref setNewOrder))
						{
							// Each SortNumber is used as a slot index, so the numbers must be
							// exactly 0..n-1, each used once. A negative, too large or repeated
							// number discards the attempt and keeps creation order. Example:
							// numbers 2,0,1 give the order second, third, first property.
							object[] sorted			= new object[section.Properties.Count];
							for (int index=0; index<section.Properties.Count; index++)
							{
								int sortNumber = ((FxClassPropertyInfo) section.Properties[index]).FxPropertyAttribute.SortNumber;
								if (sortNumber < 0 || sortNumber >= section.Properties.Count || sorted[sortNumber] != null)
								{
									sorted = null;
									break;
								}
								sorted[((FxClassPropertyInfo) section.Properties[index]).FxPropertyAttribute.SortNumber] = section.Properties[index];
							}
							if(sorted != null)
							{
								// The same list object is refilled, so the section object and
								// sectionsByName keep pointing at it.
								section.Properties.Clear();
								foreach(object o in sorted)
								{
									section.Properties.Add(o);
								}
							}
						}

						if(setNewOrder)
						{
							setAnyNewOrders			= true;
						}
					}

					if(setAnyNewOrders)
					{
						// A section whose properties all share sort number k goes to slot k+1. The
						// others fill the free slots in their current order, starting at slot 0.
						object[] newSectionsOrder	= new object[Sections.Count];

						ArrayList tmpSections		= new ArrayList();
						foreach(FxSectionInfo info in Sections)
						{
							// Stays -1 for a section without properties or with differing sort
							// numbers.
							int sectionOrder		= -1;

							foreach(FxClientClassPropertyInfo property in info.Properties)
							{
								FxPropertyAttribute attr		= property.GetFxPropertyAttribute(ClassInfo);
								
								if(sectionOrder == -1)
								{
									sectionOrder		= attr.SortNumber;
								}
								else if(sectionOrder != attr.SortNumber)
								{
									sectionOrder		= -1;
									break;
								}
							}

							if(sectionOrder != -1)
							{
								// A number too large for the slot array cancels the whole section
								// reordering. Example with three sections: unnamed with mixed
								// numbers, A all 0, B all 1 gives A in slot 1 and B in slot 2. The
								// unnamed section fills slot 0, so the order is unnamed, A, B.
								// Were B all 2, slot 3 would not exist and the order stays
								// unchanged.
								if(sectionOrder + 1>= newSectionsOrder.Length)
								{
									newSectionsOrder		= null;
									break;
								}
								newSectionsOrder[sectionOrder + 1]		= info;
							}
							else
							{
								tmpSections.Add(info);
							}

						}

						if(newSectionsOrder != null)
						{
							foreach(FxSectionInfo info in tmpSections)
							{
								for(int sectCounter = 0; sectCounter < newSectionsOrder.Length; sectCounter++)
								{
									if(newSectionsOrder[sectCounter] == null)
									{
										newSectionsOrder[sectCounter]		= info;
										break;
									}
								}
							}

							// Only the display order changes; sectionsByName and currentSection
							// are untouched.
							sectionsByCreationOrder		= new ArrayList(newSectionsOrder);
						}
					}
				}
			}
		}
		#endregion
		#region Private Members
		/// <summary>
		/// Decides from at most the first two properties, using each property's attribute for this
		/// class. A negative first or second number returns false. Equal first and second numbers
		/// return false and set sortSections, marking the section as carrying one order as a whole.
		/// Differing numbers return true, asking for a sort within the section. One property
		/// returns false and leaves the flag unchanged. Example: 3,3 sets the flag; 1,0 returns
		/// true.
		/// </summary>
		private bool HaveToSortSectionProperties(FxSectionInfo section, ref bool sortSections)
		{
			bool res													= false;
			int prevOrder												= -1;

			foreach (FxClientClassPropertyInfo cpInfo in section.Properties)
			{
				FxPropertyAttribute attribute = cpInfo.GetFxPropertyAttribute(ClassInfo);

				if(attribute.SortNumber < 0)
				{
					res													= false;
					break;
				}

				if(prevOrder == attribute.SortNumber)
				{
					res													= false;
					sortSections										= true;
					break;
				}

				if(prevOrder != -1)
				{
					res													= true;
					break;
				}

				prevOrder												= attribute.SortNumber;
			}

			return res;
		}
		/// <summary>
		/// Filled by FilterClassProperties(true), and read also by the sessions of derived classes
		/// through ClientSessionInfo.
		/// </summary>
		private ArrayList columnProperties = null;
		private ArrayList nodeProperties = null;
		
		/// <summary>
		/// Name-to-section index, with the unnamed section under the empty string.
		/// sectionsByCreationOrder holds the same section objects in display order, and
		/// CheckCurrentSection adds new sections to both.
		/// </summary>
		private Hashtable sectionsByName = null;
		private ArrayList sectionsByCreationOrder = null;
		/// <summary>
		/// Section that AddUIProperty and AddUICommand append to; it changes only when an item
		/// names a section.
		/// </summary>
		internal FxSectionInfo currentSection = null;

		/// <summary>
		/// Replaced when FilterClassProperties runs with uiInfo true.
		/// </summary>
		private ArrayList toolBarCommands = new ArrayList();
		private ArrayList commandPaletteCommands = new ArrayList();

		#region Constructors

		/// <summary>
		/// Section and property lists stay null until FilterClassProperties is called with uiInfo
		/// true.
		/// </summary>
		internal FxClientClassSessionInfo(FxClassInfo classInfo, FxIdentity identity)
			: base(null, classInfo, identity)
		{
		}

		#endregion
		#region Methods

		/// <summary>
		/// Gets the section with the given name.
		/// </summary>
        /// <param name="name">Name of the required section. Use the empty string for general (non-sectioned) controls.</param>
		public FxSectionInfo GetSection(string name)
		{
			// The Hashtable indexer returns null for an unknown name, so callers get null rather
			// than an exception.
			return (FxSectionInfo) sectionsByName[name];
		}

		/// <summary>
		/// Gets all sections in their display order.
		/// </summary>
		public ICollection Sections
		{
			get
			{
				// Null before filtering. After section reordering this is a new list, while
				// sectionsByName is unchanged.
				return sectionsByCreationOrder;
			}
		}

		private void CheckCurrentSection(string itemSection)
		{
			// A null name keeps the current section, so the item joins the previous item's
			// section. An unknown name creates a section and appends it to the display order.
			if (itemSection != null)
			{
				currentSection = (FxSectionInfo) sectionsByName[itemSection];
				if (currentSection == null)
				{
					currentSection = new FxSectionInfo(itemSection);
					sectionsByName.Add(currentSection.Name, currentSection);
					sectionsByCreationOrder.Add(currentSection);
				}
			}
		}

		/// <summary>
		/// A Sectioned wrapper selects a section named after the property's Label instead of its
		/// Section. That section then also receives any later items with no section name.
		/// </summary>
		internal void AddUIProperty(FxClassPropertyInfo property, FxPropertyAttribute fxPropertyAttribute)
		{
			// Filter wrappers
			CheckCurrentSection(fxPropertyAttribute.Wrapper == FxPropertyWrapperStyle.Sectioned ? fxPropertyAttribute.Label : fxPropertyAttribute.Section);			
			currentSection.Properties.Add(property);			
		}

		internal void AddUICommand(FxClassCommandInfo command)
		{
			// A command can appear in the toolbar, the palette, both or neither, and is always
			// added to a section as well.
			if ((command.FxCommandAttribute.Sites & FxCommandSites.ToolBar) == FxCommandSites.ToolBar)
			{
				toolBarCommands.Add(command);
			}
			if ((command.FxCommandAttribute.Sites & FxCommandSites.CommandPalette) == FxCommandSites.CommandPalette)
			{
				commandPaletteCommands.Add(command);
			}
			CheckCurrentSection(command.FxCommandAttribute.Section);
			currentSection.Commands.Add(command);
		}
		#endregion

		#region Command palette support

		/// <summary>
		/// Cached results of the lazy lookups below. The Sought flags record that a lookup ran,
		/// even when it found nothing.
		/// </summary>
		private Image commandImages = null;
		private bool commandImagesSought = false;
		private Bitmap commandPalette = null;
		private Bitmap alternateCommandPalette = null;
		private Size commandPaletteSize = Size.Empty;
		private Hashtable commandPaletteCommandInfos = null;
		private bool commandPaletteSought = false;

		/// <summary>
		/// Optional image strip containing images for the commands of this class palette (toolbar or drop-down list).
		/// </summary>
		public Image CommandImages
		{
			get
			{
				// The flag is set before loading, so a missing image is not searched for again.
				if (!commandImagesSought)
				{
					commandImagesSought = true;
					string root = @"\Images\";
					string name = ClassInfo.FxClassAttribute.CommandImage;
					// Without a CommandImage name in FxClassAttribute, the file name is the
					// class's type name plus Commands.png, looked up under the class namespace
					// plus .Images.
					name = name == null ? ClassInfo.ClassType.Name + "Commands.png" : name;
					using (Stream stream = FxFramework.Framework.GetResourceStream(ClassInfo.ClassType.Assembly, ClassInfo.ClassType.Namespace.ToString() + ".Images", name, root, false))
					{
						if (stream != null)
						{
							commandImages = FxClassInfo.LoadBitmapCopy(stream);
						}
					}
				}
				return commandImages;
			}
		}

		/// <summary>
		/// Optional image containing the commands of this class palette inside a command palette.
		/// </summary>
		public Bitmap CommandPalette
		{
			get
			{
				if (!commandPaletteSought)
				{
					SearchPalette();
				}
				return commandPalette;
			}
		}

		/// <summary>
		/// Optional image containing the commands of this class palette inline (vertical text) inside a command palette.
		/// </summary>
		public Bitmap AlternateCommandPalette
		{
			get
			{
				if (!commandPaletteSought)
				{
					SearchPalette();
				}
				return alternateCommandPalette;
			}
		}

		private void SearchPalette()
		{
			Rectangle palretteBackgroundRect = Rectangle.Empty;
			// Number of images in each command's strip, taken from the class attribute's
			// PaletteStates.
			int paletteStates = 1 + 4 * ClassInfo.FxClassAttribute.PaletteStates;
			commandPaletteSought = true;
			string root = @"\Images\";
			// The palette image is a vertical stack of 3 + 4 × PaletteStates equal bands. Band 1
			// supplies each command's first image, band 2 is a map whose colors mark command
			// areas, and bands from 3 on supply further images.
			Stream stream = FxFramework.Framework.GetResourceStream(ClassInfo.ClassType.Assembly, ClassInfo.ClassType.Namespace.ToString() + ".Images", ClassInfo.ClassType.Name + "CommandPalette.png", root, false);
			if (stream != null)
			{
				commandPalette = new Bitmap(stream);
				commandPaletteSize = commandPalette.Size;
				// Example: with PaletteStates 1 and an image 140 pixels high, each band is 140 / 7
				// = 20 pixels; integer division drops any remainder.
				commandPaletteSize.Height /= 3 + 4 * ClassInfo.FxClassAttribute.PaletteStates;
				Hashtable paletteIndices = null;
				// For an indexed image, each distinct RGB value in the palette gets a running
				// number in palette order, and that number becomes the map key. Otherwise the RGB
				// value itself is the key.
				if (commandPalette.Palette != null && commandPalette.Palette.Entries.Length > 0)
				{
					paletteIndices = new Hashtable();
					foreach (Color entry in commandPalette.Palette.Entries)
					{
						int colorValue = entry.ToArgb() & 0x00FFFFFF;
						if (!paletteIndices.Contains(colorValue))
						{
							paletteIndices.Add(colorValue, paletteIndices.Count);
						}
					}
				}
				commandPaletteCommandInfos = new Hashtable();
				// Scans the map band without its outer one-pixel border. Pixels whose RGB is zero,
				// whatever their alpha, mark no command.
				for (int y = 1; y < commandPaletteSize.Height - 1; y++)
				{
					for (int x = 1; x < commandPaletteSize.Width - 1; x++)
					{
						int colorValue = commandPalette.GetPixel(x, y + 2 * commandPaletteSize.Height).ToArgb() & 0x00FFFFFF;
						if (colorValue != 0)
						{
							if (paletteIndices != null)
							{
								object colorIndex = paletteIndices[colorValue];
								if (colorIndex != null)
								{
									colorValue = (Int32) colorIndex;
								}
							}
							FxPaletteCommandInfo info = null;
							// Each key's Bounds grows to the smallest rectangle holding all its
							// pixels, in band-local coordinates. Example: pixels (6,2) then (3,4)
							// give (6,2,1,1), then X 3, Y 2, width 7 - 3 = 4 and height 5 - 2 = 3.
							if (!commandPaletteCommandInfos.Contains(colorValue))
							{
								info = new FxPaletteCommandInfo();
								info.Bounds = new Rectangle(x, y, 1, 1);
								commandPaletteCommandInfos[colorValue] = info;
							}
							else
							{
								info = (FxPaletteCommandInfo) commandPaletteCommandInfos[colorValue];
								Rectangle bounds = info.Bounds;
								int right = bounds.Right;
								int bottom = bounds.Bottom;
								bounds.X = Math.Min(bounds.X, x);
								bounds.Y = Math.Min(bounds.Y, y);
								bounds.Width = Math.Max(right, x + 1) - bounds.X;
								bounds.Height = Math.Max(bottom, y + 1) - bounds.Y;
								info.Bounds = bounds;
							}
						}
					}
				}

				foreach (FxPaletteCommandInfo commandInfo in commandPaletteCommandInfos.Values)
				{
					// Each command gets a 24-bit strip built from the same rectangle in successive
					// bands, laid side by side: band 1 first, then bands 3, 4 and onward.
					commandInfo.Images = new Bitmap(commandInfo.Bounds.Width * paletteStates, commandInfo.Bounds.Height, PixelFormat.Format24bppRgb);
					Rectangle sourceRect = commandInfo.Bounds;
					sourceRect.Offset(0, commandPaletteSize.Height);
					Rectangle destRect = new Rectangle(Point.Empty, commandInfo.Bounds.Size);
					using (Graphics graph = Graphics.FromImage(commandInfo.Images))
					{
						graph.DrawImage(commandPalette, destRect, sourceRect, GraphicsUnit.Pixel);
						sourceRect.Offset(0, commandPaletteSize.Height * 2);
						Rectangle tmpRect = commandInfo.Bounds;
						destRect.Offset(tmpRect.Width, 0);
						
						for (int paletteCounter=0; paletteCounter < paletteStates; paletteCounter++)
						{
							graph.DrawImage(commandPalette, destRect, sourceRect, GraphicsUnit.Pixel);
							sourceRect.Offset(0, commandPaletteSize.Height);
							Rectangle tmpRect2 = commandInfo.Bounds;
							destRect.Offset(tmpRect2.Width, 0);
						}

					}
					// Stored Bounds end up one pixel up and left of the scanned rectangle.
					palretteBackgroundRect = commandInfo.Bounds;
					palretteBackgroundRect.Offset(-1, -1);
					commandInfo.Bounds = palretteBackgroundRect;
				}
			}
			stream = FxFramework.Framework.GetResourceStream(ClassInfo.ClassType.Assembly, ClassInfo.ClassType.Namespace.ToString() + ".Images", ClassInfo.ClassType.Name + "AlternateCommandPalette.png", root, false);
			// The alternate image is cut only when the main palette was found, reusing its command
			// rectangles and band height.
			if (stream != null && commandPaletteCommandInfos != null)
			{
				alternateCommandPalette = new Bitmap(stream);
				foreach (FxPaletteCommandInfo commandInfo in commandPaletteCommandInfos.Values)
				{
					palretteBackgroundRect = commandInfo.Bounds;
					// Bounds are moved back to the scanned rectangle before copying and shifted by
					// (-1, -1) again afterwards, so both paths leave the same Bounds.
					palretteBackgroundRect.Offset(1, 1);
					commandInfo.Bounds = palretteBackgroundRect;
					commandInfo.AlternateImages = new Bitmap(commandInfo.Bounds.Width * paletteStates, commandInfo.Bounds.Height, PixelFormat.Format24bppRgb);
					Rectangle sourceRect = commandInfo.Bounds;
					sourceRect.Offset(0, commandPaletteSize.Height);
					Rectangle destRect = new Rectangle(Point.Empty, commandInfo.Bounds.Size);
					using (Graphics graph = Graphics.FromImage(commandInfo.AlternateImages))
					{
						graph.DrawImage(alternateCommandPalette, destRect, sourceRect, GraphicsUnit.Pixel);
						sourceRect.Offset(0, commandPaletteSize.Height * 2);
						Rectangle tmpRect = commandInfo.Bounds;
						destRect.Offset(tmpRect.Width, 0);

						for (int paletteCounter = 0; paletteCounter < paletteStates; paletteCounter++)
						{
							graph.DrawImage(alternateCommandPalette, destRect, sourceRect, GraphicsUnit.Pixel);
							sourceRect.Offset(0, commandPaletteSize.Height);
							destRect.Offset(commandInfo.Bounds.Width, 0);
						}
					}
					palretteBackgroundRect = commandInfo.Bounds;
					palretteBackgroundRect.Offset(-1, -1);
					commandInfo.Bounds = palretteBackgroundRect;
				}
			}
		}

		/// <summary>
		/// Band size computed by SearchPalette; Size.Empty when no palette image was found.
		/// </summary>
		public Size CommandPaletteSize
		{
			get
			{
				if (!commandPaletteSought)
				{
					SearchPalette();
				}
				return commandPaletteSize;
			}
		}

		/// <summary>
		/// Keys are palette running numbers or RGB values, as chosen in SearchPalette; null when no
		/// palette image was found.
		/// </summary>
		public IDictionary CommandPaletteCommandInfos
		{
			get
			{
				if (!commandPaletteSought)
				{
					SearchPalette();
				}
				return commandPaletteCommandInfos;
			}
		}
		#endregion
	}

	/// <summary>
	/// Holds one palette command's rectangle and its image strips, as filled in by SearchPalette.
	/// </summary>
	public class FxPaletteCommandInfo
	{
		private Rectangle bounds;
		public Rectangle Bounds
		{
			get
			{
				return bounds;
			}
			set
			{
				bounds = value;
			}
		}

		private Bitmap images;
		public Bitmap Images
		{
			get
			{
				return images;
			}
			set
			{
				images = value;
			}
		}

		private Bitmap alternateImages;
		public Bitmap AlternateImages
		{
			get
			{
				return alternateImages;
			}
			set
			{
				alternateImages = value;
			}
		}

		public FxPaletteCommandInfo()
		{
		}
	}
	#endregion
}
