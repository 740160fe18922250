using System;
using RenmeNo.Commons;
using RenmeNo.Enums;

namespace RenmeNo.Extension
{
    /// <summary>
    /// DI框架核心
    /// </summary>
    public class IoC
    {
        /// <summary>
        /// 代理類別類型
        /// </summary>
        public static Type AopType { get { return typeof(BaseClassProxy); } }
    }
}
