/*
 * Checks MAC ID changes on the idrive screen, which lists each unit's MacId and serial in a grid
 * below a header row. Each call to EnterMacId loads a fresh model with units 3 and 5, so one
 * refused value does not affect the next.
 */
using System.Linq;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class IdriveTests
    {
        /// <summary>Opens the screen on two units (MacId 3 and 5) and enters the first with the MacId typed.</summary>
        private static TpuPendant EnterMacId(string macId, out TpuGrid grid)
        {
            Model.Load("<model files='Files'><idrive macId='3' serial='SN-1'/><idrive macId='5' serial='SN-2'/></model>");
            TpuWndIpsIdrive screen = new TpuWndIpsIdrive();
            TpuPendant pendant = Model.Open(screen);
            grid = screen.Controls.OfType<TpuGrid>().Single();
            TpuPopupBase.Answer = popup => macId;
            pendant.Key(Keys.Return);
            pendant.WaitIdle();
            TpuPopupBase.Answer = null;
            return pendant;
        }

        [Fact]
        public void EnterSetsFreeMacIdAndReloadsList()
        {
            TpuGrid grid;
            TpuPendant pendant = EnterMacId("7", out grid);
            // The three rows are the header and the two units; SN-1 keeps the first row with its
            // new MacId 7, and the second unit keeps 5.
            Assert.True(Model.WaitFor(() => grid.Items.Rows == 3 && grid.Items[0, 1].Text == "7"));
            Assert.Equal("SN-1", grid.Items[1, 1].Text);
            Assert.Equal("5", grid.Items[0, 2].Text);
            pendant.Close();
        }

        [Fact]
        public void TakenOrTooHighMacIdIsRefused()
        {
            // 5 is already used by SN-2, and 64 is refused as too high; in both cases the first
            // row keeps 3 and the pendant shows the failure message.
            foreach (string macId in new[] { "5", "64" })
            {
                TpuGrid grid;
                TpuPendant pendant = EnterMacId(macId, out grid);
                Assert.Equal("Failed to set MAC ID.", pendant.Message);
                Assert.Equal("3", grid.Items[0, 1].Text);
                pendant.Close();
            }
        }
    }
}
