/*
 * Compares Nic.GetList with the framework's interfaces that have a six-byte physical address, in
 * the same order. The indexer must find an entry by name and give null for an unknown name, and
 * the test needs at least one such interface.
 */
using System.Linq;
using System.Net.NetworkInformation;
using MiroLix.Net;
using Xunit;

namespace MiroLix.Tests
{
    public class NicTests
    {
        [Fact]
        public void GetListHoldsTheInterfacesWithASixByteMac()
        {
            var expected = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.GetPhysicalAddress().GetAddressBytes().Length == 6).Select(n => n.Name).ToList();
            var list = Nic.GetList();
            Assert.Equal(expected, list.Select(n => n.Name).ToList());
            Assert.NotEmpty(list);
            Assert.Equal(list[0].Name, list[0][list[0].Name].Name);
            Assert.Null(list[0]["no-such-nic"]);
        }
    }
}
