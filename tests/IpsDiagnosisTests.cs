/*
 * Checks the IPS diagnosis entry and the system-info trees against small XML models. Each test
 * calls Load, which builds a main node with one node attached on port CAN1. The argument to Load
 * sets that attached node's configuration-file attributes. The test then either runs DiagnosisIPS
 * through Details, or initializes IpsInfoNode and TpuIpsInfoNode and walks their children.
 */
using System.Linq;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using DRAVEVIO.Robotics.Paint.TPU.Screens.SystemInfo;
using Xunit;

namespace Tests
{
    public class IpsDiagnosisTests
    {
        /// <summary>A main node, loaded, with one node attached that has the given attributes.</summary>
        private static void Load(string attached)
        {
            Model.Load("<model><client><module name='tpu-ici' version='1.4.2'/></client>" +
                "<node address='192.0.2.10' main='true' total='3'><library name='ici' version='1.2'/><module name='pib-ips' version='2.3'/>" +
                "<port name='CAN1'><node address='192.0.2.10.2' " + attached + "><module name='atom' version='3.0'/></node></port></node></model>");
        }

        /// <summary>
        /// Returns null when Check passes and otherwise the trimmed ErrorDetails, so each case
        /// compares one string.
        /// </summary>
        private static string Details(ITpuTpuWndDiagnosisEntry entry)
        {
            return entry.Check() ? null : entry.ErrorDetails.Trim();
        }

        [Fact]
        public void DiagnosisNamesTheNodeWithFailedFilesUnderPib()
        {
            Load("total='4' failed='2'");
            Assert.Equal("2 configuration file(s) failed on node PIB.2.", Details(new DiagnosisIPS()));
        }

        [Fact]
        public void InfoTreesListTheNodesNestedAndTheClientModules()
        {
            Load("total='1'");
            ITpuPropertyItem ips = new IpsInfoNode();
            Assert.True(((ISystemInfoNode)ips).Init(null));
            ITpuPropertyItem main = ips.Children.Single();
            Assert.Equal("192.0.2.10", main.Name);
            // The main node lists its modules first, then the attached node, named by parent and
            // child address joined with a slash.
            Assert.Equal(new[] { "pib-ips 2.3", "192.0.2.10/192.0.2.10.2" }, main.Children.Select(c => c.Name));
            Assert.Equal("atom 3.0", main.Children[1].Children.Single().Name);

            ITpuPropertyItem tpu = new TpuIpsInfoNode();
            Assert.True(((ISystemInfoNode)tpu).Init(null));
            Assert.Equal("TPU ici", tpu.Name);
            Assert.Equal("tpu-ici 1.4.2", tpu.Children.Single().Name);
        }

        [Fact]
        public void ConfigStateFailsWithoutStateWithFailedFilesOrNoneLoadedPassesWithNoneExpected()
        {
            // An attached node with no attributes has no configuration state. Failed files name
            // the node as PIB.2. Two files expected with none loaded fails the whole IPS. Zero
            // expected passes.
            Load(string.Empty);
            Assert.Equal("Node 192.0.2.10.2: no configuration state (node state Active).", Details(new DiagnosisIPS()));
            Load("total='2' failed='1'");
            Assert.Equal("1 configuration file(s) failed on node PIB.2.", Details(new DiagnosisIPS()));
            Load("total='2' loaded='0'");
            Assert.Equal("Configuration of the IPS nodes failed.", Details(new DiagnosisIPS()));
            Load("total='0'");
            Assert.Null(Details(new DiagnosisIPS()));
        }
    }
}
