using System;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

namespace SYRIVO.Setup.Updater
{
    /// <summary>
    /// Reads and writes the start type of a Windows service. The start type is the value "Start"
    /// under HKLM\SYSTEM\CurrentControlSet\Services\&lt;service name&gt;.
    /// </summary>
    public static class ServiceControllerExtensions
    {
        private const string SERVICES_KEY = @"SYSTEM\CurrentControlSet\Services\";
        private const string START_VALUE = "Start";

        /// <summary>
        /// Sets the start type of the service.
        /// </summary>
        public static void SetStartType(this ServiceController serviceController, ServiceStartMode startMode)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(SERVICES_KEY + GetServiceName(serviceController)))
            {
                key.SetValue(START_VALUE, (int)startMode, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gets the start type of the service.
        /// </summary>
        public static ServiceStartMode GetStartType(this ServiceController serviceController)
        {
            using (var key = Registry.LocalMachine.OpenSubKey(SERVICES_KEY + GetServiceName(serviceController)))
            {
                return (ServiceStartMode)(int)key.GetValue(START_VALUE);
            }
        }

        /// <summary>
        /// Gets the service name. Without a service manager (Mono) the name cannot be resolved, so
        /// the name the controller was created with is taken.
        /// </summary>
        private static string GetServiceName(ServiceController serviceController)
        {
            try
            {
                return serviceController.ServiceName;
            }
            catch (NotImplementedException)
            {
                return (string)typeof(ServiceController)
                    .GetField("_name", BindingFlags.Instance | BindingFlags.NonPublic)
                    .GetValue(serviceController);
            }
        }
    }
}
