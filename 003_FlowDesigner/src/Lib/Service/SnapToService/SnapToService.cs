using System;
using System.Collections.Generic;
using System.Linq;

namespace Flow.Designer.Lib.Service.SnapToService
{
    /// <summary>
    /// While enabled, moves a coordinate onto the nearest snap location of its axis when that
    /// location lies within the threshold; otherwise the coordinate is kept. The locations are read
    /// from the providers at each snap, so they follow the grid and canvas as they change.
    /// </summary>
    public class SnapToService : ISnapToService
    {
        public double Threshold { get; set; }
        public bool IsEnabled { get; set; }
        private ISnapLocationProvider[] Providers { get; set; }

        public SnapToService(double threshold, params ISnapLocationProvider[] providers)
        {
            Threshold = threshold;
            Providers = providers ?? new ISnapLocationProvider[0];
            IsEnabled = true;
        }

        /// <summary>
        /// Nothing to prepare: the locations are read at each snap.
        /// </summary>
        public void Start()
        {
        }

        public double SnapX(double src)
        {
            return Snap(src, Providers.Select(p => p.XSnapLocations));
        }

        public double SnapY(double src)
        {
            return Snap(src, Providers.Select(p => p.YSnapLocations));
        }

        private double Snap(double src, IEnumerable<double[]> locationSets)
        {
            if (!IsEnabled) return src;

            var best = src;
            var bestDistance = double.MaxValue;
            foreach (var locations in locationSets.Where(l => l != null))
            {
                foreach (var location in locations)
                {
                    var distance = Math.Abs(location - src);
                    if (distance <= Threshold && distance < bestDistance)
                    {
                        best = location;
                        bestDistance = distance;
                    }
                }
            }
            return best;
        }
    }
}
