/*
 * Settings holder for a plot area: position, a default 600 by 450 size, and background and edge
 * colors.
 */
namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.ReportWizard
{
    public class PlotInfo
    {
        public int Left = 0;
        public int Top = 0;
        public int Width = 600;
        public int Height = 450;
        public int BgColor = 0;
        public int AltBgColor = -1;
        public int EdgeColor = -1;
    }
}
