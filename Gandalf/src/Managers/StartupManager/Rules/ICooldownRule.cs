/*
 * Exposes a rule's cooldown length in milliseconds as a 64-bit integer.
 */
using System;
namespace Gandalf.Managers.StartupManager.Rules
{
    public interface ICooldownRule
    {
        Int64 CooldownTimeMs { get; }
    }
}
