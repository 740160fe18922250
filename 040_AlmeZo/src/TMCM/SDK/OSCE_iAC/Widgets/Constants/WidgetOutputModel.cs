/*
 * One item listed under a date key in the widget response JSON.
 */
namespace AlmeZo.TMCM.SDK.OSCE_iAC.Widgets.Constants
{
    public class WidgetOutputModel
    {
        public string id { get; set; }
        public string name { get; set; }
        public int hits { get; set; }
    }
}
