namespace App.Data
{
    /// <summary>
    /// Углы калибровочного квадрата, найденные DetectCalibrationSquare.
    /// </summary>
    internal class ScanParameters
    {
        public int TopLeftX;

        public int TopLeftY;

        public int BottomRightX;

        public int BottomRightY;

        public int ThresholdHigh;

        public int Tolerance;

        public int Stride;

        public int ThresholdLow;
    }
}
