namespace App.Data
{
    /// <summary>
    /// Правило цвета класса ткани. Each colour is written "(r,g,b)": color is the class's
    /// typical colour, fillColor the one the class is painted with.
    /// </summary>
    public class ColorRule
    {
        public string title;

        public string color;

        public string fillColor;
    }
}
