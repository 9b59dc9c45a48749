namespace App.Data
{
    /// <summary>
    /// Представляет простой контейнер для хранения информации о минимальных и максимальных
    /// значениях для левой и правой стороны. Значение -1 означает, что граница ещё не задана.
    /// </summary>
    internal class Bounds
    {
        /// <summary>
        /// Минимальное значение слева.
        /// </summary>
        public int MinLeft;
        /// <summary>
        /// Минимальное значение справа.
        /// </summary>
        public int MinRight;
        /// <summary>
        /// Максимальное значение слева.
        /// </summary>
        public int MaxLeft;
        /// <summary>
        /// Максимальное значение справа.
        /// </summary>
        public int MaxRight;

        /// <summary>
        /// Создаёт экземпляр с незаданными границами.
        /// </summary>
        public Bounds()
        {
            MinLeft = -1;
            MinRight = -1;
            MaxLeft = -1;
            MaxRight = -1;
        }
        /// <summary>
        /// Создаёт экземпляр с заданными границами.
        /// </summary>
        /// <param name="minLeft">Минимальное значение слева.</param>
        /// <param name="minRight">Минимальное значение справа.</param>
        /// <param name="maxLeft">Максимальное значение слева.</param>
        /// <param name="maxRight">Максимальное значение справа.</param>
        public Bounds(int minLeft, int minRight, int maxLeft, int maxRight)
        {
            // Values are stored as given, with no check that minimums do not exceed maximums.
            MinLeft = minLeft;
            MinRight = minRight;
            MaxLeft = maxLeft;
            MaxRight = maxRight;
        }
        /// <summary>
        /// Расширяет левые границы новым значением.
        /// </summary>
        /// <param name="y">Новое значение параметра.</param>
        public void ExtendLeft(int y)
        {
            // The -1 check makes the first value after construction or reset set both bounds.
            // Example: from unset, ExtendLeft(5) gives MinLeft = MaxLeft = 5, then ExtendLeft(2)
            // gives MinLeft = 2 with MaxLeft still 5.
            if (y < MinLeft || MinLeft == -1)
                MinLeft = y;
            // Checked on its own, not as else, so a single first value fills both the minimum and
            // the maximum.
            if (y > MaxLeft || MaxLeft == -1)
                MaxLeft = y;
        }
        /// <summary>
        /// Расширяет правые границы новым значением.
        /// </summary>
        /// <param name="y">Новое значение параметра.</param>
        public void ExtendRight(int y)
        {
            // Same rule as the left side. A bound holding -1 counts as unset, so the next value
            // replaces it.
            if (y < MinRight || MinRight == -1)
                MinRight = y;
            if (y > MaxRight || MaxRight == -1)
                MaxRight = y;
        }
        /// <summary>
        /// Сбрасывает все границы.
        /// </summary>
        public void ResetBounds()
        {
            // Returns every bound to -1, the same state the parameterless constructor creates.
            MinLeft = MinRight = MaxLeft = MaxRight = -1;
        }
        public void Sync()
        {
        }
    }
}
