/*
 * Navigation state store that maps Guid keys to TAInitArguments entries.
 */
using Gandalf.Classes;
using System;

namespace Gandalf.ViewModels.OpenTok
{
    public class TAStateManager : NavigationStateManager<Guid, TAInitArguments>
    {
        public TAStateManager()
        {
        }
    }
}
