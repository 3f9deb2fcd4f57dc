/*
 * Builds the What's New model from stored data. Execute reads the repository, records the current
 * app version on a fresh install, keeps only the items the device OS supports, and maps them. The
 * screen is shown only when some items remain and no saved version matches the running app
 * version. Forcing takes effect only when the screen would be shown anyway.
 */
using System.Linq;
using System.Collections.Generic;
using Gandalf.Features.WhatsNew.Data;

namespace Gandalf
{
	public class GetWhatsNewUseCase : IGetWhatsNewUseCase
	{
		readonly IWhatsNewRepository WhatsNewRepository;
		readonly Classes.IAppInfo AppInfo;
		public GetWhatsNewUseCase(IWhatsNewRepository whatsNewRepository, Classes.IAppInfo appInfo)
		{
			WhatsNewRepository = whatsNewRepository;
			AppInfo = appInfo;
		}

		public WhatsNewModel Execute()
		{
			var dbWhatsNew = WhatsNewRepository.Get();

			// Runs before mapping. When the data isn't forced and no version has been saved yet,
			// it stores the current app version through the repository.
			DoNotShowWhatsNewForFreshInstall(dbWhatsNew);

			return MapToDomainModel(dbWhatsNew);
		}

		void DoNotShowWhatsNewForFreshInstall(WhatsNewData whatsNewData)
		{
			if (whatsNewData.ForceWhatsNew)
				return;

			if (whatsNewData.SavedVersions == null || whatsNewData.SavedVersions.Count == 0)
				WhatsNewRepository.AddWhatsNewVersion(AppInfo.AppVersion);
		}

		WhatsNewModel MapToDomainModel(WhatsNewData dbWhatsNew)
		{
			var whatsNewItemModelList = dbWhatsNew.WhatsNewItems.Where(FilterWhatsNewList).Select(MapToModel).ToArray();
			var showWhatsNew = ShowWhatsNew(dbWhatsNew.SavedVersions, whatsNewItemModelList);

			// ForceWhatsNew is true only when the data is forced and showWhatsNew holds, so an
			// empty filtered list never forces the screen.
			return new WhatsNewModel
			{
				ForceWhatsNew = dbWhatsNew.ForceWhatsNew && showWhatsNew,
				ShowWhatsNew = showWhatsNew,
				WhatsNewItems = whatsNewItemModelList
			};
		}

		bool ShowWhatsNew(List<string> savedVersions, WhatsNewItemModel[] whatsNewItemModelList)
		{
			if (whatsNewItemModelList.Length == 0)
				return false;

			// Versions match by substring, so a saved entry "v1.4" matches app version "1.4". A
			// null list means nothing was saved.
			if (savedVersions != null && savedVersions.FirstOrDefault(x => x.Contains(AppInfo.AppVersion)) != null)
				return false;

			return true;
		}

		bool FilterWhatsNewList(WhatsNewItemData whatsNewItemData)
		{
			var minOSVersion = whatsNewItemData.MinimumOSVersionSupport.ToVersionNumbers();
			// An empty or blank minimum keeps the item. Otherwise the device must support that
			// major and minor version; for example, "13.2" asks for 13 and 2.
			if (minOSVersion.Length != 0 && !AppInfo.DoesSystemSupportVersion(minOSVersion[0], minOSVersion[1]))
				return false;

			return true;
		}

		WhatsNewItemModel MapToModel (WhatsNewItemData whatsNewItemData)
		{
			return new WhatsNewItemModel
			{
				HeaderResourceKey = whatsNewItemData.HeaderResource,
				BodyResourceKey = whatsNewItemData.BodyResource,
				Image = whatsNewItemData.Image,
				Movie = whatsNewItemData.Movie
			};
		}
	}

	public static class VersionNumberExtensions
	{
		/// <summary>
		/// Splits on dots and keeps the first two parts. "14.2.1" gives {14, 2}, and "9" gives {9,
		/// 0} because a missing part converts from null to 0. Blank input gives an empty array. A
		/// non-numeric part throws FormatException, and a part outside the short range throws
		/// OverflowException.
		/// </summary>
		public static int[] ToVersionNumbers(this string versionNumber)
		{
			if (string.IsNullOrWhiteSpace(versionNumber))
				return new int[0];

			var versionNumbers = versionNumber.Split('.');
			var major = System.Convert.ToInt16(versionNumbers.ElementAtOrDefault(0));
			var minor = System.Convert.ToInt16(versionNumbers.ElementAtOrDefault(1));

			return new int[] { major, minor };
		}
	}
}
