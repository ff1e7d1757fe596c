/*
 * Persists single typed values under named subkeys of the application's per-user registry key.
 * Every Save or Get opens the subkey, creating it when absent, touches one value and closes the
 * key, so no handle is held between calls. Byte and bool values are stored as integers, with bool
 * stored as 1 or 0. They are read back through int casts, and the caller's default is used when
 * the value is missing.
 */
using Microsoft.Win32;

namespace nrf24l01ec {
	public class Settings {
		public Settings() {
		}

		/// <summary>
		/// Opens the subkey read-only, and creates it when missing, so even a Get on an unknown
		/// section leaves an empty subkey behind.
		/// </summary>
		private RegistryKey GetSectionKey(string sectionKey) {
			RegistryKey rk = System.Windows.Forms.Application.UserAppDataRegistry.OpenSubKey(sectionKey);
			if(rk == null) {
				// key doesn't exist, try to create it
				rk = System.Windows.Forms.Application.UserAppDataRegistry.CreateSubKey(sectionKey);
			}
			return(rk);
		}

		private RegistryKey GetSectionKey(string sectionKey, bool writable) {
			RegistryKey rk = System.Windows.Forms.Application.UserAppDataRegistry.OpenSubKey(sectionKey, writable);
			if(rk == null) {
				// key doesn't exist, try to create it
				rk = System.Windows.Forms.Application.UserAppDataRegistry.CreateSubKey(sectionKey);
			}
			return(rk);
		}

		public void Save(string sectionKey, string entry, string val) {
			RegistryKey rk = GetSectionKey(sectionKey, true);
			rk.SetValue(entry, val);
			rk.Close();
		}

		public void Save(string sectionKey, string entry, int val) {
			RegistryKey rk = GetSectionKey(sectionKey, true);
			rk.SetValue(entry, val);
			rk.Close();
		}

		public void Save(string sectionKey, string entry, byte val) {
			RegistryKey rk = GetSectionKey(sectionKey, true);
			int intVal = val;
			rk.SetValue(entry, intVal);
			rk.Close();
		}

		public void Save(string sectionKey, string entry, bool bVal) {
			RegistryKey rk = GetSectionKey(sectionKey, true);
			int intVal;
			if(bVal) {
				intVal = 1;
			}
			else {
				intVal = 0;
			}
			rk.SetValue(entry, intVal);
			rk.Close();
		}

		public string Get(string sectionKey, string entry, string defaultValue) {
			RegistryKey rk = GetSectionKey(sectionKey);			
			string val = (string) rk.GetValue(entry, defaultValue);
			rk.Close();
			return(val);
		}

		public int Get(string sectionKey, string entry, int defaultValue) {
			RegistryKey rk = GetSectionKey(sectionKey);			
			// The stored value must be an integer, such as one written by the int, byte or bool
			// Save overloads, because it is unboxed straight to int.
			int val = (int) rk.GetValue(entry, defaultValue);
			rk.Close();
			return(val);
		}

		public byte Get(string sectionKey, string entry, byte defaultValue) {
			RegistryKey rk = GetSectionKey(sectionKey);	
			int intVal = defaultValue;			
			object obj = rk.GetValue(entry, intVal);
			rk.Close();
			intVal = (int)obj;
			// The cast keeps only the low 8 bits in the default unchecked context, so a stored 300
			// reads back as 44.
			return((byte)intVal);
		}

		public bool Get(string sectionKey, string entry, bool bDefaultValue) {
			int intDefaultVal;
			if(bDefaultValue) {
				intDefaultVal = 1;
			}
			else {
				intDefaultVal = 0;
			}
			RegistryKey rk = GetSectionKey(sectionKey);			
			int res = (int) rk.GetValue(entry, intDefaultVal);
			rk.Close();
			bool retVal;
			// Any nonzero stored value counts as true; for example, 2 returns true.
			if(res == 0) 
				retVal = false;
			else
				retVal = true;

			return(retVal);
		}

		public void Delete(string sectionKey) {
			System.Windows.Forms.Application.UserAppDataRegistry.DeleteSubKeyTree(sectionKey);
		}
	}
}
