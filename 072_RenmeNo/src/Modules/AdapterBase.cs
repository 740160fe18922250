using RenmeNo.Enums;

namespace RenmeNo.Modules
{
    /// <summary>
    /// 基底存取者
    /// </summary>
    public class AdapterBase
    {
        /// <summary>
        /// 狀態
        /// </summary>
        public ResultState State { get; set; }
        /// <summary>
        /// 基底存取者
        /// </summary>
        public AdapterBase() : this(ResultState.Fail)
        {

        }

        /// <summary>
        /// 基底存取者
        /// </summary>
        /// <param name="State">狀態</param>
        public AdapterBase(ResultState State)
        {
            // The parameterless constructor sets Fail, so a result starts as failed unless a state
            // is given.
            this.State = State;
        }
    }
}
