/*
 * Turns control points into a 256-entry byte lookup table. It samples a Bezier curve whose first
 * and last control points are pinned at (0,0) and (255,255). CreateTable walks the curve parameter
 * t and evaluates x and y separately through the Bernstein sum in SolveParametricBezierAtT, whose
 * binomial weights come from Choose, Permute and Factorial.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Flow.GreenScreen.Renderer
{
    public class AlphaCurve
    {
        /// <summary>
        /// The curve's degree is the number of given points plus one. With an empty array the curve
        /// is the line from 0 to 255, and the table is the identity: index 1 is first filled near
        /// t=0.004, when x is about 1.02 and y truncates to 1.
        /// </summary>
        public static byte[] CreateTable(Point[] points)
        {
            byte[] alphaValues = new byte[256];
            double t = 0;
            int idx = 0;
            List<double> xs = new List<double>();
            List<double> ys = new List<double>();
            xs.Add(0);
            ys.Add(0);
            foreach (Point p in points)
            {
                xs.Add(p.X);
                ys.Add(p.Y);
            }
            xs.Add(255);
            ys.Add(255);

            // Each pass moves t by 0.001 and writes the current y into every index that x has
            // reached, so when x jumps by more than one the skipped indices share a value.
            while (idx < alphaValues.Count())
            {
                if (t > 1)
                    t = 1;
                double x = SolveParametricBezierAtT(t, xs.ToArray());
                if (x > 255)
                    x = 255;
                if (x >= idx)
                {
                    double y = SolveParametricBezierAtT(t, ys.ToArray());
                    if (y > 255)
                        y = 255;
                    else if (y < 0)
                        y = 0;
                    while (x >= idx && idx < alphaValues.Count())
                    {
                        alphaValues[idx] = (byte)y;
                        idx++;
                    }
                }
                // Once t is capped at 1 the remaining indices are set to 255, which also ends the
                // outer loop.
                if (t >= 1)
                {
                    //not guaranteed that a point exists at t=1
                    while (idx < alphaValues.Count())
                    {
                        alphaValues[idx] = 255;
                        idx++;
                    }
                }
                t += 0.001;
            }

            return alphaValues;
        }

        protected static double SolveParametricBezierAtT(double t, double[] points)
        {
            return SolveParametricBezierAtTRecusiveWorker(t, points, 0, points.Count() - 1);
        }

        protected static double SolveParametricBezierAtTRecusiveWorker(double t, double[] points, int itteration, int n)
        {
            if (itteration > n)
                return 0;

            // Adds term i of the Bernstein form, C(n,i)·P_i·(1−t)^(n−i)·t^i, then recurses to i+1
            // until i passes n.
            return (Choose(n, itteration) * points[itteration] * Math.Pow(1 - t, n - itteration) * Math.Pow(t, itteration)) + SolveParametricBezierAtTRecusiveWorker(t, points, itteration + 1, n);
        }

        protected static double Choose(int n, int k)
        {
            if (k == 0)
                return 1;
            // Permute gives n·(n−1)···(n−k+1), which k! divides exactly; for example Choose(3,2)
            // is 6/2 = 3.
            return Permute(n,k) / Factorial(k);
        }

        protected static int Factorial(int n)
        {
            int value = 1;
            for (int i = 2; i <= n; i++)
            {
                value *= i;
            }
            return value;
        }
        
        protected static int Permute(int n, int k)
        {
            int value = 1;
            for (int i = n; i > n - k; i--)
            {
                value *= i;
            }
            return value;
        }
    }
}
