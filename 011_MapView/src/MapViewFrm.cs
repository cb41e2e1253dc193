/*
 * Hosts three tabs (a GMap geographic map, a ground-plan panel and a video page), each run by a
 * manager object that is built on demand and shares the one settings instance. Load builds the geo
 * manager and forwards its clicks through this form's own ClickOnLatLong event. Tab switches
 * create the ground-plan and video managers on their first visit and resize the geo and
 * ground-plan managers on later ones; ResizeEnd re-lays out the form and resizes the current tab.
 * Pressing Enter in the address box geocodes its text and saves successful addresses as history.
 * The public geoMap methods pass straight to the geo manager, so they need Load to have run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using System.Drawing;
using TelmeTro;
using System.Xml.Serialization;
using LorbeTec;
using System.Configuration;

namespace MapView
{
    public partial class MapViewFrm : Form
    {
        /// <summary>
        /// Each manager stays null until it is created: the geo one in Load, the others on the
        /// first selection of their tab.
        /// </summary>
        private GeoMapTabManager _geoTab;
        private GroundMapTabManager _gndTab;
        private VideoTabManager _videoTab;

        private MapUtils _mapUtils;
        /// <summary>
        /// The same object is passed to every manager and holds the address history, so all saves
        /// go through it.
        /// </summary>
        private MapViewFrmSettings _mvSettings;

        public delegate void ClickOnLatLongDelegate(object sender, GPSData data);
        public event ClickOnLatLongDelegate ClickOnLatLong;

        #region -- Constructor

        public MapViewFrm()
        {
            InitializeComponent();

            // Must exist before SetupAddressComboBox, which reads the stored history from it.
            _mvSettings = new MapViewFrmSettings();

            tabControl.SelectedIndexChanged += new EventHandler(tabControl_SelectedIndexChanged);
            _mapUtils = new MapUtils();
            SetupAddressComboBox(comboAddress);
            
            Load += new EventHandler(MapView_Load);

            comboAddress.KeyDown += new KeyEventHandler(comboAddress_KeyDown);

            comboAddress.Items.Add(@"Musterstrasse 1, Musterdorf, Switzerland");
            // History entries were added before the sample address, so index 0 selects the first
            // stored address if there is one and the sample only when the history is empty.
            comboAddress.SelectedIndex = 0;

            label2.Visible = false;
        }

        void MapView_Load(object sender, EventArgs e)
        {
            Localize();
            comboAddress.Select();

            // Created here and not in the tab handler because tab 0 is selected at start, and
            // SelectedIndexChanged fires only on a change.
            _geoTab = new GeoMapTabManager(gMapControl, _mvSettings);
            _geoTab.ToolStripMenu = toolStripMenuSatelliteView;
            _geoTab.Initialize();
            _geoTab.ClickOnLatLong += new GeoMapTabManager.ClickOnLatLongDelegate(_geoTab_ClickOnLatLong);

            gMapControl.ContextMenuStrip = toolStripMenuSatelliteView;
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Null if Load never ran.
            if(_geoTab != null)
            {
                _geoTab.Unsubscribe();
            }
        }

        void _geoTab_ClickOnLatLong(object sender, GPSData data)
        {
            if( ClickOnLatLong != null)
            {
                // Re-raised with the form, not the manager, as sender.
                ClickOnLatLong(this, data);
            }
        }



        #endregion

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            TabControl tc = (sender as TabControl);

            // Indices follow the designer's page order: 0 geo map, 1 ground-plan panel, 2 video
            // page.
            switch (tc.SelectedIndex)
            {
                case 0:
                    if (_geoTab == null)
                    {
                        // If the constructor throws, the field stays null and the next visit tries
                        // again. If Initialize throws, the field is already set, so later visits
                        // only resize.
                        try
                        {
                            _geoTab = new GeoMapTabManager(gMapControl, _mvSettings);
                            _geoTab.Initialize();
                        }
                        catch (Exception)
                        {

                        }
                    }
                    else
                    {
                        // Later visits pass the page's current size, which may have changed while
                        // another tab was shown.
                        _geoTab.ApplyNewSize(tabControl.TabPages[0].Size);
                    }

                    gMapControl.ContextMenuStrip = toolStripMenuSatelliteView;

                    break;

                case 1:
                    if (_gndTab == null)
                    {
                        try
                        {
                        _gndTab = new GroundMapTabManager(panelMap, _mvSettings);
                        _gndTab.Initialize();

                        }
                        catch (Exception)
                        {
                            
                    }
                    }
                    else
                    {
                        _gndTab.ApplyNewSize(tabControl.TabPages[1].Size);
                    }
                    break;

                case 2:
                    if (_videoTab == null)
                    {
                        try
                        {

                        // The video manager gets the page itself. It is only ever created here and
                        // has no resize branch.
                        _videoTab = new VideoTabManager(_mvSettings, tabControl.TabPages[2]);
                        _videoTab.Initialize();
                    }
                        catch (Exception)
                        {

                        }
                    }
                    break;

            }
        }

        #region UI Events

        void comboAddress_KeyDown(object sender, KeyEventArgs e)
        {
            MapViewFrmSettings s = (MapViewFrmSettings)SettingsBase.Synchronized(_mvSettings);

            if (e.KeyCode == Keys.Return)
            {
                // Geocodes the typed text and moves the map. Any status except G_GEO_SUCCESS
                // counts as a failure.
                GMap.NET.GeoCoderStatusCode status = gMapControl.SetPositionByKeywords(comboAddress.Text); // this does the geocoding

                if (status != GMap.NET.GeoCoderStatusCode.G_GEO_SUCCESS)
                {
                    // Any failure hides the map and shows the status name in label2.
                    // PositionLabel2 runs after the text is set, so the centring uses the label's
                    // new auto-sized width.
                    label2.Text = string.Format(Properties.Resources.String2, status.ToString());
                    gMapControl.Visible = false;
                    PositionLabel2();
                    label2.Visible = true;
                }
                else
                {
                    // Contains compares exact strings, so spellings that differ only in case are
                    // stored as separate entries.
                    if (!comboAddress.Items.Contains(comboAddress.Text))
                    {
                        // This adds the text safely only after the new input
                        // was proved to succeed in gecoding.
                        comboAddress.Items.Add(comboAddress.Text);
                        // The whole list is written as the history, including the sample address
                        // added by the constructor.
                        string[] strs = new string[comboAddress.Items.Count];
                        comboAddress.Items.CopyTo(strs, 0);

                        s.AddressHistory = strs;
                        s.Save();
                    }

                    gMapControl.Visible = true;
                    label2.Visible = false;
                }

                // Applied after every Enter, whether the lookup succeeded or not.
                gMapControl.Zoom = 19;
            }
        }

        private void SetupAddressComboBox(ComboBox cbox)
        {
            MapViewFrmSettings s = (MapViewFrmSettings)SettingsBase.Synchronized(_mvSettings);
            // With a null or empty history, autocomplete stays off.
            if (s.AddressHistory != null && s.AddressHistory.Length > 0)
            {
                cbox.Items.AddRange(s.AddressHistory);
                cbox.AutoCompleteCustomSource.AddRange(s.AddressHistory);
                cbox.AutoCompleteSource = AutoCompleteSource.CustomSource;
                cbox.AutoCompleteMode = AutoCompleteMode.Suggest;
            }
        }

        /// <summary>
        /// Wired to ResizeEnd, so it runs once after a resize drag ends. Tab 2 has no case.
        /// </summary>
        private void MapView_SizeChanged(object sender, EventArgs e)
        {
            Localize();

            switch(tabControl.SelectedIndex)
            {
                case 0:
                    _geoTab.ApplyNewSize(tabControl.TabPages[0].Size);
                    break;
                case 1:
                    _gndTab.ApplyNewSize(tabControl.TabPages[1].Size);
                    break;
            }
        }

        private void Localize()
        {
            int spacing = 6;

            // Horizontal positions
            label1.Text = Properties.Resources.String1;
            // Places the combo spacing pixels right of label1. For example, label1 at X 8 with
            // width 48 gives X 62, the designer's value.
            comboAddress.Location = new System.Drawing.Point(label1.Location.X + label1.Width + spacing,
                comboAddress.Location.Y);
            // For example, a page width of 953 and a label width of 48 give 953 - 48 - 20 = 885.
            comboAddress.Width = tabPage1.Width - label1.Width - 20;

            // Tabs
            tabPage1.Text = Properties.Resources.String3;
            tabPage2.Text = Properties.Resources.String4;
            tabPage3.Text = Properties.Resources.String5;
        }

        private void toolStripMenuItemLoadBackground_Click(object sender, EventArgs e)
        {
            _gndTab.OnFileLoad();
        }

        private void PositionLabel2()
        {
            // Integer centring. For example, (953 - 35) / 2 = 459 for the designer's page and
            // label widths.
            label2.Location = new System.Drawing.Point((tabPage1.Width - label2.Width)/2,
                (tabPage1.Height - label2.Height)/2);
        }

        private void toolStripMenuItemSaveChanges_Click(object sender, EventArgs e)
        {
            _gndTab.Save();
        }

        private void toolStripMenuItemSatelliteViewSave_Click(object sender, EventArgs e)
        {
            _geoTab.Save();
        }

        private void toolStripMenuItemSatelliteViewExit_Click(object sender, EventArgs e)
        {
            Close();
        }

        #region Methods
        public void geoMapNavigate(GPSData gPSData)
        {
            // Requires _geoTab, which Load sets.
            _geoTab.NavigateTo(gPSData);
        }

        public void geoMapNavigateToPOD(GUIPod pod)
        {
            geoMapNavigate(pod.LatLongRot);
        }

        /// <summary>
        /// Markers are placed first; the centre is then computed over the same collection.
        /// </summary>
        public void geoMapAddPODsAndCenter(ICollection<GUIPod> pods)
        {
            foreach (GUIPod pod in pods)
            {
                _geoTab.AddPODToMap(pod);
            }

            GPSData center = _mapUtils.GetCenterPoint(pods);

            // Can happen when managing a plan with no POD
            if( center.Latitude  >= 0)
            {
                _geoTab.NavigateTo(center);
            }
        }

        public GPSData geoMapGetLatLongFromScreenXY(int x, int y)
        {
            // Converts screen pixels to map coordinates through the geo manager.
            return _geoTab.GetLatLongFromScreenXY(x, y);
        }
        #endregion

        #endregion
    }
}
