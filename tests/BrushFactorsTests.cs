/*
 * Checks that the brush factors screen lists one row per channel with its factor and a % unit,
 * that the Factor buttons change only the selected channel's factor, and that the grid stops
 * following factor changes once the pendant is closed.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.Controller.IRC5.Paint;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class BrushFactorsTests
    {
        [Fact]
        public void ShortcutStepsSelectedChannelFactorAndGridFollowsUntilClosed()
        {
            Model.Load(@"<model files='Files'><node address='1' state='Active' main='true'/><device name='B1' path='/B1' node='1'/>
                <brushdevice name='Brush B1' device='B1'><channel name='Flow' factor='100'/><channel name='Speed' factor='80'/><channel name='Air' factor='120'/></brushdevice></model>");
            TpuWndBrushFactors screen = new TpuWndBrushFactors();
            TpuPendant pendant = Model.Open(screen);
            TpuGrid grid = screen.Controls.OfType<TpuGrid>().Single();
            // Row 2 is Speed, the second channel, and the two Down presses select it.
            Assert.Equal("80", grid.Items[1, 2].Text);
            pendant.Key(Keys.Down);
            pendant.Key(Keys.Down);
            pendant.Press("Factor.Increase10");
            // The grid updates asynchronously, so WaitFor polls: 80 + 10 gives 90, then Hundred
            // sets it to 100 while Flow and Air keep their values.
            Assert.True(Model.WaitFor(() => grid.Items[1, 2].Text == "90"));
            pendant.Press("Factor.Hundred");
            Assert.True(Model.WaitFor(() => grid.Items[1, 2].Text == "100"));
            Assert.Equal("100", grid.Items[1, 1].Text);
            Assert.Equal("120", grid.Items[1, 3].Text);
            Assert.Equal("%", grid.Items[2, 2].Text);

            // A closed window no longer follows the factors.
            Assert.True(pendant.Close());
            new Factor().SetBrushFactor("Speed", 5, false);
            Assert.Equal("100", grid.Items[1, 2].Text);
        }
    }
}
