/*
 * Rebuilds an enum value as an int by OR-ing each defined member that shares a bit with it.
 */
using System;

namespace VoxelBusters.Utility
{
    public static class EnumerationExtensions
    {
        #region Static methods

        public static int GetValue(this Enum _enum)
        {
            var _value          = 0;
            var _enumType       = _enum.GetType();

            foreach (var _eachValue in Enum.GetValues(_enumType))
            {
                // With A=1, B=2, C=4 and the value 13, this gives 1|4=5 and drops the undefined 8.
                // A zero member never matches. The (int) casts require an int-based enum.
                if (((int)(object)_enum & (int)_eachValue) != 0)
                {
                    _value |= (int)_eachValue;
                }
            }

            return _value;
        }

        #endregion
    }
}
