namespace Gandalf.ROS.RSR
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Classes;
    using Common;
    using static Classes.DemoModeHelper;

    /// <summary>
    /// Defines an <see cref="RsrRequestCache"/>.
    /// </summary>
    public class RsrRequestCache : AbstractItemCache<RsrFlow>
    {
        /// <summary>
        /// Real requests and demo requests persist to separate files, so demo data never mixes with
        /// real requests.
        /// </summary>
        private const string LocalDataFileName = "RsrRequestItemCache.json";

        /// <summary>
        /// Initializes a new instance of the <see cref="RsrRequestCache"/> class.
        /// </summary>
        public RsrRequestCache()
            : this(LocalDataFileName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RsrRequestCache"/> class.
        /// </summary>
        /// <param name="filename">The filename.</param>
        protected RsrRequestCache(string filename)
            : base(filename)
        {
            // Load is virtual and is called from the constructor, so a derived override runs
            // before that derived class's own constructor body.
            this.Items = this.Load();
        }

        /// <summary>
        /// Gets the active items for the current configured hearings aids.
        /// </summary>
        /// <value>
        /// The active items.
        /// </value>
        public IEnumerable<RsrFlow> ActiveItems => IsInDemoMode
            ? this.Items
            : this.Items.Where(x => x.LeftHiIdAsString == ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HILeftInfo?.HIIDAsString || x.RightHiIdAsString == ROSCacheHelper.CloudManager.CurrentRegistrationInfo.HIRightInfo?.HIIDAsString);

        /// <inheritdoc/>
        protected override bool AreSameIdentity(RsrFlow a, RsrFlow b)
        {
            // Identity is only the Guid Id. Two flows with equal content but different Ids are
            // treated as different items.
            return a.Id == b.Id;
        }
    }

    /// <summary>
    /// Defines an <see cref="DemoRsrRequestCache"/>.
    /// </summary>
    public class DemoRsrRequestCache : RsrRequestCache
    {
        private const string LocalDataFileName = "DemoRsrRequestItemCache.json";

        /// <summary>
        /// Initializes a new instance of the <see cref="DemoRsrRequestCache"/> class.
        /// </summary>
        public DemoRsrRequestCache()
            : base(LocalDataFileName)
        {
            // The demo file is written at once, so the demo item added when the cache is empty is
            // persisted right away.
            this.Save();
        }

        /// <inheritdoc/>
        protected override ObservableCollection<RsrFlow> Load()
        {
            // A missing or unreadable file gives null, which is treated like an empty cache so the
            // demo item is still added.
            var result = base.Load() ?? new ObservableCollection<RsrFlow>();
            if (result.Count < 1)
            {
                this.AddDemoItems(result);
            }

            return result;
        }

        /// <summary>
        /// This adds one muffled-sound request in the Sent state, with an empty auto-reply text and
        /// a fresh Id and timestamp each time it is seeded.
        /// </summary>
        private void AddDemoItems(ObservableCollection<RsrFlow> result)
        {
            result.Add(new RsrFlow
            {
                CreatedDate = DateTime.Now,
                EarSide = RsrEarside.Both,
                FlowState = RsrFlowState.Sent,
                Id = Guid.NewGuid(),
                PreflightResult = RSRPreflightResult.None,
                ProblemDefinition = RsrProblemDefinition.Muffled,
                ProgramIndeces = new List<int> { 1, 2, 3 },
                Response = new Cloud.RSRResponseInfo { AutoReplyMessage = string.Empty },
                Severity = Severity.Annoying,
                Title = new StringsIds("ROSNewRSRDefineProblemStepOneChoiceLabelMuffled"),
                WhenDefinition = RsrWhenDefinition.EnvironmentSmallGroupOfPeople,
            });
        }
    }
}
