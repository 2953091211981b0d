/*
 * Tests the PIB network screen. Its static Parse helper turns dotted text into a number. An
 * address typed on the pendant is stored as a manual setting, whether the user presses Save or
 * confirms the save prompt on close. The stored adapter is read back from the Model.xml written
 * beside the loaded files.
 */
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.IPS.Util;
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ParseTurnsDottedAddressIntoNumberAndRejectsBadText()
        {
            // Each part is shifted into its own byte, most significant first, so a.b.c.d gives
            // a·2^24 + b·2^16 + c·2^8 + d. Three parts or non-digits throw FormatException. A part
            // of 300 overflows a byte and throws OverflowException.
            Assert.Equal((192L << 24) + (168L << 16) + (1L << 8) + 20, TpuWndPIBNetwork.Parse("192.168.1.20"));
            Assert.Throws<FormatException>(() => TpuWndPIBNetwork.Parse("192.168.1"));
            Assert.Throws<FormatException>(() => TpuWndPIBNetwork.Parse("a.b.c.d"));
            Assert.Throws<OverflowException>(() => TpuWndPIBNetwork.Parse("10.300.0.1"));
        }

        [Fact]
        public void TypedAddressIsSavedAsManualBySaveOrOnCloseAndReadBack()
        {
            foreach (bool onClose in new[] { false, true })
            {
                string files = Model.Load(@"<model><node address=""1"" state=""Active"" main=""true""/>
                    <adapter name=""eth0"" method=""Dhcp"" address=""192.0.2.10"" mask=""255.255.255.0"" gateway=""192.0.2.1""/></model>");
                TpuPendant pendant = Model.Open(new TpuWndPIBNetwork());
                // The address field has the cursor: 192.000.002.050, Enter takes it.
                foreach (char c in "192000002050")
                    pendant.Key(Keys.D0 + (c - '0'));
                pendant.Key(Keys.Enter);
                if (onClose)
                {
                    // Close asks to save the changes; Yes saves and closes.
                    TpuPopupBase.Answer = popup => "Yes";
                    // Close returns false because closing waits on the save prompt; the window is
                    // gone only after WaitIdle.
                    Assert.False(pendant.Close());
                    pendant.WaitIdle();
                    Assert.Null(pendant.CurrentWindow);
                }
                else
                {
                    pendant.Press("Save");
                    Assert.True(Model.WaitFor(() => pendant.Message == "New settings saved."), pendant.Message);
                    Assert.True(pendant.Close());
                }

                Adapter adapter = PIB.Load(Path.Combine(Path.GetDirectoryName(files), "Model.xml")).Network.Adapters[0];
                Assert.Equal(IPAddress.Parse("192.0.2.50"), adapter.IPAddress);
                Assert.Equal(LANAdapterMethod.Manual, adapter.LANAdapterMethod);
            }
        }
    }
}
