using System;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ParseTurnsDottedAddressIntoNumberAndRejectsBadText()
        {
            Assert.Equal((192L << 24) + (168L << 16) + (1L << 8) + 20, TpuWndPIBNetwork.Parse("192.168.1.20"));
            Assert.Throws<FormatException>(() => TpuWndPIBNetwork.Parse("192.168.1"));
            Assert.Throws<FormatException>(() => TpuWndPIBNetwork.Parse("a.b.c.d"));
            Assert.Throws<OverflowException>(() => TpuWndPIBNetwork.Parse("10.300.0.1"));
        }
    }
}
