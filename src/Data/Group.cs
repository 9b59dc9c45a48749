using System.Collections.Generic;

namespace App.Data
{
    /// <summary>
    /// Результат анализа выделенной области: площадь в мм² (Area), длина границы в мм (Perimeter)
    /// и доли классов тканей. IsActive ложно, если правила цветов не прочитаны.
    /// </summary>
    public class Group
    {
        public bool IsActive;

        public double Area;

        public double Perimeter;

        /// <summary>
        /// Exists from construction, since AnalyzeColors adds to it.
        /// </summary>
        public List<Element> Elements = new List<Element>();
    }

    /// <summary>
    /// Класс ткани в результате: площадь в мм² (Area) и процент площади (Percent).
    /// </summary>
    public class Element
    {
        public string Name;

        public double Area;

        public double Percent;
    }
}
