namespace CyveZo.App.Model
{
	/// <summary>
	/// Holds the demo mode setup and the translator for program names.
	/// </summary>
	public interface IDemoModeConfiguration
	{
		DemoModeConfiguration Configuration { get; }
		DemoModeProgramNameTranslator Translator { get; }
	}
}
