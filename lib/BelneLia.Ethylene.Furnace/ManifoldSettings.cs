using System.Collections.Generic;
using System.Configuration;

namespace BelneLia.Ethylene.Furnace
{
	/// <summary>
	/// The solver settings (name, value) of the feed manifold calculation, from the optional
	/// manifoldSettings section (an AppSettingsSection) of the program's configuration.
	/// </summary>
	public class ManifoldSettings : Dictionary<string, string>
	{
		public ManifoldSettings(Configuration configuration)
		{
			AppSettingsSection section = configuration.GetSection("manifoldSettings") as AppSettingsSection;
			if (section != null)
			{
				foreach (KeyValueConfigurationElement setting in section.Settings)
				{
					Add(setting.Key, setting.Value);
				}
			}
		}
	}
}
