/*
 * Reads and writes int, bool and string values under one section name fixed at construction; each
 * call passes that section, the entry and the value or default straight to a Settings object the
 * instance creates and keeps for its lifetime.
 */
namespace nrf24l01ec
{
	/// <summary>
	/// Settings under one section: every value lives where Settings keeps it.
	/// </summary>
	public class Configuration
	{
		private string section_;
		private Settings settings_;

		public Configuration(string section)
		{
			section_ = section;
			settings_ = new Settings();
		}

		public int Read(string entry, int defaultValue) { return settings_.Get(section_, entry, defaultValue); }
		public bool Read(string entry, bool defaultValue) { return settings_.Get(section_, entry, defaultValue); }
		public string Read(string entry, string defaultValue) { return settings_.Get(section_, entry, defaultValue); }

		public void Write(string entry, int val) { settings_.Save(section_, entry, val); }
		public void Write(string entry, bool val) { settings_.Save(section_, entry, val); }
		public void Write(string entry, string val) { settings_.Save(section_, entry, val); }
	}
}
