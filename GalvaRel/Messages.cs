/*
 * Defines protobuf-net packet types and shared string values for connected apps. The packet
 * classes only carry data, and each ProtoMember number sets a field's wire tag. Both sides must
 * use the same numbers, so renaming a property is harmless but renumbering breaks compatibility
 * with existing peers.
 */
using ProtoBuf;

namespace GalvaRel
{
    [ProtoContract]
    public class MessagePacket
    {
        [ProtoMember(1)]
        public string Message { get; set; }

        [ProtoMember(2)]
        public string[]? Stand { get; set; }
    }

    public class Messages
    {
        /// <summary>
        /// These are public static fields, not consts or readonly, so any code can reassign them at
        /// runtime and change what every later reader sees.
        /// </summary>
        public static string TabelNrInUse = "Tafelnummer is al in gebruik";
        public static string BiljartStudioApp = "BiljartStudioApp";
        public static string SpelerslijstApp = "SpelerslijstApp";
        public static string MaxBereikt = "Maximaal aantal tafels bereikt";

    }

    [ProtoContract]
    public class PingPacket
    {
        [ProtoMember(1)]
        public string GuidId { get; set; }

    }

    [ProtoContract]
    public class SpelersLijstPacket
    {
        [ProtoMember(1)]
        public string Naam { get; set; }

        [ProtoMember(2)]
        public string[]? SpelersLijst { get; set; }

        [ProtoMember(3)]
        public int Delen { get; set; }

        [ProtoMember(4)]
        public int Deel { get; set; }
    }

    [ProtoContract]
    public class UserConnectionPacket
    { 
        [ProtoMember(1)]
        public string Username { get; set; }

        [ProtoMember(2)]
        public string UserGuid { get; set; }

        [ProtoMember(3)]
        public string? Message { get; set; }

    }

    /// <summary>
    /// Holds fixed identifier strings, kept separate from the display texts in Messages.
    /// </summary>
    public class ConnectionMessages
    {
        public static string IotScorebord = "Iot";
        public static string WinScorebord = "Win";
    }

}
