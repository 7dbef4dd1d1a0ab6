/*
 * Declares a WCF service contract with three request-reply operations that a client calls on an
 * update-check service.
 */
using System.ServiceModel;

namespace SYRIVO.Setup.Updater.Interfaces {

    /// <summary>
    /// SessionMode.NotAllowed rejects session-based bindings, so each call stands alone and no
    /// state carries between calls.
    /// </summary>
    [ServiceContract(Namespace = "http://bt/net/setup/updatecheck/", Name = "BTUpdateCheckDienst"
        , SessionMode = System.ServiceModel.SessionMode.NotAllowed)]
    public interface IBTUpdateCheckDienst {
        /// <summary>
        /// The Action and ReplyAction URIs identify the messages on the wire and must match the
        /// service's; with IsOneWay false, the caller waits for the reply.
        /// </summary>
        [OperationContract(Action = "http://bt/net/setup/updatecheck/CheckVersion",
            ReplyAction = "http://bt/net/setup/updatecheck/CheckVersionResponse", IsOneWay = false)]
        SYRIVO.Setup.Updater.Data.CheckVersionResponse CheckVersion(
            SYRIVO.Setup.Updater.Data.CheckVersionRequest request);

        /// <summary>
        /// Takes no request object and returns only a bool.
        /// </summary>
        [OperationContract(Action = "http://bt/net/setup/updatecheck/IsAlive",
            ReplyAction = "http://bt/net/setup/updatecheck/IsAliveResponse", IsOneWay = false)]
        bool IsAlive();

        [OperationContract(Action = "http://bt/net/setup/updatecheck/GetUpgradeCodes",
            ReplyAction = "http://bt/net/setup/updatecheck/GetUpgradeCodesResponse", IsOneWay = false)]
        SYRIVO.Setup.Updater.Data.GetUpgradeCodesResponse GetUpgradeCodes(
            SYRIVO.Setup.Updater.Data.GetUpgradeCodesRequest request);
    }
}
