/*
 * Defines a controller contract with start and stop operations and an IsBusy flag callers can
 * check for ongoing work.
 */
namespace SYRIVO.Setup.InstallationsDienst.BusinessLogik
{
   public interface IController
    {
        /// <summary>
        /// Methode zum Start des Controllers
        /// </summary>
        void Start();
        
        /// <summary>
        /// Methode zum Stoppen des Controllers
        /// </summary>
        void Stop();

        bool IsBusy { get; }

    }
}
