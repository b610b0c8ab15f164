// Stand-in for the SuperPro hardware key's library, which this machine lacks, and for the key
// itself: no key is plugged in. Only a test's own call (PlugKey) plugs one in.
namespace Calnorio.Setup.Common
{
    public static class Superpro
    {
        private const ushort UnitNotFound = 3;
        private static bool _plugged;
        private static ushort _developerId;

        public static byte[] packet = new byte[64];

        internal static void PlugKey(bool plugged, ushort developerId)
        {
            _plugged = plugged;
            _developerId = developerId;
        }

        public static ushort RNBOsproInitialize(byte[] packet)
        {
            return 0;
        }

        public static ushort RNBOsproFindFirstUnit(byte[] packet, ushort developerId)
        {
            return (_plugged && developerId == _developerId) ? (ushort)0 : UnitNotFound;
        }

        public static ushort RNBOsproGetFullStatus(byte[] packet)
        {
            return _plugged ? (ushort)0 : UnitNotFound;
        }
    }
}
