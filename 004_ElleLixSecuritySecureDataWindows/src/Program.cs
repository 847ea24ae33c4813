/*
 * Chooses between service mode and console mode at startup. With exactly one argument equal to
 * "-C" in any case, it runs SecureDataService directly in the process and disposes it afterwards.
 * Any other arguments, or none, hand an ElleLixServiceBusSds to ServiceBase.Run.
 */
using System;
using System.ServiceProcess;
using ElleLix.Security.SecureData.Log;
using System.Diagnostics.CodeAnalysis;

namespace ElleLix.Security.SecureData.WindowsServiceHost
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			// If "-C" is specified in command line argument, run the service as console app
			if ((args != null) && (args.Length == 1) && (args[0] != null) && (args[0].ToUpperInvariant() == "-C"))
			{
				// Input such as "-c extra" has two arguments and falls through to service mode.
				RunServiceAsConsoleApp();
				return;
			}

			ServiceBase.Run(new ServiceBase[] { new ElleLixServiceBusSds() });
		}
		
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Deliberately catching the exception so we don't blow up.")]
		static void RunServiceAsConsoleApp()
		{
			try
			{
				using (SecureDataService service = new SecureDataService())
				{
					service.RunAsConsoleService();
				}
			}
			catch (Exception ex)
			{
				// Unlike OnStart, the exception is logged and not rethrown, so Main returns
				// normally after a console-mode failure.
				ServiceTrace.LogCritical("Exception when running service as console: {0}", ex);
			}
		}
	}
}
