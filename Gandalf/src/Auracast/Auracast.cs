/*
 * The event argument types carry a scan or stream status code. The factory builds the Auracast
 * manager after fetching the hearing model singleton it needs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.App.Common;
using CyveZo.App.Model;

namespace Gandalf.Auracast;

public class AuracastScanStatusEventArgs : EventArgs
{
    public ScanningStatusCodes Code { get; set; }
}

public class AuracastStreamStatusEventArgs : EventArgs
{
    public StreamStatusCodes Code { get; set; }
}


public class AuracastManagerFactory : IManagerFactory
{
    public async Task<object> CreateInstance()
    {
        var hearingModel = await Singleton.Get<IHearingModel>();
        return await Task.FromResult((object)new AuracastManager(hearingModel));
    }

    /// <summary>
    /// Declares the hearing model as a dependency so it exists before CreateInstance requests it.
    /// </summary>
    public List<Type> Dependencies => new() { (typeof(IHearingModel)) };
    public ManagerInitializationMode InitializationMode => ManagerInitializationMode.Foreground;
}
