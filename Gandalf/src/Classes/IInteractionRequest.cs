/*
 * Exposes one Raised event so subscribers learn that a request occurred.
 */
using System;

namespace Gandalf.Classes
{
    public interface IInteractionRequest
    {
        event EventHandler Raised;
    }
}
