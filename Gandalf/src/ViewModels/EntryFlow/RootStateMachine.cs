/*
 * Base for flow state machines. It keeps the current FlowStateEnum, forwards each event to the
 * overridable HandleEvent, then calls Cleanup on the model that raised it. Subclasses change state
 * with PerformTransition, which updates the state, tears down the source model and shows the view
 * model mapped to the new state. To show it, the machine stores itself in the ParameterCache and
 * passes the returned id to the model invoker. The constructor calls Initialize and then raises
 * Initialize, so both run before any subclass constructor body.
 */
using CyveZo.XPlatform.Logging;
using System;
using System.Diagnostics;
using Common;
using Gandalf.StateMachine;

namespace Gandalf.ViewModels.EntryFlow
{
    public abstract class RootStateMachine : IStateMachine<FlowStateEnum, FlowEventEnum>
    {
        /// <summary>
        /// Called with a view-model type and an anonymous object whose parameterId is the id
        /// returned by the ParameterCache.
        /// </summary>
        private readonly Action<Type, object> modelInvoker;
        private static readonly global::Common.Logging.ILogger logger = global::Common.Logging.LogProvider.LogManager.GetLogger<RootStateMachine>();

        protected ParameterCache parameterCache;

        protected FlowStateEnum currentState;
        protected abstract void Initialize();

        public RootStateMachine(Action<Type, object> modelInvoker, StateMachineViewModel model, FlowStateEnum currentState, Model.IConnectionManager connectionManager)
        {
            this.modelInvoker = modelInvoker;
            this.currentState = currentState;
            ConnectionManager = connectionManager;
            Initialize();
            OnEvent(FlowEventEnum.Initialize, model);
        }

        protected Model.IConnectionManager ConnectionManager { get; set; }

        #region IStateMachine implementation
        public FlowStateEnum CurrentState
        {
            get { return currentState; }
        }

        /// <summary>
        /// Cleanup runs after HandleEvent, so a transition's TearDown on the source model comes
        /// before its Cleanup. A null source model skips Cleanup.
        /// </summary>
        public void OnEvent(FlowEventEnum evnt, StateMachineViewModel sourceModel)
        {
            HandleEvent(evnt, sourceModel);
            if (sourceModel != null)
            {
                sourceModel.Cleanup();
            }
        }
        #endregion

        public virtual void HandleEvent(FlowEventEnum evnt, StateMachineViewModel sourceModel)
        {
           
        }

        public virtual Type SupportingModelTypeForState(FlowStateEnum state)
        {
            return null;
        }

        /// <summary>
        /// A state with no mapped type only logs. When the cache is not yet loaded, navigation is
        /// handed to an async fetch, so this call can return before the view model is shown.
        /// </summary>
        public virtual void ShowViewModelForState(FlowStateEnum state)
        {
            Type modelType = SupportingModelTypeForState(state);
            logger.Debug("STATE = {0}", state);
            if (modelType == null) return;

            // Until the parameter cache has been fetched, showing the view model waits for it.
            if (parameterCache == null)
            {
                ShowViewModelWhenCacheReady(modelType);
                return;
            }
            var id = parameterCache.storeParameter(this);
            modelInvoker.Invoke(modelType, new { parameterId = id });
        }

        // Source model calls "TearDown" method.
        protected void PerformTransition(FlowStateEnum src, FlowStateEnum dest, FlowEventEnum evnt, StateMachineViewModel sourceModel)
        {
            logger.Debug("({0}, {1}) -> {2}", src, evnt, dest);
            currentState = dest;

            if(sourceModel != null)
            {
                sourceModel.TearDown();
            }

            ShowViewModelForState(dest);
        }

        /// <summary>
        /// The extra action runs after the new state's view model has been requested.
        /// </summary>
        protected void PerformTransition(FlowStateEnum src, FlowStateEnum dest, FlowEventEnum evnt, StateMachineViewModel sourceModel, Action action)
        {
            PerformTransition(src, dest, evnt, sourceModel);
            action.Invoke();
        }

        // Fetches the parameter cache, then shows the view model of the given type.
        private async void ShowViewModelWhenCacheReady(Type modelType)
        {
            parameterCache = await Singleton.Get<ParameterCache>();
            var id = parameterCache.storeParameter(this);
            modelInvoker.Invoke(modelType, new { parameterId = id });
        }
    }
}
