namespace Gandalf.Classes
{
	/// <summary>
	/// App and device identity; the summaries below give the expected string forms, so callers can
	/// show them without reformatting.
	/// </summary>
	public interface IAppInfo
	{
		/// <summary>
		/// Gets the apps version number, for example "1.0.0".
		/// </summary>
		/// <date>2013-05-07</date>
		string AppVersion { get; }

		/// <summary>
		/// Gets the apps version build number, for example "125".
		/// </summary>
		/// <date>2013-05-07</date>
		string AppVersionBuild { get; }

		/// <summary>
		/// Gets the name of the app.
		/// </summary>
		/// <date>2013-05-07</date>
		string AppName { get; }

		/// <summary>
		/// Gets the Device version, for example: "Android 4.0.4" or "iOS 9.3.3"
		/// </summary>
		/// <date>2018-01-09</date>
		string AppSystemVersion { get; }

		/// <summary>
		/// Gets the app manufacture date. Useful when debugging to see the difference between the latest test app considering the branch
		/// </summary>
		/// <date>2018-07-27</date>
		System.DateTime AppManufactureDate { get; }

		/// <summary>
		/// Gets whether this particular app (specific combination of app species + brand + configuration) is in a particular version (or above)
		/// </summary>
		/// <param name="major">First number in version, e.g. the '3' in "3.5"</param>
		/// <param name="minor">Second number in version, e.g. the '5' in "3.5"</param>
		/// <date>2018-07-19</date>
		bool DoesSystemSupportVersion(int major, int minor);

		/// <summary>
		/// Configuration this build runs with, the value behind the species, brand and
		/// configuration combination checked by DoesSystemSupportVersion.
		/// </summary>
		AppConfiguration AppConfiguration { get; }
	}
}
