/*
 * Flags enumeration of optional add-ons; only None (zero) is defined.
 */
using System;
using Sysazo.Core;

namespace Sysazo.Lemoon.Model
{
    [Flags]
    public enum AddOn
    {
        None = 0,
    }
}
