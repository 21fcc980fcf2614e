/*
 * Comparison operators numbered 0 to 9, from Contains to Matches. The later members, such as Like
 * for Matches and Different for IsNotEqualTo, are aliases of those ten values.
 */
using System;

namespace CymeNix.Framework
{
    [FxEnum(Localized = true)]
    [Serializable]
    public enum FxOperator
    {
        Contains,
        IsEqualTo,
        IsNotEqualTo,
        IsGreaterThan,
        IsGreaterThanOrEqualTo,
        IsLessThan,
        IsLessThanOrEqualTo,
        StartsWith,
        EndsWith,
        Matches,
        EqualsOperator = IsEqualTo,
        Equals = IsEqualTo, Equal = IsEqualTo, NotEqual = IsNotEqualTo, Different = IsNotEqualTo, Distinct = IsNotEqualTo,
        SmallerThan = IsLessThan, SmallerThanEQ = IsLessThanOrEqualTo, LessEqual = IsLessThanOrEqualTo, Like = Matches
    }
}
