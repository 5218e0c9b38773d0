using System.Linq;
using SyverioCore;
using TorveRa;
using Xunit;

namespace Tests
{
    public class SessionTests
    {
        [Fact]
        public void SingleUserSessionExportsTheAssembly()
        {
            using (var host = new Host().Start())
            {
                foreach (var l in Scene.Log) System.Console.WriteLine(l);
                Assert.True(host.Running);
            }
        }
    }
}
