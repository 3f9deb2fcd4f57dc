/*
 * Exception type with no message or data beyond the base Exception.
 */
using System;

namespace Model.Managers.Scanning
{
    public class BleScanFoundP4P5Exception : Exception
    {
        public BleScanFoundP4P5Exception()
        {

        }
    }
}
