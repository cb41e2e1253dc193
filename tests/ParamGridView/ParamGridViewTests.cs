using System.Linq;
using System.Windows.Forms;
using ParamGridView;
using Xunit;

public class ParamGridViewTests
{
    [Fact]
    public void PagesAndParametersShowValuesUpdateAndCollapseExpand()
    {
        var panel = new Panel();
        var grid = new paramGridView(panel);
        var page = grid.AddPage(1, "Page one", null, true);
        var par = grid.AddParameter(1, 0, 42, "Sensitivity", false, "mV", false, null, null);
        grid.UpdateValue(par.Index, "17", "17");

        var dgv = panel.Controls.OfType<DataGridView>().Single();
        Assert.Equal("Page one", page.Cells[1].Value);
        Assert.Equal("17", dgv.Rows[par.Index].Cells[2].Value);
        Assert.Equal("mV", dgv.Rows[par.Index].Cells[3].Value);

        var menu = page.HeaderCell.ContextMenuStrip;
        menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Collapse all").PerformClick();
        Assert.False(dgv.Rows[par.Index].Visible);
        menu.Items.Cast<ToolStripItem>().Single(i => i.Text == "Expand all").PerformClick();
        Assert.True(dgv.Rows[par.Index].Visible);
    }
}
