using System;
using System.Drawing;
using System.Device;


namespace LorbeTec
{
    /// <summary>
    /// Rotates a four-cornered shape about the point where its diagonals cross.
    /// </summary>
    public class Quadgon
    {
        /// <summary>
        /// Points must run clockwise A,B,C,D so that AC and BD are the diagonals. The result is
        /// null unless exactly four points are given. Example: A(0,0) B(2,0) C(2,2) D(0,2), rotated
        /// 90°, gives A(0,2) B(0,0) C(2,0) D(2,2).
        /// </summary>
        public static PointF[] Rotate(PointF[] fourPoints , float angleDeg)
        {

            if (fourPoints == null || fourPoints.Length != 4)
            {
                return null;
            }

              

            PointF A = new PointF(fourPoints[0].X, fourPoints[0].Y); 
            PointF B = new PointF(fourPoints[1].X, fourPoints[1].Y); 
            PointF C = new PointF(fourPoints[2].X, fourPoints[2].Y); 
            PointF D = new PointF(fourPoints[3].X, fourPoints[3].Y);


                float AuotentF = C.X - A.X;
                float BuotentF = C.Y - A.Y;
                float CuotentF = D.X - B.X;
                float DuotentF = D.Y - B.Y;
                // Cross product of the two diagonal directions. It is zero when they are parallel,
                // and tF then fails the check below.
                float EuotentF = BuotentF * CuotentF - AuotentF * DuotentF;
                // tF places the crossing point along AC: e = A + tF·(C − A).
                float tF = ((A.X - B.X) * DuotentF + (B.Y - A.Y) * CuotentF) /
                             EuotentF;
                float sF = ((B.X - A.X) * BuotentF + (A.Y - B.Y) * AuotentF) /
                             -EuotentF;

                if (float.IsInfinity(tF))
                {
                    throw new ArgumentException("points must be in specific order, clock-wise");
                }

                PointF eF = new PointF(A.X + (AuotentF * tF), A.Y + BuotentF * tF);
                // The Y differences are negated for screen coordinates, where Y grows downward.
                // Atan2 keeps the full quadrant, so B and A may lie on either side of e.
                float w1F = (float) Math.Atan2(eF.Y - B.Y, B.X - eF.X);
                float w2F = (float) Math.Atan2(eF.Y - A.Y, eF.X - A.X);
                // Every output corner keeps its input distance from e, with D opposite B and C
                // opposite A.
                float zvetF = Convert.ToSingle( Math.Sqrt(Math.Pow((eF.Y - B.Y), 2) + Math.Pow((B.X - eF.X), 2)));
                float zvetAF = Convert.ToSingle( Math.Sqrt(Math.Pow((eF.Y - A.Y), 2) + Math.Pow((A.X - eF.X), 2)));
                float zvetCF = Convert.ToSingle( Math.Sqrt(Math.Pow((eF.Y - C.Y), 2) + Math.Pow((C.X - eF.X), 2)));
                float zvetDF = Convert.ToSingle( Math.Sqrt(Math.Pow((eF.Y - D.Y), 2) + Math.Pow((D.X - eF.X), 2)));
                float uhelF = Convert.ToSingle(angleDeg*Math.PI/180);
                float w11F = w1F + uhelF;
                float w22F = w2F - uhelF;
                B.X = eF.X + Convert.ToSingle((zvetF*Math.Cos(w11F)));
                B.Y = eF.Y - Convert.ToSingle((zvetF*Math.Sin(w11F)));
                A.X = eF.X - Convert.ToSingle((zvetAF*Math.Cos(w22F)));
                A.Y = eF.Y - Convert.ToSingle((zvetAF*Math.Sin(w22F)));
                D.X = eF.X - Convert.ToSingle((zvetDF*Math.Cos(w11F)));
                D.Y = eF.Y + Convert.ToSingle((zvetDF*Math.Sin(w11F)));
                C.X = eF.X + Convert.ToSingle((zvetCF*Math.Cos(w22F)));
                C.Y = eF.Y + Convert.ToSingle((zvetCF*Math.Sin(w22F)));


                return new PointF[] {A, B, C, D};



        }

        /// <summary>
        /// Double-precision counterpart of the PointF overload, with the same point order, null
        /// result and exception.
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


            double AuotentF = C.X - A.X;
            double BuotentF = C.Y - A.Y;

            double CuotentF = D.X - B.X;
            double DuotentF = D.Y - B.Y;

            double EuotentF = BuotentF * CuotentF - AuotentF * DuotentF;

            double tF = ((A.X - B.X) * DuotentF + (B.Y - A.Y) * CuotentF) /
                         EuotentF;

            double sF = ((B.X - A.X) * BuotentF + (A.Y - B.Y) * AuotentF) /
                         -EuotentF;

            if (double.IsInfinity(tF))
            {
                throw new ArgumentException("points must be in specific order, clock-wise");
            }

            PointD eF = new PointD(A.X + (AuotentF * tF), A.Y + BuotentF * tF);

            double w1F = Math.Atan2(eF.Y - B.Y, B.X - eF.X);
            double w2F = (float)Math.Atan2(eF.Y - A.Y, eF.X - A.X);

            double zvetF = Math.Sqrt(Math.Pow((eF.Y - B.Y), 2) + Math.Pow((B.X - eF.X), 2));
            double zvetAF = Math.Sqrt(Math.Pow((eF.Y - A.Y), 2) + Math.Pow((A.X - eF.X), 2));
            double zvetCF = Math.Sqrt(Math.Pow((eF.Y - C.Y), 2) + Math.Pow((C.X - eF.X), 2));
            double zvetDF = Math.Sqrt(Math.Pow((eF.Y - D.Y), 2) + Math.Pow((D.X - eF.X), 2));

            double uhelF = angleDeg * Math.PI / 180;

            var x = w1F + uhelF;
            double w22F = w2F - uhelF;
            B.X = eF.X + (zvetF * Math.Cos(x));
            B.Y = eF.Y - (zvetF * Math.Sin(x));
            A.X = eF.X - (zvetAF * Math.Cos(w22F));
            A.Y = eF.Y - (zvetAF * Math.Sin(w22F));
            D.X = eF.X - (zvetDF * Math.Cos(x));
            D.Y = eF.Y + (zvetDF * Math.Sin(x));
            C.X = eF.X + (zvetCF * Math.Cos(w22F));
            C.Y = eF.Y + (zvetCF * Math.Sin(w22F));


            return new PointD[] { A, B, C, D };



        }


        public Quadgon()
        {}
    }
}
