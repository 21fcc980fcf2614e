/*
 * Enumerates customer types, with NoCustom as 0, and marks the enum Localized through
 * FxEnumAttribute.
 */
using System.Security.Cryptography;
using CymeNix.Framework.Security;
using CymeNix.Framework.Reflection;
namespace CymeNix.Framework.Licenses
{
    [FxEnumAttribute(Localized = true)]
    public enum CustomerTypes
    {
        NoCustom, ZalleRen, Honeywell, Lorvivo
    }
}
