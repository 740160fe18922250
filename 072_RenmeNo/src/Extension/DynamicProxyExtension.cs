/*
 * Extension methods that create an instance of a type and wrap it in a Castle DynamicProxy
 * interface proxy for T. Interface calls on the returned object pass through BaseClassProxy before
 * reaching the instance.
 */
using System;
using RenmeNo.Commons;

namespace RenmeNo.Extension
{
    /// <summary>
    /// 動態代理模組
    /// </summary>
    public static partial class DynamicProxyExtension
    {
        /// <summary>
        /// 代理偵測並執行MustAttribute標記的方法
        /// </summary>
        /// <typeparam name="T">物件型別</typeparam>
        /// <param name="type">型別</param>
        /// <returns>舊物件包裝的代理物件</returns>
        public static T Proxy<T>(this Type type)
        {
            // Delegates to the overload below, handing it a single BaseClassProxy.
            return DynamicProxyExtension.Proxy<T>(type, new IBaseInterceptor[]
            {
                new Extension.BaseClassProxy()
            });
        }
        /// <summary>
        /// 代理偵測並執行MustAttribute標記的方法
        /// </summary>
        /// <typeparam name="T">物件型別</typeparam>
        /// <param name="type">型別</param>
        /// <param name="interceptors">攔截類型</param>
        /// <returns>舊物件包裝的代理物件</returns>
        public static T Proxy<T>(this Type type, params IBaseInterceptor[] interceptors)
        {
            // Activator.CreateInstance needs a parameterless constructor on type. The new object
            // becomes the proxy's target, so T must be an interface that type implements.
            var obj = Activator.CreateInstance(type);
            // A new ProxyGenerator is created on every call, and the proxy uses one BaseClassProxy
            // as its interceptor.
            return (T)new Castle.DynamicProxy.ProxyGenerator().CreateInterfaceProxyWithTarget(typeof(T), obj, new Castle.DynamicProxy.IInterceptor[]
            {
                new Extension.BaseClassProxy()
            });
        }

        /// <summary>
        /// 代理偵測並執行MustAttribute標記的方法
        /// </summary>
        /// <typeparam name="T">物件型別</typeparam>
        /// <param name="obj">物件實體</param>
        /// <returns>舊物件包裝的代理物件</returns>
        public static T Proxy<T>(this T obj) where T : class
        {
            return DynamicProxyExtension.Proxy<T>((Type)(object)obj, new IBaseInterceptor[]
            {
                new Extension.BaseClassProxy()
            });
        }
    }
}
