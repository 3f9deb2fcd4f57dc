/*
 * Builds the library path from the documents folder by dropping a trailing "/Documents", so
 * "/x/files/Documents" becomes "/x/files". Any other path is returned unchanged.
 */
using System;
using CyveZo.App.Persistence;

namespace Persistence.Droid
{
	public class FileSystemAdapter : CoreFileSystemAdapter, IFileSystemAdapter
	{
		public override string LibraryPath
		{
			get
			{
				var result = (Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments));
				if (result.EndsWith ("/Documents")) {
					int index = result.LastIndexOf ("/Documents");
					result = result.Substring (0, index);

				}

				return result;

			}
		}
	}
}
