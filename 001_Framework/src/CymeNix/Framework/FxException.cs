/*
 * Lists the kinds of resource descriptions, from ObjectName at 0 to Unknown at 12, each with its
 * own distinct value.
 */
using System.Windows.Forms;
using CymeNix.Framework.Reflection;
using CymeNix.Framework.Licenses;
using CymeNix.Framework.Security;
namespace CymeNix.Framework
{
	public enum ResourcesDescriptionTypes
	{
		ObjectName, CollectionName, ClassDescription, EnumValueLabel, PermissionName, PermissionDescription,
		SectionLabel, PropertyLabel, CommandCaption, ExceptionMessage, WindowCaption, WindowMessage, Unknown
	}
}
