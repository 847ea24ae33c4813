/*
 * Runs the secure data service as a Windows service: OnStart creates a SecureDataService on first
 * start and starts it, OnStop stops it if one was created, and Dispose releases it along with the
 * component container. Start and stop failures are logged as critical and then rethrown, so the
 * service control manager sees that the operation failed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.ServiceProcess;
using ElleLix.Security.SecureData.Log;

namespace ElleLix.Security.SecureData.WindowsServiceHost
{
	public class ElleLixServiceBusSds : ServiceBase
	{
		private SecureDataService secureDataService;
		private bool disposed;
		private IContainer components;
		
		public ElleLixServiceBusSds()
		{
			this.InitializeComponent();
		}			
				
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Deliberately catching the exception so we don't blow up. This also allows the installer to complete even if the service fails to start.")]
		protected override void OnStart(string[] args)
		{
			try
			{
				// Set ElleLix Logger identity
				ElleLixListener.SetLoggerIdentity("ElleLix.DataStore.Service");
				ServiceTrace.LogInfo("ElleLix Data Store service starting");
				// The instance is kept after OnStop, so a later restart calls StartService again
				// on the same object instead of building a new one.
				if (this.secureDataService == null)
				{
					this.secureDataService = new SecureDataService();
				}

				this.secureDataService.StartService();
				ServiceTrace.LogInfo("ElleLix Data Store service started");
			}
			catch (Exception ex)
			{
				ServiceTrace.LogCritical("Exception when starting ADS service: {0}", ex);
				throw; // Re-throw to signal that the service didn't start properly.
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Deliberately catching the exception so we don't blow up.")]
		protected override void OnStop()
		{
			try
			{
				ServiceTrace.LogInfo("ElleLix Data Store service stopping");
				// The field stays null if OnStart failed before or while constructing the service,
				// so a stop must not assume it exists.
				if (this.secureDataService != null)
				{
					this.secureDataService.StopService();
				}

				ServiceTrace.LogInfo("ElleLix Data Store service stopped");
			}
			catch (Exception ex)
			{
				ServiceTrace.LogCritical("Exception when stopping ADS service: {0}", ex);
				throw; // Re-throw to signal that the service didn't stop properly.
			}
		}

		protected override void Dispose(bool disposing)
		{
			// The flag turns repeated Dispose calls into no-ops, so the wrapped service is
			// disposed at most once.
			if (this.disposed)
			{
				return;
			}

			// Owned objects are released only on an explicit Dispose (disposing true), not on the
			// finalizer path.
			if (disposing)
			{
				if (this.components != null)
				{
					this.components.Dispose();
				}
					
				if (this.secureDataService != null)
				{
					this.secureDataService.Dispose();
				}
			}

			this.disposed = true;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Runs from the constructor, so the name is set before ServiceBase.Run receives the
		/// instance.
		/// </summary>
		private void InitializeComponent()
		{
			this.ServiceName = "ElleLixServiceBusSDS";
		}
	}
}
