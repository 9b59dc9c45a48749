/*
 * Carries an area total, a perimeter total and a nested list of untyped rows; each property reads
 * and writes its own field directly, with no checks.
 */
using System.Collections.Generic;

namespace App.Data
{
    public class AreaSummary
    {
        private double _totalArea;
        private double _totalPerimeter;
        /// <summary>
        /// Stays null until the setter assigns a list, and the inner lists may mix values of any
        /// type.
        /// </summary>
        private List<List<object>> _classes;

        public double total_area
        {
            get { return _totalArea; }
            set { _totalArea = value; }
        }

        public double total_perimeter
        {
            get { return _totalPerimeter; }
            set { _totalPerimeter = value; }
        }

        public List<List<object>> classes
        {
            get { return _classes; }
            set { _classes = value; }
        }
    }
}
