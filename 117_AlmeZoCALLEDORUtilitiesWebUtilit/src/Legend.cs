/*
 * Settings holder for a legend: position, a layout flag, colors, and a font defaulting to size 9.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class Legend
    {
        public int Left = 0;
        public int Top = 0;
        public bool Vertiacl = false;
        public int BgColor = 0;
        public string Font = "";
        public double FontSize = 9;
        public int EdgeColor = -1;
    }

}
