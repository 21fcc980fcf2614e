using System;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CymeNix.Framework;
using CymeNix.Framework.Database;
using System.Resources;

namespace CymeNix.Framework.Reflection {
	/// <summary>
	/// Per-enum metadata: database table mapping, localized labels and icons from an image strip.
	/// </summary>
	public class FxEnumInfo {
		private FxReflector reflector;
		private FxEnumAttribute fxEnumAttribute;
		private FlagsAttribute flagsAttribute;
		private Type enumType;
		private int[] imageListIndex;
		private bool indexLookedFor;

		internal FxEnumAttribute FxEnumAttribute {
			get {
				return this.fxEnumAttribute;
			}
		}

		internal FlagsAttribute FlagsAttribute {
			get {
				return this.flagsAttribute;
			}
		}

		internal Type EnumType {
			get {
				return this.enumType;
			}
		}

		/// <summary>
		/// An enum maps to a table only when its attribute gives a table name, set explicitly or
		/// defaulted from DBTable.
		/// </summary>
		internal bool IsTable {
			get {
				return this.fxEnumAttribute != null && this.fxEnumAttribute.TableName != null;
			}
		}

		internal bool CanReference(bool ignoreFlagsAttribute) {
			return IsTable && (ignoreFlagsAttribute || this.flagsAttribute == null);
		}

		internal string TableName {
			get {
				if(!IsTable) {
					return null;
				}
				return this.fxEnumAttribute.TableName;
			}
		}

		private System.Drawing.Size iconSize = System.Drawing.Size.Empty;

		internal FxEnumInfo(FxReflector reflector, Type enumType, FxEnumAttribute fxEnumAttribute) {
			this.reflector = reflector;
			this.enumType = enumType;
			// With no attribute passed or declared, an empty FxEnumAttribute is used so later
			// member accesses never see null.
			if(fxEnumAttribute == null) {
				fxEnumAttribute = (FxEnumAttribute)Attribute.GetCustomAttribute(enumType, typeof(FxEnumAttribute), false);
				if(fxEnumAttribute == null) {
					fxEnumAttribute = new FxEnumAttribute();
				}
			}
			this.fxEnumAttribute = fxEnumAttribute;
			// DBTable without a name takes the enum's type name as the table name.
			if(fxEnumAttribute.DBTable && fxEnumAttribute.TableName == null) {
				fxEnumAttribute.TableName = enumType.Name;
			}
			this.flagsAttribute = (FlagsAttribute)Attribute.GetCustomAttribute(enumType, typeof(FlagsAttribute), true);
			reflector.AddEnum(this);
		}

		internal void CheckDBTable(OleDbConnection connection) {
			#region Table
			// Schema restrictions run catalog, schema, table name, table type; any row means the
			// table already exists.
			using(DataTable tables = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, TableName, "TABLE" })) {
				if(tables.Rows.Count > 0) {
					CheckDBFields(connection);
				}
				else {
					// Uniqueness is on Name for plain enums and on InternalName for localized
					// ones.
					string sqlText = "CREATE TABLE [" + TableName + "] (Id INTEGER NOT NULL PRIMARY KEY, Name VARCHAR(250) NOT NULL";
					if(!fxEnumAttribute.Localized) {
						sqlText += " UNIQUE";
					}
					if(fxEnumAttribute.Localized) {
						sqlText += ", InternalName VARCHAR(250) NOT NULL UNIQUE";
					}
					sqlText += ")";
					using(OleDbCommand command = new OleDbCommand(sqlText, connection)) {
						FxDatabase.ExecuteNonQuery(command);
					}
				}
			}
			#endregion Table

			#region Data
			// Only Ids missing from the table are inserted; existing rows are never updated.
			foreach(object enumValue in Enum.GetValues(this.enumType)) {
				string sqlText = "SELECT COUNT(Id) FROM [" + TableName + "] WHERE Id = " + (int)enumValue;
				int count;
				using(OleDbCommand command = new OleDbCommand(sqlText, connection)) {
					count = (int)FxDatabase.ExecuteScalar(command);
				}
				if(count == 0) {
					sqlText = "INSERT INTO [" + TableName + "] (Id, Name";
					if(fxEnumAttribute.Localized) {
						sqlText += ", InternalName";
					}
					sqlText += ") VALUES (?, ?";
					if(fxEnumAttribute.Localized) {
						sqlText += ", ?";
					}
					sqlText += ")";
					using(OleDbCommand command = new OleDbCommand(sqlText, connection)) {
						// OleDb binds "?" by position, so parameters must be added in column
						// order.
						OleDbParameter param = new OleDbParameter("@Id", OleDbType.Integer);
						param.Value = (int)enumValue;
						command.Parameters.Add(param);
						if(fxEnumAttribute.Localized) {
							OleDbParameter param2 = new OleDbParameter("@Name", OleDbType.VarWChar);
							object[] formatParams;
							string format = GetValueLabel(enumValue, out formatParams);
							param2.Value = FxFramework.Framework.Translator.GetLocalizedString(format, formatParams);
							command.Parameters.Add(param2);
						}
						// For a non-localized enum this is the second parameter, so Name receives
						// the member name.
						OleDbParameter param3 = new OleDbParameter("@InternalName", OleDbType.VarWChar);
						param3.Value = Enum.GetName(enumType, enumValue);
						command.Parameters.Add(param3);
						count = FxDatabase.ExecuteNonQuery(command);
					}
				}
			}
			#endregion Data
		}

		private void CheckDBFields(OleDbConnection connection) {
			using(DataTable columns = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, TableName })) {
				bool hasIdField = false, hasNameField = false, hasInternalNameField = false;
				foreach(DataRow column in columns.Rows) {
					string columnName = (string)column["COLUMN_NAME"];
					hasIdField |= (columnName == "Id");
					hasNameField |= (columnName == "Name");
					hasInternalNameField |= (columnName == "InternalName");
				}
				// ALTER adds only the missing columns; existing ones are left unchanged.
				if(!hasIdField || !hasNameField || (fxEnumAttribute.Localized && !hasInternalNameField)) {
					string addText = null;
					if(!hasIdField) {
						addText = "Id INTEGER NOT NULL PRIMARY KEY";
					}
					if(!hasNameField) {
						if(addText != null) {
							addText += ", ";
						}
						addText += "Name VARCHAR(250) NOT NULL";
						if(!fxEnumAttribute.Localized) {
							addText += " UNIQUE";
						}
					}
					if(fxEnumAttribute.Localized && !hasInternalNameField) {
						if(addText != null) {
							addText += ", ";
						}
						addText += "InternalName VARCHAR(250) NOT NULL UNIQUE";
					}
					addText = "ALTER TABLE [" + TableName + "] ADD " + addText;
					using(OleDbCommand command = new OleDbCommand(addText, connection)) {
						FxDatabase.ExecuteNonQuery(command);
					}
				}
			}
		}

		public static string _GetValueLabel(object _value) {
			return FxFramework.Framework.Reflector.GetEnumInfo(_value.GetType()).GetValueLabel(_value);
		}

		public static string _GetValueLabel(object _value, out object[] formatParams) {
			return FxFramework.Framework.Reflector.GetEnumInfo(_value.GetType()).GetValueLabel(_value, out formatParams);
		}

		public Image GetValueIcon(object _value) {
			Image returnIcon = null;
			// Requires the reflector to be an FxClientReflector; any other type throws here.
			FxClientReflector reflector = (FxClientReflector)FxFramework.Framework.Reflector;
			// A single load attempt: the flag is set before loading, so a missing strip is not
			// retried.
			if(!indexLookedFor) {
				LoadIconsFromResourse(_value, reflector);
			}
			if(imageListIndex != null) {
				int i = 0;
				foreach(object valueEnum in Enum.GetValues(enumType)) {
					// Unboxing to int works only for int-based enums; other underlying types
					// throw.
					int iValue = (int)valueEnum;
					int iType = (int)_value;
					if(flagsAttribute != null) {
						// A zero member matches only zero; any other member matches when all its
						// bits are set. The first match in GetValues order wins.
						if((iValue == 0 ? iType == 0 : (iType & iValue) == iValue)) {
							returnIcon = reflector.GetIcon(imageListIndex[i], iconSize.Height);
							break;
						}
					}
					else {
						if(iType == iValue) {
							returnIcon = reflector.GetIcon(imageListIndex[i], iconSize.Height);
							break;
						}
					}
					i++;
				}
			}
			return returnIcon;
		}

		/// <summary>
		/// Returns -1 when there is no strip or no member matches.
		/// </summary>
		public int GetValueIconIndex(object _value) {
			int returnIconIndex = -1;
			FxClientReflector reflector = (FxClientReflector)FxFramework.Framework.Reflector;
			if(!indexLookedFor) {
				LoadIconsFromResourse(_value, reflector);
			}
			if(imageListIndex != null) {
				int i = 0;
				foreach(object valueEnum in Enum.GetValues(enumType)) {
					int iValue = (int)valueEnum;
					int iType = (int)_value;
					if(flagsAttribute != null ? (iValue == 0 ? iType == 0 : (iType & iValue) == iValue) : iType == iValue) {
						returnIconIndex = i;
						break;
					}
					i++;
				}
			}
			return returnIconIndex;
		}

		private void LoadIconsFromResourse(object _value, FxClientReflector reflector) {
			indexLookedFor = true;
			string path = "\\Images\\";
			// Strip frames must follow the order of Enum.GetValues, since frame i is paired with
			// the i-th value.
			using(Stream stream = FxFramework.Framework.GetResourceStream(enumType.Assembly, enumType.Namespace + ".Images", enumType.Name + ".png", path, false)) {
				if(reflector != null && stream != null) {
					using(Image iconStrip = Image.FromStream(stream)) {
						// Icons are square, with the side equal to the strip height; a 16x48 strip
						// gives three 16x16 icons.
						iconSize = new Size(iconStrip.Height, iconStrip.Height);
						using(ImageList imageList = new ImageList()) {
							imageList.ColorDepth = ColorDepth.Depth32Bit;
							imageList.Images.Add(new Bitmap(iconSize.Width, iconSize.Height));
							imageList.Images.AddStrip(iconStrip);
							imageList.Images.RemoveAt(0);

							imageListIndex = new int[imageList.Images.Count];
							for(int i = 0; i < imageList.Images.Count; i++) {
								using(Stream mStream = new MemoryStream()) {
									imageList.Images[i].Save(mStream, System.Drawing.Imaging.ImageFormat.Png);
									imageListIndex[i] = reflector.AddIcon(mStream, false);
								}
							}
						}
					}
				}
			}
		}

		public string GetValueLabel(object _value) {
			object[] formatParams;
			string returnString = GetValueLabel(_value, out formatParams);
			return returnString;
		}

		public string GetValueLabel(object _value, out object[] formatParams) {
			string formatString = null;
			formatParams = null;
			if(this.flagsAttribute == null) {
				// A plain enum yields a single translation key with no format parameters.
				formatString = FxTranslator.LocalizablePrefix + "Enum" + this.enumType.Name + Enum.GetName(this.enumType, _value);
			}
			else {
				ArrayList alFormatParams = null;
				int formatPos = 0;
				int iType = (int)_value;
				int lastValue = -1;
				// GetValues sorts by value, so aliases are adjacent and comparing with the last
				// value is enough.
				foreach(object _valueFlag in Enum.GetValues(this.enumType)) {
					int iValue = (int)_valueFlag;
					// Los alias de un valor (mismo valor, otro nombre) no se repiten en la etiqueta
					if(iValue != lastValue && (iValue == 0 ? iType == 0 : (iType & iValue) == iValue)) {
						lastValue = iValue;
						string formatParam = FxTranslator.LocalizablePrefix + "Enum" + this.enumType.Name + Enum.GetName(this.enumType, _valueFlag);
						// For flags A and B this gives "{0}, {1}" with both keys as parameters,
						// and a third flag appends ", {2}". A single flag returns its key
						// directly, and no match returns null.
						if(formatString == null) {
							formatString = formatParam;
						}
						else if(alFormatParams == null) {
							alFormatParams = new ArrayList();
							alFormatParams.Add(formatString);
							alFormatParams.Add(formatParam);
							formatString = "{0}, {1}";
							formatPos = 2;
						}
						else {
							formatString += ", {" + formatPos + "}";
							formatPos++;
							alFormatParams.Add(formatParam);
						}
					}
				}
				if(alFormatParams != null) {
					formatParams = alFormatParams.ToArray();
				}
			}
			return formatString;
		}
	}
}
