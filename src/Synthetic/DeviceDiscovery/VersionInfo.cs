using System;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Version of the device discovery library, as Help, About shows it
	/// </summary>
	public class VersionInfo
	{
		public static string Version
		{
			get { return typeof(VersionInfo).Assembly.GetName().Version.ToString(); }
		}
	}
}
