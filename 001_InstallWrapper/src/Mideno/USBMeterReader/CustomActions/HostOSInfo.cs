using System;
using Microsoft.Win32;
using System.Management;

/**
 * Script to check for OS architecture.
 * Returns 64 for a 64-bit operating system, else 32.
 */
namespace Mideno.USBMeterReader.CustomActions
{
	public class HostOSInfo {

		/**
     	 * Obtain the operating system information short
     	 */
		public static string  getHostOSShort()
		{

     		OperatingSystem OSInfo  = Environment.OSVersion;
     		Version OSVersion  = OSInfo.Version;
     		string OSName = "";

		    if(OSInfo.Platform == PlatformID.Win32NT)
			{
				// Any other major version, or a non-NT platform, yields an empty string.
				switch(OSVersion.Major)
				{
					case 3:
						OSName = "NT 3.51";
						break;
					case 4:
						OSName = "NT 4.0";
						break;
					case 5:
						if(OSVersion.Minor == 0)            
							OSName = "2000";
						else
							OSName = "XP";
						break;
					case 6:
						// Every 6.x minor other than 0 reports "7".
						if(OSVersion.Minor == 0)
							OSName = "Vista";
						else
							OSName = "7";
						break;
				}
	
			}
			return OSName;
		}


		/**
     	 * Obtain the operating system architecture
     	 */
			public static int getHostOSArchitecture()
				{
    			
				//Return informations about installed operating system.
				ManagementObjectSearcher query = new ManagementObjectSearcher("SELECT * FROM  Win32_OperatingSystem");
				int OSArchInt = 0;

				try
				    {
				    //Return the operatingsystem architecture
				    foreach (ManagementObject os in query.Get()) {
						object OSArch = null;
						OSArch = os.GetPropertyValue("OSArchitecture");
						if (OSArch != null) {
							string OSArchitecture = OSArch.ToString ();
							// Any value containing "64" counts as 64-bit; every other non-null
							// value counts as 32.
							OSArchInt = OSArchitecture.Contains ("64") ? 64 : 32;
						}
				        }
				    }
				catch (Exception)
				    {
				    // Do nothing and fall back to the legacy check below
				    }
				// Zero means WMI threw, returned no rows, or lacked the property, so the
				// environment is asked instead.
				if (OSArchInt == 0) 
				{
					return getHostOSArchitectureLegacy();
				}
				return OSArchInt;
				}


				private static int getHostOSArchitectureLegacy() {
				  
					// For a 32-bit process on a 64-bit OS this reports x86, so the result is then
					// 32.
					string PA = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

				    // Only the first three characters are compared, ignoring case; anything else
				    // non-empty, such as AMD64, counts as 64.
				    if (!String.IsNullOrEmpty(PA) && String.Compare(PA, 0, "x86", 0, 3, true) != 0)
				      return 64;
				    else
				      return 32;
				
				}
	}
}
