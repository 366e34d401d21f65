using System.Net;

namespace CORIOmaster.Core.Networking
{
    /// <summary>
    /// An IPv4 address held as the big-endian number that discovery packets carry: 192.168.1.10
    /// is 0xC0A8010A.
    /// </summary>
    public class IPAddressHolder
    {
        private readonly uint _address;

        public IPAddressHolder(uint address)
        {
            _address = address;
        }

        public uint GetAddress()
        {
            return _address;
        }

        public byte[] GetAddressBytes()
        {
            return new[] { (byte)(_address >> 24), (byte)(_address >> 16), (byte)(_address >> 8), (byte)_address };
        }

        /// <summary>
        /// Reads the dotted form; throws FormatException for anything that is not an IPv4 address.
        /// </summary>
        public static IPAddressHolder Parse(string address)
        {
            if (!TryParse(address, out var holder))
            {
                throw new System.FormatException($"'{address}' is not an IPv4 address");
            }
            return holder;
        }

        /// <summary>
        /// Reads the dotted form; false for anything that is not an IPv4 address.
        /// </summary>
        public static bool TryParse(string address, out IPAddressHolder holder)
        {
            holder = null;
            if (!IPAddress.TryParse(address, out var parsed) || parsed.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return false;
            }
            var bytes = parsed.GetAddressBytes();
            holder = new IPAddressHolder((uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]));
            return true;
        }

        public override string ToString()
        {
            return new IPAddress(GetAddressBytes()).ToString();
        }
    }
}
