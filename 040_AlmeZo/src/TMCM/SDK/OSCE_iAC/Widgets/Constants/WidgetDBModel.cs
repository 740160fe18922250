/*
 * One stored-procedure row as read by WidgetDao, with the date already reduced to MM-dd text.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Constants
{
    public class WidgetDBModel
    {
        public string date { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public int hits { get; set; }
    }
}
