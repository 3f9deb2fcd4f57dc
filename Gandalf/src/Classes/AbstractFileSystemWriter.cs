/*
 * Gives every subclass one file-system adapter, resolved from the MvvmCross container on first use
 * and then shared by all instances.
 */
using System;
using Persistence;
using MvvmCross.Platform;
using MvvmCross;

namespace Gandalf.Classes
{
    public abstract class AbstractFileSystemWriter
    {
        private static readonly Lazy<IFileSystemAdapter> fileAdapterLazy =
            new Lazy<IFileSystemAdapter>(() => { return Mvx.GetSingleton<IFileSystemAdapter>(); });
        protected static IFileSystemAdapter FileSystemAdapter { get { return fileAdapterLazy.Value; } }

        protected AbstractFileSystemWriter()
        {
        }
    }
}
