/*
 * Serializable result status with values 1 and 2; no member is 0, so a default EnumStatus matches
 * neither name.
 */
using System.Runtime.Serialization;

namespace SYRIVO.Setup.Updater.Interfaces
{
    [DataContract]
    public enum EnumStatus : int
    {
        [EnumMember]
        Ok = 1,

        [EnumMember]
        Fehler = 2,
    }
}
