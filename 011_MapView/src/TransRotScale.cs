/*
 * Records one image's pan, rotation and scale under the hash of its pixels.
 */
namespace MapView
{
  using System;
  using System.Drawing;

  [Serializable]
  public class TransRotScale
  {
    public long Hash;
    public Point Trans;
    public float Rot;
    public float Scale;

    public TransRotScale() 
    {
      this.Hash = 0;
      this.Trans = new Point(0, 0);
      this.Rot = 0;
      // Scale defaults to 0, unlike the viewer's starting scale of 1.
      this.Scale = 0f;
    }

    public TransRotScale(long h, Point t, float r, float s)
      : this()
    {
      this.Hash = h;
      this.Trans = t;
      this.Rot = r;
      this.Scale = s;
    }
  }
}
