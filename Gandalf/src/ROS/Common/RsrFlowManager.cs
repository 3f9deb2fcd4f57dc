/*
 * Tracks request flows by Guid on top of NavigationStateManager and persists them through the
 * shared RsrRequestCache. Flows already in the cache are registered at construction. A newly
 * started flow is not written to the cache until SaveFlow adds it.
 */
using Gandalf.Classes;
using Gandalf.ROS.RSR;
using Model;
using MvvmCross.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gandalf.ROS.Common
{
    public class RsrFlowManager : NavigationStateManager<Guid, RsrFlow>
    {
        readonly RsrRequestCache cache;

        public RsrFlowManager() : base()
        {
            cache = ROSCacheHelper.RsrRequestCache;

            AddRange(cache.Items.Select(x => new KeyValuePair<Guid, RsrFlow>(x.Id, x)));
        }

        public IEnumerable<RsrFlow> SavedFlows => cache.Items.AsEnumerable();

        public RsrFlow StartNewRsrFlow(IMvxViewModel launcher)
        {
            if (launcher == null)
            {
                throw new ArgumentNullException(nameof(launcher));
            }

            // Creates the flow under a fresh Guid key, then stamps its creation time and the
            // launcher view model that started it.
            var result = StartNew(Guid.NewGuid());
            result.CreatedDate = DateTimeOffset.Now;
            result.Launcher = launcher;

            return result;
        }

        public void SaveFlow(RsrFlow flow)
        {
            // The Contains check stops a flow from being added twice. The cache is written even
            // when the flow was already present, so edits to a saved flow are persisted.
            if (!cache.Items.Contains(flow))
            {
                cache.Items.Add(flow);
            }
            cache.Save();
        }

        public void DeleteFlow(RsrFlow flow)
        {
            cache.Items.Remove(flow);
            cache.Save();
        }

        public static IMvxViewModel RsrResendRootViewModel { get; set; }
        public static IMvxViewModel RsrRequestFromEmptyRootViewModel { get; set; }
    }
}
