/*
 * Persists one value of type T as JSON in a named file, using the file-system adapter inherited
 * from AbstractFileSystemWriter. Load replaces Data with what the file holds, and Save writes Data
 * back. Both first run ValidateState, so a subclass can add checks by overriding it.
 */
using Newtonsoft.Json;
using Persistence;
using MvvmCross.Platform;
using MvvmCross;

namespace Gandalf.Classes
{
    public abstract class AbstractCachedState<T> : AbstractFileSystemWriter
    {
        protected AbstractCachedState(string filename)
        {
            Filename = filename;
        }

        protected T Data { get; set; }
        protected string Filename { get; private set; }

        public void Save()
        {
            ValidateState();
            FileSystemAdapter.WriteText(Filename, JsonConvert.SerializeObject(Data));
        }

        public void Load()
        {
            Data = LoadCachedState();
        }

        protected T LoadCachedState()
        {
            ValidateState();
            string data = FileSystemAdapter.ReadText(Filename);
            // A null or empty read leaves the result at default(T), so Load can set Data to null
            // for reference types.
            T cache = default(T); ;
            if (!string.IsNullOrEmpty(data))
            {
                cache = JsonConvert.DeserializeObject<T>(data);
            }
            return cache;
        }

        protected virtual void ValidateState()
        {
            if (string.IsNullOrWhiteSpace(Filename))
            {
                throw new System.InvalidOperationException($"Invalid configuration of the cache: The file name cannot be null, empty, or white-space");
            }
        }
    }
}
