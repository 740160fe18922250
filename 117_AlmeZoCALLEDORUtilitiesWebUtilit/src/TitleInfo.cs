/*
 * Settings holder for a title: position, text and background colors, edge color, and a font
 * defaulting to size 10.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class TitleInfo
    {
        public int Left = 0;
        public int Top = 0;
        public int Color = 0;
        public int BgColor = 0;
        public string Font = "";
        public double FontSize = 10;
        public int EdgeColor = -1;
    }
}
