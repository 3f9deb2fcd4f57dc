/*
 * Declares an event carrying a rule's result of type TResult.
 */
using System;

namespace Gandalf.Managers.StartupManager.Rules
{
    public interface IRuleCompletion<TResult>
    {
        event EventHandler<TResult> OnCompletion;
    }
}
