/*
 * Holds one row of a stage-storage table: the top and bottom of an elevation band and of a depth
 * band, the area and volume for that band, and running totals of both. Each value is a property
 * that raises change notification. Nothing here computes them; the constructor stores the eight
 * figures as given.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace DaldaVel.CalcStageStorage
{
    public class StorageCalc : ObservableObject
    {
        private double elevationRangeTop;
        private double elevationRangeBottom;
        private double depthRangeTop;
        private double depthRangeBottom;
        private double calcArea;
        private double calcAreaCumulative;
        private double calcVolume;
        private double calcVolumeCumulative;

        /// <summary>
        /// Parameters are positional in the order top and bottom elevation, top and bottom depth,
        /// area, cumulative area, volume, cumulative volume; all are doubles, so two swapped
        /// arguments still compile. No range or ordering check is made.
        /// </summary>
        public StorageCalc(double elevationRangeTop_, double elevationRangeBottom_, double depthRangeTop_, double depthRangeBottom_,
                           double calcArea_, double calcAreaCumulative_, double calcVolume_, double calcVolumeCumulative_)
        {
            elevationRangeTop = elevationRangeTop_;
            elevationRangeBottom = elevationRangeBottom_;
            depthRangeTop = depthRangeTop_;
            depthRangeBottom = depthRangeBottom_;
            calcArea = calcArea_;
            calcAreaCumulative = calcAreaCumulative_;
            calcVolume = calcVolume_;
            calcVolumeCumulative = calcVolumeCumulative_;
        }

        public double ElevationRangeTop
        {
            get { return elevationRangeTop; }
            set { elevationRangeTop = value; OnPropertyChanged(nameof(ElevationRangeTop)); }
        }
        public double ElevationRangeBottom
        {
            get { return elevationRangeBottom; }
            set { elevationRangeBottom = value; OnPropertyChanged(nameof(ElevationRangeBottom)); }
        }
        public double DepthRangeTop
        {
            get { return depthRangeTop; }
            set { depthRangeTop = value; OnPropertyChanged(nameof(DepthRangeTop)); }
        }
        public double DepthRangeBottom
        {
            get { return depthRangeBottom; }
            set { depthRangeBottom = value; OnPropertyChanged(nameof(DepthRangeBottom)); }
        }
        public double CalcArea
        {
            get { return calcArea; }
            set { calcArea = value; OnPropertyChanged(nameof(CalcArea)); }
        }
        /// <summary>
        /// Not kept in step with CalcArea: setting CalcArea leaves the cumulative value as it was,
        /// so callers must update both.
        /// </summary>
        public double CalcAreaCumulative
        {
            get { return calcAreaCumulative; }
            set { calcAreaCumulative = value; OnPropertyChanged(nameof(CalcAreaCumulative)); }
        }
        public double CalcVolume
        {
            get { return calcVolume; }
            set { calcVolume = value; OnPropertyChanged(nameof(CalcVolume)); }
        }
        /// <summary>
        /// Same for volume: CalcVolumeCumulative changes only when set directly.
        /// </summary>
        public double CalcVolumeCumulative
        {
            get { return calcVolumeCumulative; }
            set { calcVolumeCumulative = value; OnPropertyChanged(nameof(CalcVolumeCumulative)); }
        }
    }
}
