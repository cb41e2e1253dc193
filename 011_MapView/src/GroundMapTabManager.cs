/*
 * Shows a user-chosen ground-plan image in a panel, where dragging with the left mouse button
 * moves it and dragging with the right button rotates it. Each mouse move redraws by rendering an
 * off-screen bitmap through a translate-rotate-scale matrix and painting that bitmap onto the
 * panel. Placements are stored in the settings keyed by a hash of the image's BMP encoding.
 * OnFileLoad restores a matching placement, and Save writes the committed placement back.
 */
namespace MapView
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.IO;
  using System.Security.Cryptography;
  using System.Windows.Forms;

  internal class GroundMapTabManager
  {
    private Image _backgroundImage;
    private readonly Panel _gndMapPanel;
    /// <summary>
    /// Live offset while dragging, whereas _translateSave is the offset committed at the last
    /// mouse-up and serves as the base for the next drag.
    /// </summary>
    private Point _translate;
    private Point _translateSave;
    /// <summary>
    /// Rotation in degrees, as Matrix.RotateAt expects, and paired with _rotateSave in the same way
    /// as the offsets.
    /// </summary>
    private float _rotate;
    private float _rotateSave;
    /// <summary>
    /// The mouse never changes this; it is only reset to 1 or loaded from a stored entry.
    /// </summary>
    private float _scale;
    private Point _mouseDownPoint;
    private MapViewFrmSettings _mvSettings;

    public GroundMapTabManager(Panel panel, MapViewFrmSettings mvSettings)
    {
      this._mvSettings = mvSettings;

      this._gndMapPanel = panel;

      this._backgroundImage = null;
      this._translate = new Point();
      this._rotate = 0;
      this._scale = 1;

      panel.MouseDown += this.panel_MouseDown;
      panel.MouseMove += this.panel_MouseMove;
      panel.MouseUp += this.panel_MouseUp;
    }

    public void Initialize()
    {
    }

    private void panel_MouseDown(object sender, MouseEventArgs e)
    {
      if (e.Button == MouseButtons.Right || e.Button == MouseButtons.Left)
        this._mouseDownPoint = new Point(e.X, e.Y);
    }

    private void panel_MouseMove(object sender, MouseEventArgs e)
    {
      switch (e.Button)
      {
        case MouseButtons.Left:
          // Example: a saved X of 10 with the press at 100 and the pointer at 130 gives an offset
          // of 40.
          this._translate.X = this._translateSave.X + (e.X - this._mouseDownPoint.X);
          this._translate.Y = this._translateSave.Y + (e.Y - this._mouseDownPoint.Y);
          break;

        case MouseButtons.Right:
          // Four pixels of vertical drag make one degree, so dragging down 40 pixels adds 10
          // degrees.
          this._rotate = ((e.Y - this._mouseDownPoint.Y) / 4f) + this._rotateSave;
          break;
      }

      this.UpdateGraphics();
    }

    private void panel_MouseUp(object sender, MouseEventArgs e)
    {
      // Commits the live values when any button is released, so the next drag adds to them.
      this._rotateSave = this._rotate;
      this._translateSave = this._translate;
    }

    public void OnFileLoad()
    {
      MapViewFrmSettings mapViewSettings = (MapViewFrmSettings)MapViewFrmSettings.Synchronized(this._mvSettings);

      using (OpenFileDialog dlg = new OpenFileDialog())
      {
        dlg.InitialDirectory = mapViewSettings.GroundPlanPath;

        if (dlg.ShowDialog() == DialogResult.OK)
        {
          mapViewSettings.GroundPlanPath = Path.GetDirectoryName(dlg.FileName);

          //load image to memory
          MemoryStream ms = new MemoryStream();
          // Copies the file into memory and leaves that stream undisposed, because
          // Image.FromStream needs its source stream for as long as the image lives.
          using (FileStream f = File.Open(dlg.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            f.CopyTo(ms);
          ms.Position = 0;

          this._backgroundImage = Image.FromStream(ms);
          MemoryStream bmpStream = new MemoryStream();
          // Re-encodes to BMP so the hash is computed exactly as in Save.
          this._backgroundImage.Save(bmpStream, System.Drawing.Imaging.ImageFormat.Bmp);

          //load values
          this._translate = this._translateSave = new Point();
          this._rotate = this._rotateSave = 0;
          this._scale = 1;
          List<TransRotScale> trsList = mapViewSettings.ListOfHashTransRotScale;
          if (trsList != null && trsList.Count > 0)
            this.LoadTRSValues(trsList, bmpStream);

          //save values
          mapViewSettings.Save();

          this.UpdateGraphics();
        }
      }
    }

    private void LoadTRSValues(List<TransRotScale> TRSList, MemoryStream ms)
    {
      ms.Position = 0;
      // The key is the eight MD5 bytes starting at index 4, read as an Int64. It must match the
      // computation in Save.
      long hash = BitConverter.ToInt64(MD5.Create().ComputeHash(ms), 4);

      int i = this.FindByHash(TRSList, hash);
      if (i != -1)
      {
        TransRotScale trs = TRSList[i];
        this._rotate = this._rotateSave = trs.Rot;
        this._scale = trs.Scale;
        this._translate = this._translateSave = trs.Trans;
      }
    }

    private int FindByHash(List<TransRotScale> TRSList, long hash)
    {
      for (int i = 0; i < TRSList.Count; i++)
      {
        if (TRSList[i].Hash == hash)
          return i;
      }
      // Returns -1 when the list holds no entry with that hash.
      return -1;
    }

    private void UpdateGraphics()
    {
      if (this._backgroundImage != null)
      {
        using (Bitmap bmp = this.CreateBitmap(this._gndMapPanel))
          this.DrawBitmap(bmp, this._gndMapPanel);
      }
    }

    public Bitmap CreateBitmap(Panel panel)
    {
      Bitmap bmp = new Bitmap(panel.Width, panel.Height);

      using (Graphics gr = Graphics.FromImage(bmp))
      {
        gr.Clear(Color.White);
        Matrix m = new Matrix();
        m.Translate(this._translate.X, this._translate.Y);
        // The pivot is the centre of the scaled image, adjusted by the ratio of bitmap to image
        // resolution. Because Matrix operations prepend, points are scaled first, then rotated,
        // then translated.
        m.RotateAt(this._rotate, new PointF(this._backgroundImage.Width * this._scale / 2.0f * bmp.HorizontalResolution / this._backgroundImage.HorizontalResolution, this._backgroundImage.Height * this._scale / 2.0f * bmp.HorizontalResolution / this._backgroundImage.HorizontalResolution));
        m.Scale(this._scale, this._scale);

        gr.Transform = m;
        gr.DrawImage(this._backgroundImage, new Point(0, 0));
      }

      return bmp;
    }

    public void DrawBitmap(Bitmap bmp, Panel panel)
    {
      if (bmp == null || panel == null)
        return;

      using (Graphics gr = panel.CreateGraphics())
      {
        gr.DrawImage(bmp, new Point(0, 0));
      }
    }

    /// <summary>
    /// CreateBitmap sizes the bitmap from the panel, so a redraw picks up the new size.
    /// </summary>
    public void ApplyNewSize(Size tabPageSize)
    {
      if (this._backgroundImage != null)
        this.UpdateGraphics();
    }

    public void Save()
    {
      if (this._backgroundImage == null)
        return;

      try
      {
        MapViewFrmSettings mapViewSettings = (MapViewFrmSettings)MapViewFrmSettings.Synchronized(this._mvSettings);

        // The hash starts as 0 and is filled in below. The committed values are stored rather than
        // the live ones.
        TransRotScale trs = new TransRotScale(0, this._translateSave, this._rotateSave, this._scale);
        MemoryStream ms = new MemoryStream();

        //generate hash
        this._backgroundImage.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
        ms.Position = 0;
        long hash = BitConverter.ToInt64(MD5.Create().ComputeHash(ms), 4);
        trs.Hash = hash;

        List<TransRotScale> trsList;
        trsList = mapViewSettings.ListOfHashTransRotScale;
        if (trsList == null || trsList.Count == 0)
        {
          trsList = new List<TransRotScale>();
          trsList.Add(trs);
        }
        else
        {
          // Replaces any existing entry for the same image, keeping one entry per hash.
          int index = this.FindByHash(trsList, hash);
          if (index == -1)
            trsList.Add(trs);
          else
            trsList[index] = trs;
        }
        mapViewSettings.ListOfHashTransRotScale = trsList;


        mapViewSettings.Save();
      }
      catch (Exception ex)
      {
        // Failures are reported in a message box rather than thrown to the caller.
        MessageBox.Show(ex.Message, "Save Settings");
      }
    }
  }
}
