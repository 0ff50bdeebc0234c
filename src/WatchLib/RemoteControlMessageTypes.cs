/*
 * Message type names for remote-control messages, kept as string constants that are matched by
 * exact value.
 */
namespace WatchLib
{
    public static class RemoteControlMessageTypes
    {
        public const string RegisterClient = "RegisterClient";
        public const string SetUploadEnabled = "SetUploadEnabled";
        public const string ClientStatus = "ClientStatus";
        public const string Ping = "Ping";
        public const string Pong = "Pong";
    }
}
