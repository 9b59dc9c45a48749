/*
 * Plain holder for the four corners of the calibration square, each kept as an integer X and Y
 * pair, clockwise from top left.
 */
namespace App.Data
{
    /// <summary>
    /// Углы калибровочного квадрата, найденные DetectCalibrationSquare.
    /// </summary>
    internal class ScanParameters
    {
        public int TopLeftX;

        public int TopLeftY;

        public int TopRightX;

        public int TopRightY;

        public int BottomRightX;

        public int BottomRightY;

        public int BottomLeftX;

        public int BottomLeftY;
    }
}
