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
        EqualsOperator = IsEqualTo
    }
}
