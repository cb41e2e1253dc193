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
        // values added together go in as single ones do: offset, and a new set seeded
        graph.AddSet(9, Color.Blue, "count", 20, false);
        graph.AddSet(10, Color.Green, "presence", 30, true);
        graph.AddValues(new ushort[] { 9, 10 }, new[] { 3, 1 });

        GraphData saved = null;
        graph.WriteGraphDataRequest += (s, d) => saved = d;
        graph.SaveData();

        Assert.NotNull(saved);
        var points = saved.DataSet[7].points;
        Assert.Equal(15, points[0].Y);
        Assert.Equal(19, points[points.Count - 1].Y);
        Assert.Equal(new[] { 23, 23 }, saved.DataSet[9].points.ConvertAll(p => p.Y));
        Assert.Equal(new[] { 31, 31, 31 }, saved.DataSet[10].points.ConvertAll(p => p.Y));

        var viewer = new GraphView.GraphView(panel, Color.White);
        viewer.Load(saved);
        Pump(100);
        Assert.Same(saved, viewer.AllData);
        viewer.Close();
        graph.Close();
        form.Close();
    }
}
