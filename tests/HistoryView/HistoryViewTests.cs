using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using HistoryView;
using LorbeTec;
using Newtonsoft.Json.Linq;
using TelmeTro;
using TelmeTro.Properties;
using Xunit;

/// <summary>
/// The history window of a cloud device against the local cloud stand-in (stubs/CloudServer),
/// seeded with one traffic detector dataport holding six records ten minutes apart.
/// </summary>
public class HistoryViewTests : IDisposable
{
    const string User = "user@example.com", Password = "secret";
    const long First = 1797163200;
    readonly CloudServer.Server _server;
    readonly CloudSingleton _cloud;
    readonly HVMain _window;
    readonly Dataport _dataport;

    static long Time(int record)
    {
        return First + 600 * record;
    }

    static DateTime Local(long unixTime)
    {
        return UnixTime.FromUnixTime(unixTime).ToLocalTime();
    }

    /// <summary>A vehicle at the record's local time, speed 50 + record km/h, 4.5 m long.</summary>
    static string Value(int record)
    {
        DateTime t = Local(Time(record));
        return new JObject(new JProperty("trafficData", new JArray(t.ToString("HH"), t.ToString("mm"), t.ToString("ss"), (50 + record).ToString(), "45", record.ToString()))).ToString(Newtonsoft.Json.Formatting.None);
    }

    public HistoryViewTests()
    {
        LogSystem.CreateLogSystem();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        TelmeTroSettings.Default.PortalsApiUrl = "http://127.0.0.1:" + port + "/api/portals/v1/";
        var values = new JArray(Enumerable.Range(0, 6).Select(i => new JArray(Time(i), Value(i))));
        var seed = JObject.Parse(@"{ users: [ { email: 'user@example.com', password: 'secret' } ],
            portals: [ { id: '1000000001', rid: 'a1', name: 'Roads', key: 'k1', devices: [ 'd1' ] } ],
            devices: [ { rid: 'd1', sn: '0a0b0c0d', model: 'BS2-T', vendor: 'traffic', name: 'Main road', status: 'activated', key: 'k2',
                dataports: [ { rid: 'e1', alias: '003__trafficData', name: '003__trafficData' } ] } ] }");
        seed.SelectToken("devices[0].dataports[0]")["values"] = values;
        _server = new CloudServer.Server(seed.ToString());
        _server.Start(port);
        _cloud = CloudSingleton.GetCloudInterface();
        Portal portal = _cloud.SignIn(User, Password).Single();
        portal.getDevices();
        CloudDevice device = portal.DeviceList.Single();
        _dataport = device.ListOfDataports.Single();
        _window = new HVMain(device);
        _window.Show();
        Application.DoEvents();
    }

    public void Dispose()
    {
        _window.Dispose();
        _cloud.SignOut();
        _server.Stop();
    }

    T Find<T>(string name) where T : Control
    {
        return (T)_window.Controls.Find(name, true).Single();
    }

    TreeNode DataportNode
    {
        get { return Find<TreeView>("treeView1").Nodes[0].Nodes.Cast<TreeNode>().Single(); }
    }

    DataGridView Grid
    {
        get { return Find<DataGridView>("dataGridView1"); }
    }

    string[] GridValues
    {
        get { return Grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Value"].Value).ToArray(); }
    }

    string[] StoredValues()
    {
        return _dataport.GetRecords(Local(First - 3600), DateTime.Now.AddHours(1), 100).Select(r => r[1].ToString()).ToArray();
    }

    static IEnumerable<T> All<T>(Control c) where T : Control
    {
        foreach (Control k in c.Controls)
        {
            if (k is T)
                yield return (T)k;
            foreach (T x in All<T>(k))
                yield return x;
        }
    }

    /// <summary>
    /// Clicks a button while the dialog of type TDialog it opens gets its answer. Any other dialog
    /// (an error message) is closed after 5 s, so that the test fails instead of waiting.
    /// </summary>
    static void ClickAndAnswer<TDialog>(Action click, Action<TDialog> answer) where TDialog : Form
    {
        var timer = new Timer { Interval = 50 };
        int ticks = 0;
        timer.Tick += (s, e) =>
        {
            TDialog dialog = Application.OpenForms.OfType<TDialog>().FirstOrDefault(f => f.Visible);
            if (dialog == null && ++ticks < 100)
                return;
            timer.Stop();
            if (dialog != null)
                answer(dialog);
            else
                Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
        };
        timer.Start();
        click();
        timer.Dispose();
    }

    static void Press(Form dialog, string buttonText)
    {
        All<Button>(dialog).Single(b => b.Text == buttonText).PerformClick();
    }

    [Fact]
    public void TheGridShowsTheCheckedDataportsRecordsInThePickedRange()
    {
        Find<TreeView>("treeView1").SelectedNode = DataportNode;
        Find<Button>("btnLoadDateRange").PerformClick();
        Assert.Equal(Local(Time(5)).ToString(), Find<TextBox>("tbEnd").Text);

        ClickAndAnswer<HistoryView.DateTimePicker>(() => Find<Button>("btnPickStartDate").PerformClick(), picker =>
        {
            All<System.Windows.Forms.DateTimePicker>(picker).Single().Value = Local(Time(2));
            Press(picker, "OK");
        });
        Assert.Equal(Local(Time(2)).ToString(), Find<TextBox>("tbBegin").Text);

        DataportNode.Checked = true;
        Assert.Equal(new[] { Value(2), Value(3), Value(4), Value(5) }, GridValues);
        Assert.Equal(Local(Time(2)).ToString(), Grid.Rows[0].Cells["Timestamp"].Value);
    }

    [Fact]
    public void TheChartsCountVehiclesAndAverageTheirSpeedPerQuarterHour()
    {
        Find<TextBox>("tbBegin").Text = Local(Time(0)).ToString();
        Find<TextBox>("tbEnd").Text = Local(Time(5)).ToString();
        DataportNode.Checked = true;
        Find<TabControl>("tabControl1").SelectedIndex = 1;

        // Records every 10 minutes from a full hour fall 2, 1, 2, 1 into the quarters.
        Series counts = Find<Chart>("chartTop").Series.Single();
        Series speeds = Find<Chart>("chartBottom").Series.Single();
        Assert.Equal(new double[] { 2, 1, 2, 1 }, counts.Points.Select(p => p.YValues[0]));
        Assert.Equal(new[] { 50.5, 52, 53.5, 55 }, speeds.Points.Select(p => p.YValues[0]));
        Assert.Equal(Local(Time(0)).ToOADate(), counts.Points[0].XValue, 6);
    }

    [Fact]
    public void AnEditedValueIsWrittenToTheDataport()
    {
        Find<TextBox>("tbBegin").Text = Local(Time(0)).ToString();
        Find<TextBox>("tbEnd").Text = Local(Time(5)).ToString();
        DataportNode.Checked = true;
        Grid.CurrentCell = Grid.Rows[1].Cells["Value"];

        ClickAndAnswer<frmTextInput>(() => Grid.ContextMenu.MenuItems[2].PerformClick(), input =>
        {
            Assert.Equal(Value(1), input.tbDataportValue.Text);
            input.tbDataportValue.Text = "{\"cmd\":\"resend\"}";
            Press(input, "Send");
        });

        Assert.Equal(7, StoredValues().Length);
        Assert.Equal("{\"cmd\":\"resend\"}", _dataport.Value);
    }

    [Fact]
    public void DeleteRemovesThePointsOfTheRangeOrNothingWhenCancelled()
    {
        Find<TextBox>("tbBegin").Text = Local(Time(2)).ToString();
        Find<TextBox>("tbEnd").Text = Local(Time(4)).ToString();
        DataportNode.Checked = true;

        ClickAndAnswer<DeleteQuestion>(() => Find<Button>("btnDelete").PerformClick(), q => Press(q, "Cancel"));
        Assert.Equal(6, StoredValues().Length);

        ClickAndAnswer<DeleteQuestion>(() => Find<Button>("btnDelete").PerformClick(), q => Press(q, "Delete range"));
        Assert.Equal(new[] { Value(0), Value(1), Value(5) }, StoredValues());
    }
}
