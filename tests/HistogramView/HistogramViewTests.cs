using System.Windows.Forms;
using HistogramView;
using Xunit;

public class HistogramViewTests
{
    [Fact]
    public void ValuesAreCountedInTheirBins()
    {
        var panel = new Panel { Width = 200, Height = 120 };
        var h = new HistogramView.HistogramView(panel, 0, 10, 5, 0, 50);
        h.AddValue(2.04f);
        h.AddValue(1.96f);
        h.AddValue(7.3f, true);
        h.AddValue(11f);

        Assert.Equal(2u, h.ValueAt(2.0f, false));
        Assert.Equal(0u, h.ValueAt(2.0f, true));
        Assert.Equal(1u, h.ValueAt(7.3f, true));
        Assert.Equal(0u, h.ValueAt(11f, false));
    }
}
