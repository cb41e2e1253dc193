// Stand-in for the GMap.NET map control (GMap.NET.Core / GMap.NET.WindowsForms), which no package
// registry serves and which needs map tiles and a geocoder from the network. Only the members that
// MapView's MapViewFrm and GeoMapTabManager call: a control that keeps position, zoom and markers,
// converts between control pixels and latitude/longitude (Web Mercator, 256-pixel tiles), draws the
// markers on a plain background instead of tiles, and geocodes from a small local table.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET.WindowsForms.Markers;

namespace GMap.NET
{
    public struct PointLatLng
    {
        public double Lat;
        public double Lng;

        public PointLatLng(double lat, double lng)
        {
            Lat = lat;
            Lng = lng;
        }
    }

    public enum GeoCoderStatusCode { G_GEO_SUCCESS, G_GEO_UNKNOWN_ADDRESS }

    public enum MouseWheelZoomType { MousePositionAndCenter }
}

namespace GMap.NET.WindowsForms
{
    public enum HelperLineOptions { DontShow }

    public enum ScaleModes { Integer }

    public class GMapOverlay
    {
        public string Id { get; }
        public List<GMapMarker> Markers { get; } = new List<GMapMarker>();

        public GMapOverlay(string id)
        {
            Id = id;
        }
    }

    public class GMapControl : UserControl
    {
        const double TileSize = 256;

        /// <summary>Addresses the geocoder knows, compared without case.</summary>
        public static readonly Dictionary<string, PointLatLng> GeoCodes = new Dictionary<string, PointLatLng>(StringComparer.OrdinalIgnoreCase)
        {
            { "Musterstrasse 1, Musterdorf, Switzerland", new PointLatLng(46.9480, 7.4474) },
        };

        double _zoom;
        Point _dragStart;
        PointLatLng _dragStartPosition;

        public float Bearing { get; set; }
        public bool CanDragMap { get; set; }
        public Color EmptyTileColor { get; set; } = Color.Navy;
        public bool GrayScaleMode { get; set; }
        public HelperLineOptions HelperLineOption { get; set; }
        public int LevelsKeepInMemmory { get; set; }
        public bool MarkersEnabled { get; set; } = true;
        public int MaxZoom { get; set; } = 22;
        public int MinZoom { get; set; } = 2;
        public MouseWheelZoomType MouseWheelZoomType { get; set; }
        public bool NegativeMode { get; set; }
        public bool PolygonsEnabled { get; set; }
        public int RetryLoadTile { get; set; }
        public bool RoutesEnabled { get; set; }
        public ScaleModes ScaleMode { get; set; }
        public Color SelectedAreaFillColor { get; set; }
        public bool ShowTileGridLines { get; set; }
        public List<GMapOverlay> Overlays { get; } = new List<GMapOverlay>();

        PointLatLng _position;
        /// <summary>The latitude/longitude shown at the centre of the control.</summary>
        public PointLatLng Position
        {
            get { return _position; }
            set { _position = value; Invalidate(); }
        }

        /// <summary>Kept between MinZoom and MaxZoom.</summary>
        public double Zoom
        {
            get { return _zoom; }
            set { _zoom = Math.Max(MinZoom, Math.Min(MaxZoom, value)); Invalidate(); }
        }

        public GMapControl()
        {
            DoubleBuffered = true;
        }

        /// <summary>Looks the text up in GeoCodes and centres the map on it when found.</summary>
        public GeoCoderStatusCode SetPositionByKeywords(string keys)
        {
            PointLatLng p;
            if (keys == null || !GeoCodes.TryGetValue(keys.Trim(), out p))
                return GeoCoderStatusCode.G_GEO_UNKNOWN_ADDRESS;
            Position = p;
            return GeoCoderStatusCode.G_GEO_SUCCESS;
        }

        double MapSize { get { return TileSize * Math.Pow(2, _zoom); } }

        // World pixel of a point at the current zoom.
        void ToWorld(PointLatLng p, out double x, out double y)
        {
            double sin = Math.Sin(Math.Max(-85.0511, Math.Min(85.0511, p.Lat)) * Math.PI / 180);
            x = (p.Lng + 180) / 360 * MapSize;
            y = (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * MapSize;
        }

        public PointLatLng FromLocalToLatLng(int x, int y)
        {
            double cx, cy;
            ToWorld(_position, out cx, out cy);
            double wx = cx + x - Width / 2.0;
            double wy = cy + y - Height / 2.0;
            double lng = wx / MapSize * 360 - 180;
            double lat = 90 - 360 * Math.Atan(Math.Exp((wy / MapSize - 0.5) * 2 * Math.PI)) / Math.PI;
            return new PointLatLng(lat, lng);
        }

        public Point FromLatLngToLocal(PointLatLng p)
        {
            double cx, cy, wx, wy;
            ToWorld(_position, out cx, out cy);
            ToWorld(p, out wx, out wy);
            return new Point((int)Math.Round(wx - cx + Width / 2.0), (int)Math.Round(wy - cy + Height / 2.0));
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _dragStart = e.Location;
            _dragStartPosition = _position;
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (CanDragMap && e.Button == MouseButtons.Left)
            {
                PointLatLng keep = _position;
                _position = _dragStartPosition;
                PointLatLng p = FromLocalToLatLng(Width / 2 - (e.X - _dragStart.X), Height / 2 - (e.Y - _dragStart.Y));
                _position = keep;
                Position = p;
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            Zoom += Math.Sign(e.Delta);
            base.OnMouseWheel(e);
        }

        /// <summary>No tiles: the background is EmptyTileColor, the markers are dots with their text.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(EmptyTileColor);
            PointLatLng c = _position;
            e.Graphics.DrawString(string.Format("{0:F5}, {1:F5}  zoom {2}", c.Lat, c.Lng, _zoom), Font, Brushes.White, 4, Height - 20);
            if (!MarkersEnabled)
                return;
            foreach (GMapOverlay o in Overlays)
                foreach (GMapMarker m in o.Markers)
                {
                    Point p = FromLatLngToLocal(m.Position);
                    e.Graphics.FillEllipse(Brushes.Red, p.X - 5, p.Y - 5, 10, 10);
                    e.Graphics.DrawString(m.ToolTipText, Font, Brushes.White, p.X + 7, p.Y - 7);
                }
        }
    }
}

namespace GMap.NET.WindowsForms.Markers
{
    public class GMapMarker
    {
        public PointLatLng Position { get; set; }
        public string ToolTipText { get; set; }
        public object Tag { get; set; }

        public GMapMarker(PointLatLng p)
        {
            Position = p;
        }
    }
}
