/*
 * Registers a Windows service with the install framework. The constructor builds a service
 * installer (name, description, automatic start) and a process installer that runs it as
 * LocalSystem, and adds both to Installers. It also hooks AfterInstall so that the new service is
 * started by name as soon as installation completes.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace SYRIVO.Setup.InstallationsDienst
{
    [RunInstaller(true)]
    public class InstallationServiceInstaller : Installer
    {
        private ServiceInstaller _serviceInstaller;
        private ServiceProcessInstaller _processInstaller;

        public InstallationServiceInstaller()
        {
            initInstaller();

            AfterInstall += new InstallEventHandler(InstallationServiceInstaller_AfterInstall);
        }

        private void InstallationServiceInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            // kick off the new service:
            using (var ctrl = new ServiceController(Strings.SERVICE_NAME))
            {
                // Start only sends the start request to the service control manager; it does not
                // wait for the service to report running.
                ctrl.Start();
            }
        }

        private void initInstaller()
        {
            _serviceInstaller = new ServiceInstaller();
            _processInstaller = new ServiceProcessInstaller();

            // LocalSystem needs no user name or password, so installing never prompts for an
            // account.
            _processInstaller.Account = ServiceAccount.LocalSystem;

            _serviceInstaller.ServiceName = Strings.SERVICE_NAME;
            _serviceInstaller.Description = Strings.SERVICE_DESCRIPTION;
            _serviceInstaller.StartType = ServiceStartMode.Automatic;

            Installers.Add(_serviceInstaller);
            Installers.Add(_processInstaller);
        }
    }
}
