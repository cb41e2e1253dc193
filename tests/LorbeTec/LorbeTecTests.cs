using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using LorbeTec;
using Xunit;

public class LorbeTecTests
{
    [Fact]
    public void LogSystemDispatchesEntriesToSourceSubscribers()
    {
        var got = new List<string>();
        var arrived = new ManualResetEventSlim();
        LogSystem.AddSource("test-source", m => { lock (got) got.Add(m); arrived.Set(); });

        LogSystem.AddToLog(new LogEntry(Severity.WARNING, "test-source", "disk nearly full"));

        Assert.True(arrived.Wait(5000));
        Assert.Contains(got, m => m.EndsWith("(WARNING): test-source: disk nearly full"));
        Assert.Contains("test-source", LogSystem.GetSources());
    }

    [Fact]
    public void TimerExpiresOnceAfterTheDelayAndStopCancels()
    {
        int fired = 0;
        var timer = new SelbeFenTimer(_ => Interlocked.Increment(ref fired));
        timer.ExpireIn(SelbeFenTimer.Delay.ExpireIn50ms);
        Thread.Sleep(400);
        Assert.Equal(1, fired);

        timer.ExpireIn(200);
        timer.Stop();
        Thread.Sleep(400);
        Assert.Equal(1, fired);
        timer.Dispose();
    }

    [Fact]
    public void GpsCenterPointOfPointsAroundTheEquator()
    {
        var c = GPSCenterPoint.GetGPSCenterPoint(new List<PointD> { new PointD(10, 1), new PointD(12, -1) });
        Assert.Equal(11.0, c.X, 6);
        Assert.Equal(0.0, c.Y, 6);
        Assert.Throws<ArgumentOutOfRangeException>(() =>
            GPSCenterPoint.GetGPSCenterPoint(new List<PointD> { new PointD(0, 91), new PointD(0, 0) }));
    }

    [Fact]
    public void PeriodIsSplitIntoDays()
    {
        var days = PeriodsToDays.BreakPeriodIntoDays(new DateTime(2026, 1, 1, 22, 0, 0), new DateTime(2026, 1, 3, 10, 0, 0));
        Assert.Equal(6, days.Length);
        Assert.Equal(new DateTime(2026, 1, 1, 23, 59, 59, 999), days[1]);
        Assert.Equal(new DateTime(2026, 1, 2), days[2]);
        Assert.Equal(new DateTime(2026, 1, 3, 10, 0, 0), days[5]);
        Assert.Empty(PeriodsToDays.BreakPeriodIntoDays(DateTime.Today, DateTime.Today));
    }

    [Fact]
    public void RollingAverageCountsOnlyRecentValues()
    {
        var all = new Average();
        all.AddValue(2);
        all.AddValue(4);
        Assert.Equal(3.0, (double)all.GetAverage());

        var recent = new Average(TimeSpan.FromMilliseconds(100));
        recent.AddValue(100);
        Thread.Sleep(250);
        recent.AddValue(2);
        recent.AddValue(4);
        Assert.Equal(3.0, (double)recent.GetAverage());
    }

    [Fact]
    public void GuidLabelsSurviveAnXmlRoundTrip()
    {
        var id = Guid.NewGuid();
        var list = new GUIDToStringsList();
        list.Add(id, "de-de", "Zaehler");
        list.Add(id, "en-us", "Counter");
        var file = Path.GetTempFileName();
        Assert.True(list.SaveToXMLFile(file));

        var back = new GUIDToStringsList(file);
        string guidText = "";
        Assert.Equal("Counter", back.GetCounterLabel(id, "en-us", ref guidText));
        Assert.Equal(id.ToString(), guidText);
        var unknown = Guid.NewGuid();
        Assert.Equal(unknown.ToString("N"), back.GetCounterLabel(unknown, "en-us", ref guidText));
        File.Delete(file);
    }
}
