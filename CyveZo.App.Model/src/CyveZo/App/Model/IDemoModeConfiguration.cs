/*
 * Exposes the demo-mode settings and the translator for demo program names.
 */
namespace Model
{
	public interface IDemoModeConfiguration
	{
		DemoModeConfiguration Configuration { get; }
		GetDemoModeProgramName Translator { get; }
	}
}
