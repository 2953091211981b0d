/*
 * Covers the purge screen and DiagnosisPurge for models with and without a purger element. With a
 * purger, the diagnosis fails until the cycle completes and then passes. Without one, the screen
 * refuses to open and the diagnosis passes. A purger marked ex='false' shows "Non EX.", fails the
 * diagnosis and is not purged.
 */
using DRAVEVIO.Robotics.Paint.PIB;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class PurgeTests
    {
        private const string Node = "<node address='1' main='true' total='1'/>";

        [Fact]
        public void PurgeScreenFollowsTheCycleAndDiagnosisPassesOncePurged()
        {
            Model.Load("<model>" + Node + "<purger cfgTime='3' tick='300'/></model>");
            ITpuTpuWndDiagnosisEntry diagnosis = new DiagnosisPurge();
            // Before the screen runs the cycle, the purger still waits for normal pressure, so the
            // check fails.
            Assert.False(diagnosis.Check());
            Assert.Equal("Purge: waiting for normal pressure.", diagnosis.ErrorDetails);

            TpuWndPurge screen = new TpuWndPurge();
            TpuPendant pendant = Model.Open(screen);
            TpuLabel status = (TpuLabel)screen.Controls["lblStatus"];
            Assert.True(Model.WaitFor(() => status.Text == "Purging complete."));
            pendant.WaitIdle();
            TpuProgressBar bar = (TpuProgressBar)screen.Controls["progressPurge"];
            // The bar's maximum and value both reach cfgTime, 3, which lblMax also shows.
            Assert.Equal(3, bar._max);
            Assert.Equal(3, bar.Value);
            Assert.Equal("3", screen.Controls["lblMax"].Text);
            Assert.True(diagnosis.Check());
            pendant.Close();
        }

        [Fact]
        public void NoPurgerKeepsTheScreenClosedAndPassesNonExFails()
        {
            Model.Load("<model>" + Node + "</model>");
            // Open returns false when the model has no purger, so no window is shown.
            Assert.False(new TpuPendant().Open(new TpuWndPurge(), null));
            Assert.True(((ITpuTpuWndDiagnosisEntry)new DiagnosisPurge()).Check());

            Model.Load("<model>" + Node + "<purger ex='false' cfgTime='3' tick='20'/></model>");
            TpuWndPurge screen = new TpuWndPurge();
            TpuPendant pendant = Model.Open(screen);
            Assert.Equal("Non EX.", screen.Controls["lblStatus"].Text);
            ITpuTpuWndDiagnosisEntry diagnosis = new DiagnosisPurge();
            Assert.False(diagnosis.Check());
            Assert.Equal("Purge: non Ex.", diagnosis.ErrorDetails);
            Assert.False(PIB.Instance.IPS.Purger.Purged);
            pendant.Close();
        }
    }
}
