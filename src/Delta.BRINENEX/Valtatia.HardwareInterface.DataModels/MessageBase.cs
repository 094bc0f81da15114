using System.Text.Json.Serialization;
using Valtatia.HardwareInterface.DataModels.Commands;
using Valtatia.HardwareInterface.DataModels.Data;

namespace Valtatia.HardwareInterface.DataModels
{
    /// <summary>
    /// Base of every message between the client and the server. JSON keeps the concrete type of the message.
    /// </summary>
    [JsonPolymorphic]
    [JsonDerivedType(typeof(MessageScaleEvent), nameof(MessageScaleEvent))]
    [JsonDerivedType(typeof(MessageScanEvent), nameof(MessageScanEvent))]
    [JsonDerivedType(typeof(MessageScaleCreateUpdateEmulatorCmdV1), nameof(MessageScaleCreateUpdateEmulatorCmdV1))]
    [JsonDerivedType(typeof(MessageScaleCreateUpdateEmulatorResV1), nameof(MessageScaleCreateUpdateEmulatorResV1))]
    [JsonDerivedType(typeof(MessageScaleCreateUpdateOposCmdV1), nameof(MessageScaleCreateUpdateOposCmdV1))]
    [JsonDerivedType(typeof(MessageScaleCreateUpdateOposResV1), nameof(MessageScaleCreateUpdateOposResV1))]
    [JsonDerivedType(typeof(MessageScaleCreateUpdateSerialCmdV1), nameof(MessageScaleCreateUpdateSerialCmdV1))]
    [JsonDerivedType(typeof(MessageScaleCreateUpdateSerialResV1), nameof(MessageScaleCreateUpdateSerialResV1))]
    [JsonDerivedType(typeof(MessageScaleDeleteCmdV1), nameof(MessageScaleDeleteCmdV1))]
    [JsonDerivedType(typeof(MessageScaleDeleteResV1), nameof(MessageScaleDeleteResV1))]
    [JsonDerivedType(typeof(MessageScaleGetNamesCmdV1), nameof(MessageScaleGetNamesCmdV1))]
    [JsonDerivedType(typeof(MessageScaleGetNamesResV1), nameof(MessageScaleGetNamesResV1))]
    [JsonDerivedType(typeof(MessageScannerCreateUpdateEmulatorCmdV1), nameof(MessageScannerCreateUpdateEmulatorCmdV1))]
    [JsonDerivedType(typeof(MessageScannerCreateUpdateEmulatorResV1), nameof(MessageScannerCreateUpdateEmulatorResV1))]
    [JsonDerivedType(typeof(MessageScannerCreateUpdateOposCmdV1), nameof(MessageScannerCreateUpdateOposCmdV1))]
    [JsonDerivedType(typeof(MessageScannerCreateUpdateOposResV1), nameof(MessageScannerCreateUpdateOposResV1))]
    [JsonDerivedType(typeof(MessageScannerCreateUpdateSerialCmdV1), nameof(MessageScannerCreateUpdateSerialCmdV1))]
    [JsonDerivedType(typeof(MessageScannerCreateUpdateSerialResV1), nameof(MessageScannerCreateUpdateSerialResV1))]
    [JsonDerivedType(typeof(MessageScannerDeleteCmdV1), nameof(MessageScannerDeleteCmdV1))]
    [JsonDerivedType(typeof(MessageScannerDeleteResV1), nameof(MessageScannerDeleteResV1))]
    [JsonDerivedType(typeof(MessageScannerGetNamesCmdV1), nameof(MessageScannerGetNamesCmdV1))]
    [JsonDerivedType(typeof(MessageScannerGetNamesResV1), nameof(MessageScannerGetNamesResV1))]
    public abstract class MessageBase
    {
    }
}
