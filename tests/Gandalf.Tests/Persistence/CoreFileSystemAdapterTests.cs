using System;
using System.IO;
using CyveZo.App.Persistence;
using Xunit;

namespace Gandalf.Tests.Persistence
{
    public class CoreFileSystemAdapterTests
    {
        private class FolderAdapter : CoreFileSystemAdapter
        {
            private readonly string _path;
            public FolderAdapter(string path) => _path = path;
            public override string LibraryPath => _path;
        }

        [Fact]
        public void ReadsBackWhatItWroteUnderItsLibraryPath()
        {
            var folder = Directory.CreateTempSubdirectory().FullName;
            var adapter = new FolderAdapter(folder);

            Assert.Null(adapter.ReadText("settings.json"));
            adapter.WriteText("settings.json", "{}");
            adapter.WriteAllBytes("blob", new byte[] { 1, 2 });

            Assert.Equal(Path.Combine(folder, "settings.json"), adapter.GetFullPath("settings.json"));
            Assert.Equal("{}", adapter.ReadText("settings.json"));
            Assert.Equal(new byte[] { 1, 2 }, adapter.ReadAllBytes("blob"));
            adapter.Delete("blob");
            Assert.False(adapter.Exists("blob"));
            Assert.Null(adapter.ReadAllBytes("blob"));
            Directory.Delete(folder, true);
        }
    }
}
