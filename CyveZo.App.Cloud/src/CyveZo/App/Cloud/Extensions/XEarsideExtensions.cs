/*
 * Maps the common-library EarSide back to Earside, with Binaural becoming Both; any other value
 * throws IndexOutOfRangeException.
 */
using CyveZo.XPlatform.Common;
using System;
using Model;

namespace Cloud.Extensions
{
    internal static class XEarsideExtensions
    {
        public static Earside ToEarSide(this EarSide side)
        {
            switch (side)
            {
                case EarSide.Left:
                    return Earside.Left;
                case EarSide.Right:
                    return Earside.Right;
                case EarSide.Binaural:
                    return Earside.Both;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
}
