/*
 * Keeps an edit buffer for a model: the caller's instance is held as the original, and Model is a
 * separate copy made by a JSON round trip, so edits touch only the copy. SaveChanges writes the
 * copy's state back into the original, and Rollback throws the edits away by copying the original
 * again. SetModelOnMvxStart must run first, either directly or through the model constructor.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;

namespace Gandalf
{
    public abstract class AbstractEditViewModel<T> : MvxViewModel where T : class
    {
        protected AbstractEditViewModel() { }

        protected AbstractEditViewModel(T model)
        {
            SetModelOnMvxStart(model);
        }

        public T Model { get; private set; }

        protected T OriginalModel { get; private set; }

        /// <summary>
        /// Passing null throws ArgumentNullException. Calling this again swaps in a new original
        /// and a new copy.
        /// </summary>
        public void SetModelOnMvxStart(T model)
        {
            if (model == default(T))
            {
                throw new System.ArgumentNullException(nameof(model));
            }

            OriginalModel = model;

            CloneOriginal(model);
        }

        public virtual void SaveChanges()
        {
            var json = JsonConvert.SerializeObject(this.Model);
            // Replace makes nested objects and collections in the original get overwritten instead
            // of merged or appended. Because the same instance is filled in, anyone holding the
            // original sees the saved values.
            JsonConvert.PopulateObject(json, OriginalModel, new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
        }

        public void Rollback()
        {
            CloneOriginal(OriginalModel);
            // Model is now a different instance, so every binding has to refresh, not just the
            // properties that changed.
            this.RaiseAllPropertiesChanged();
        }

        private void CloneOriginal(T original)
        {
            var json = JsonConvert.SerializeObject(original);
            this.Model = JsonConvert.DeserializeObject(json, typeof(T)) as T;
        }
    }
}
