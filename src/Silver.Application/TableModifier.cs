/*
 * Names the three kinds of change a table modification can make: adding, altering or dropping.
 */
using System;
using System.ComponentModel.Design;

namespace Silver.Application
{
    #region Enum: TableModifier

    /// <summary>
    /// Possible table modifiers
    /// </summary>
    public enum TableModifier
    {
        ADD,
        ALTER,
        DROP
    }

    #endregion Enum: TableModifier

}
