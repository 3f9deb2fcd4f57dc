/*
 * Plain exception type with a default constructor and a message constructor.
 */
using System;

namespace CyveZo.App.Model
{
    public class RFTFittingBlockException : Exception
    {
        public RFTFittingBlockException()
        {
        }

        public RFTFittingBlockException(string message) : base(message)
        {
        }
    }
}
