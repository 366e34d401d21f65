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
            var bytes = IPAddress.Parse(address).GetAddressBytes();
            if (bytes.Length != 4)
            {
                throw new System.FormatException($"'{address}' is not an IPv4 address");
            }
            return new IPAddressHolder((uint)(bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3]));
        }

        public override string ToString()
        {
            return new IPAddress(GetAddressBytes()).ToString();
        }
    }
}
