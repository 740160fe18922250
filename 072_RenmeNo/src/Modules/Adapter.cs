using RenmeNo.Enums;

namespace RenmeNo.Modules
{
    /// <summary>
    /// 存取者
    /// </summary>
    public class Adapter : AdapterBase
    {
        /// <summary>
        /// 輸出字串
        /// </summary>
        public string Outstring { get; set; }

        /// <summary>
        /// 存取者
        /// </summary>
        public Adapter() : this(string.Empty, ResultState.Fail)
        {

        }

        /// <summary>
        /// 存取者
        /// </summary>
        /// <param name="State">狀態</param>
        public Adapter(ResultState State) : this(string.Empty, State)
        {

        }

        /// <summary>
        /// 存取者
        /// </summary>
        /// <param name="Outstring">輸出字串</param>
        /// <param name="State">狀態</param>
        public Adapter(string Outstring, ResultState State)
        {
            // Outstring defaults to an empty string rather than null in every constructor shown,
            // so callers can read it without a null check.
            this.Outstring = Outstring;
            // State is set directly here instead of through the base constructor, whose
            // parameterless form first sets Fail.
            this.State = State;
        }
    }

    /// <summary>
    /// 附帶物件的存取者
    /// </summary>
    public class Adapter<T> : Adapter
    {
        /// <summary>
        /// 物件
        /// </summary>
        public T Obj { get; set; }

        /// <summary>
        /// 附帶物件的存取者
        /// </summary>
        public Adapter()
        {

        }
    }
}
