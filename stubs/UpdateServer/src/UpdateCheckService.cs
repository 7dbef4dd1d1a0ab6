// Stand-in for the update web service (IBTUpdateCheckDienst): the service answering from the catalog.
using System;
using System.ServiceModel;
using SYRIVO.Setup.Updater.Data;
using SYRIVO.Setup.Updater.Interfaces;

namespace UpdateServer
{
    /// <summary>
    /// Answers the update check contract from a <see cref="Catalog"/>.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public sealed class UpdateCheckService : IBTUpdateCheckDienst
    {
        private readonly Catalog _catalog;

        public UpdateCheckService(Catalog catalog)
        {
            _catalog = catalog;
        }

        public CheckVersionResponse CheckVersion(CheckVersionRequest request)
        {
            UpdateCollection updates = _catalog.CheckVersion(request.InstalledProducts);
            Console.WriteLine("CheckVersion: {0} installed product(s) -> {1} product(s) with patches, {2} bundle(s) with setups",
                request.InstalledProducts == null ? 0 : request.InstalledProducts.Count, updates.Products.Count, updates.Bundles.Count);
            return new CheckVersionResponse { CheckedUpdates = updates };
        }

        public bool IsAlive()
        {
            return true;
        }

        public GetUpgradeCodesResponse GetUpgradeCodes(GetUpgradeCodesRequest request)
        {
            var response = new GetUpgradeCodesResponse { UpgradeCodes = _catalog.GetUpgradeCodes() };
            Console.WriteLine("GetUpgradeCodes: {0} upgrade code(s)", response.UpgradeCodes.Count);
            return response;
        }
    }
}
