// Stand-in for OpenNETCF.Win32 (the .NET Compact Framework registry classes), which no
// package registry serves. Only the members that PPCC.Explorer calls, handing on to
// Microsoft.Win32.Registry.
namespace OpenNETCF.Win32
{
	public class Registry
	{
		public static readonly RegistryKey ClassesRoot = new RegistryKey(Microsoft.Win32.Registry.ClassesRoot);
	}

	public class RegistryKey
	{
		private Microsoft.Win32.RegistryKey _Key;

		internal RegistryKey(Microsoft.Win32.RegistryKey key)
		{
			_Key = key;
		}

		public RegistryKey OpenSubKey(string name)
		{
			Microsoft.Win32.RegistryKey k = _Key.OpenSubKey(name);
			return k == null ? null : new RegistryKey(k);
		}

		public object GetValue(string name)
		{
			return _Key.GetValue(name);
		}
	}
}
