using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// Результат анализа выделенной области: площадь в мм² (Start), длина границы в мм (End)
    /// и доли классов тканей. IsActive ложно, если правила цветов не прочитаны.
    /// </summary>
    public class Group
    {
        public bool IsActive;

        public double Start;

        public double End;

        /// <summary>
        /// Exists from construction, since AnalyzeColors adds to it.
        /// </summary>
        public List<Element> Elements = new List<Element>();
    }

    /// <summary>
    /// Класс ткани в результате: площадь в мм² (Weight) и процент площади (Offset).
    /// </summary>
    public class Element
    {
        public string Name;

        public double Weight;

        public double Offset;
    }
}
