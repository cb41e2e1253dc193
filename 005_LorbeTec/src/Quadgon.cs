/*
 * Rotates a four-cornered shape by a given number of degrees about the point where its diagonals
 * AC and BD cross, in float (PointF) and double (PointD) forms. Each overload finds that crossing
 * point, takes each corner's angle and distance from it in screen coordinates, shifts the angles
 * by the rotation, and rebuilds the corners in the same A, B, C, D order. The class keeps no
 * state.
 */
using System;
using System.Drawing;
using System.Device;


namespace LorbeTec
{
    public class Quadgon
    {
        /// <summary>
        /// A positive angleDeg turns the shape counterclockwise as seen on screen. For example, for
        /// A(0,0), B(2,0), C(2,2), D(0,2): cross is -8, tF is 0.5 and centre is (1,1). With 45°, B
        /// goes from angle π/4 to π/2 and lands at about (1,-0.414), A at (-0.414,1), D at
        /// (1,2.414) and C at (2.414,1), which is a diamond.
        /// </summary>
        public static PointF[] Rotate(PointF[] fourPoints , float angleDeg)
        {

            // Wrong input gives null, not an exception.
            if (fourPoints == null || fourPoints.Length != 4)
            {
                return null;
            }

              

            // PointF is a value type, so these copies leave the caller's array unchanged.
            PointF A = new PointF(fourPoints[0].X, fourPoints[0].Y); 
            PointF B = new PointF(fourPoints[1].X, fourPoints[1].Y); 
            PointF C = new PointF(fourPoints[2].X, fourPoints[2].Y); 
            PointF D = new PointF(fourPoints[3].X, fourPoints[3].Y);


                float acDx = C.X - A.X;
                float acDy = C.Y - A.Y;
                float bdDx = D.X - B.X;
                float bdDy = D.Y - B.Y;
                // cross is zero when the diagonals are parallel, and tF then divides by zero.
                float cross = acDy * bdDx - acDx * bdDy;
                // tF places the crossing point along AC: centre = A + tF·(C − A).
                float tF = ((A.X - B.X) * bdDy + (B.Y - A.Y) * bdDx) /
                             cross;

                // A zero cross with a nonzero numerator makes tF infinite.
                if (float.IsInfinity(tF))
                {
                    throw new ArgumentException("points must be in specific order, clock-wise");
                }

                PointF centre = new PointF(A.X + (acDx * tF), A.Y + acDy * tF);
                // The Y differences are negated for screen coordinates, where Y grows downward.
                // Atan2 keeps the full quadrant, so B and A may lie on either side of centre.
                float angleB = (float) Math.Atan2(centre.Y - B.Y, B.X - centre.X);
                // The X term here is centre minus A, so A's angle is mirrored left to right. That
                // is why the update below subtracts angleRad and still turns A the same way as B.
                float angleA = (float) Math.Atan2(centre.Y - A.Y, centre.X - A.X);
                // Every output corner keeps its input distance from centre, with D opposite B and C
                // opposite A.
                float distB = Convert.ToSingle( Math.Sqrt(Math.Pow((centre.Y - B.Y), 2) + Math.Pow((B.X - centre.X), 2)));
                float distA = Convert.ToSingle( Math.Sqrt(Math.Pow((centre.Y - A.Y), 2) + Math.Pow((A.X - centre.X), 2)));
                float distC = Convert.ToSingle( Math.Sqrt(Math.Pow((centre.Y - C.Y), 2) + Math.Pow((C.X - centre.X), 2)));
                float distD = Convert.ToSingle( Math.Sqrt(Math.Pow((centre.Y - D.Y), 2) + Math.Pow((D.X - centre.X), 2)));
                // Converts degrees to radians for Math.Cos and Math.Sin.
                float angleRad = Convert.ToSingle(angleDeg*Math.PI/180);
                float newAngleB = angleB + angleRad;
                float newAngleA = angleA - angleRad;
                B.X = centre.X + Convert.ToSingle((distB*Math.Cos(newAngleB)));
                B.Y = centre.Y - Convert.ToSingle((distB*Math.Sin(newAngleB)));
                A.X = centre.X - Convert.ToSingle((distA*Math.Cos(newAngleA)));
                A.Y = centre.Y - Convert.ToSingle((distA*Math.Sin(newAngleA)));
                // D reuses newAngleB with both offsets negated, which puts it at B's angle plus
                // 180°. C likewise reuses A's angle.
                D.X = centre.X - Convert.ToSingle((distD*Math.Cos(newAngleB)));
                D.Y = centre.Y + Convert.ToSingle((distD*Math.Sin(newAngleB)));
                C.X = centre.X + Convert.ToSingle((distC*Math.Cos(newAngleA)));
                C.Y = centre.Y + Convert.ToSingle((distC*Math.Sin(newAngleA)));


                return new PointF[] {A, B, C, D};



        }

        /// <summary>
        /// Same steps as the PointF overload, in double precision.
        /// </summary>
        public static PointD[] Rotate(PointD[] fourPoints, float angleDeg)
        {

            if (fourPoints == null || fourPoints.Length != 4)
            {
                return null;
            }



            PointD A = new PointD(fourPoints[0].X, fourPoints[0].Y); 
            PointD B = new PointD(fourPoints[1].X, fourPoints[1].Y); 
            PointD C = new PointD(fourPoints[2].X, fourPoints[2].Y); 
            PointD D = new PointD(fourPoints[3].X, fourPoints[3].Y);


            double acDx = C.X - A.X;
            double acDy = C.Y - A.Y;

            double bdDx = D.X - B.X;
            double bdDy = D.Y - B.Y;

            double cross = acDy * bdDx - acDx * bdDy;

            double tF = ((A.X - B.X) * bdDy + (B.Y - A.Y) * bdDx) /
                         cross;

            if (double.IsInfinity(tF))
            {
                throw new ArgumentException("points must be in specific order, clock-wise");
            }

            // The centre is A + tF·(C − A), as in the float overload.
            PointD centre = new PointD(A.X + (acDx * tF), A.Y + acDy * tF);

            double angleB = Math.Atan2(centre.Y - B.Y, B.X - centre.X);
            double angleA = (float)Math.Atan2(centre.Y - A.Y, centre.X - A.X);

            double distB = Math.Sqrt(Math.Pow((centre.Y - B.Y), 2) + Math.Pow((B.X - centre.X), 2));
            double distA = Math.Sqrt(Math.Pow((centre.Y - A.Y), 2) + Math.Pow((A.X - centre.X), 2));
            double distC = Math.Sqrt(Math.Pow((centre.Y - C.Y), 2) + Math.Pow((C.X - centre.X), 2));
            double distD = Math.Sqrt(Math.Pow((centre.Y - D.Y), 2) + Math.Pow((D.X - centre.X), 2));

            double angleRad = angleDeg * Math.PI / 180;

            var newAngleB = angleB + angleRad;
            double newAngleA = angleA - angleRad;
            B.X = centre.X + (distB * Math.Cos(newAngleB));
            B.Y = centre.Y - (distB * Math.Sin(newAngleB));
            A.X = centre.X - (distA * Math.Cos(newAngleA));
            A.Y = centre.Y - (distA * Math.Sin(newAngleA));
            D.X = centre.X - (distD * Math.Cos(newAngleB));
            D.Y = centre.Y + (distD * Math.Sin(newAngleB));
            C.X = centre.X + (distC * Math.Cos(newAngleA));
            C.Y = centre.Y + (distC * Math.Sin(newAngleA));


            return new PointD[] { A, B, C, D };



        }


        /// <summary>
        /// Nothing to set up, since both Rotate methods are static.
        /// </summary>
        public Quadgon()
        {}
    }
}
