using System;
using System.Drawing;
using System.Windows.Forms;
using GraphView;
using Xunit;

public class GraphViewTests
{
    static void Pump(int ms)
    {
        var end = DateTime.Now.AddMilliseconds(ms);
        while (DateTime.Now < end) { Application.DoEvents(); System.Threading.Thread.Sleep(10); }
    }

    [Fact]
    public void GraphTakesSetsAndValuesAndSavesItsData()
    {
        var form = new Form { Width = 400, Height = 300 };
        var panel = new Panel { Dock = DockStyle.Fill };
        form.Controls.Add(panel);
        form.Show();
        var graph = new GraphView.GraphView(panel, Color.White);
        graph.AddSet(7, Color.Red, "speed", 10, false);
        graph.Start();
        graph.AddValue(7, 5);
        Pump(100);
        graph.AddValue(7, 9);
        Assert.Throws<Exception>(() => graph.AddValue(8, 1));

        GraphData saved = null;
        graph.WriteGraphDataRequest += (s, d) => saved = d;
        graph.SaveData();

        Assert.NotNull(saved);
        var points = saved.DataSet[7].points;
        Assert.Equal(15, points[0].Y);
        Assert.Equal(19, points[points.Count - 1].Y);

        var viewer = new GraphView.GraphView(panel, Color.White);
        viewer.Load(saved);
        Pump(100);
        Assert.Same(saved, viewer.AllData);
        viewer.Close();
        graph.Close();
        form.Close();
    }
}
