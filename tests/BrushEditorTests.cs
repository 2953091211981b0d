/*
 * Drives the brush table editor through a pendant against a model whose brush device B uses table
 * 1, seeded as the file B/Table1.bt. Each test loads a fresh model and files folder with Open,
 * moves the cursor with keys, answers popups through TpuPopupBase.Answer, and then checks the
 * table file, the pendant's message or title, or the grid's cell colors read through Cell. Answer
 * stays set until a test clears it, so one reply covers every popup raised up to that point.
 */
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DRAVEVIO.Robotics.Paint.TPU;
using DRAVEVIO.Robotics.Paint.TPU.Controls;
using DRAVEVIO.Robotics.Paint.TPU.Screens.IPS;
using Xunit;

namespace Tests
{
    public class BrushEditorTests
    {
        /// <summary>
        /// Flow accepts 0 to 500 and Speed 10 to 60; the color checks rely on these bounds, for
        /// example a Speed of 5 is out of range.
        /// </summary>
        private const string Xml = @"<model><device name='B' path='/B'/><applicator name='A1'/>
<brushdevice name='Brush' device='B' table='1'><channel name='Flow' min='0' max='500'/><channel name='Speed' min='10' max='60'/></brushdevice></model>";

        /// <summary>
        /// Returns the files folder through files; each table line becomes one grid row with the
        /// Flow value then the Speed value, so the default gives the rows 150/30 and 220/45.
        /// </summary>
        private static TpuPendant Open(TpuWndIpsBrushEditor editor, out string files, string table = "150 30\n220 45\n")
        {
            files = Model.Load(Xml, "B/Table1.bt", table);
            return Model.Open(editor);
        }

        private static TpuGrid.TpuGridItem Cell(TpuWndIpsBrushEditor editor, int column, int row)
        {
            // gridData is a private field, so it is read by reflection; if the editor has no field
            // of that name, GetField returns null and the call throws.
            TpuGrid grid = (TpuGrid)typeof(TpuWndIpsBrushEditor).GetField("gridData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(editor);
            // Items is indexed column first: column 1 is Flow, column 2 is Speed, and row 1 is the
            // first table line.
            return grid.Items[column, row];
        }

        private static void Enter(TpuPendant pendant, string answer)
        {
            // Every popup, the num pad included, gets the same reply; the reply is not cleared
            // here, so callers reset it.
            TpuPopupBase.Answer = popup => answer;
            pendant.Key(Keys.Enter);
            pendant.WaitIdle();
        }

        [Fact]
        public void CellSetThroughNumPadIsSavedToTableFile()
        {
            string files;
            TpuPendant pendant = Open(new TpuWndIpsBrushEditor(), out files);
            // The cursor starts on Flow in the first row, so Right moves to that row's Speed value
            // 30, which the num pad replaces with 42.
            pendant.Key(Keys.Right);
            Enter(pendant, "42");
            pendant.Press("Table.Save");
            pendant.WaitIdle();
            TpuPopupBase.Answer = null;

            Assert.Equal("150 42\n220 45\n", File.ReadAllText(Path.Combine(files, "B/Table1.bt")));
            Assert.Equal("Table1 saved.", pendant.Message);
        }

        [Fact]
        public void NewAndSaveAsNeedTableNumberAndAskToReplace()
        {
            string files;
            TpuPendant pendant = Open(new TpuWndIpsBrushEditor(), out files);
            // Returns the text of a table file under B, or null when that file does not exist.
            System.Func<string, string> table = name => File.Exists(Path.Combine(files, "B", name)) ? File.ReadAllText(Path.Combine(files, "B", name)) : null;

            // Both commands apply the same name checks: a name with no number is refused, and a
            // name whose number is already used asks before replacing.
            foreach (string command in new[] { "Table.SaveAs", "Table.New" })
            {
                TpuPopupBase.Answer = popup => "foo";
                pendant.Press(command);
                pendant.WaitIdle();
                Assert.Equal("Invalid table name: foo", pendant.Message);

                string asked = null;
                // The name prompt gets "my table1", from which the number 1 is taken; the
                // confirmation is a TpuPopupMessage and is refused with No, so Table1.bt must keep
                // its text.
                TpuPopupBase.Answer = popup =>
                {
                    if (!(popup is TpuPopupMessage))
                        return "my table1";
                    asked = popup.Text;
                    return "No";
                };
                pendant.Press(command);
                pendant.WaitIdle();
                Assert.Equal("Table 1 already exists. Replace it?", asked);
                Assert.Equal("150 30\n220 45\n", table("Table1.bt"));
            }
            // The refused names did not write a table 0 file.
            Assert.Null(table("Table0.bt"));

            TpuPopupBase.Answer = popup => "Table6";
            pendant.Press("Table.SaveAs");
            pendant.WaitIdle();
            // Save As copies the open table's rows into the new file; New writes an empty file and
            // opens it, as the title shows.
            Assert.Equal("150 30\n220 45\n", table("Table6.bt"));
            TpuPopupBase.Answer = popup => "Table7";
            pendant.Press("Table.New");
            pendant.WaitIdle();
            TpuPopupBase.Answer = null;
            Assert.Equal(string.Empty, table("Table7.bt"));
            Assert.Contains("Table7", pendant.Title);
        }

        [Fact]
        public void CellsAreBlueWhenChangedRedOutOfRangeAndBlackAfterSave()
        {
            string files;
            TpuWndIpsBrushEditor editor = new TpuWndIpsBrushEditor();
            // Speed 5 in the first line is below its minimum of 10, so that cell is red as soon as
            // the table opens.
            TpuPendant pendant = Open(editor, out files, "150 5\n220 45\n");
            Assert.Equal(System.Drawing.Color.Red, Cell(editor, 2, 1).Color);

            // 500 equals Flow's maximum, so it is in range and the changed cell turns blue; 501
            // exceeds it and turns red, and 10 for Speed equals its minimum.
            Enter(pendant, "500");
            Assert.Equal(System.Drawing.Color.Blue, Cell(editor, 1, 1).Color);
            pendant.Key(Keys.Down);
            Enter(pendant, "501");
            Assert.Equal(System.Drawing.Color.Red, Cell(editor, 1, 2).Color);
            pendant.Key(Keys.Right);
            Enter(pendant, "10");
            Assert.Equal(System.Drawing.Color.Blue, Cell(editor, 2, 2).Color);

            // The last reply stays set through the save; afterwards the changed in-range cells go
            // back to black, while the out-of-range 501 stays red.
            pendant.Press("Table.Save");
            pendant.WaitIdle();
            TpuPopupBase.Answer = null;
            Assert.Equal(System.Drawing.Color.Black, Cell(editor, 1, 1).Color);
            Assert.Equal(System.Drawing.Color.Red, Cell(editor, 1, 2).Color);
            Assert.Equal(System.Drawing.Color.Black, Cell(editor, 2, 2).Color);
        }
    }
}
