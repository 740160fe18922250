using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reflection;
using System.Security.Cryptography;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RestfulServiceUtility
{
    /// <summary>
    /// Helper routine to get a list of types based on the namespace
    /// </summary>
    public class Namespace
    {
        /// <summary>
        /// member to store the namespace name
        /// </summary>
        public string   name;

        /// <summary>
        /// Member to store the assembly reference.
        /// </summary>
        public Assembly asm;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ns">Namespace name</param>
        /// <param name="asm">Assembly</param>
        public Namespace(string ns, Assembly asm)
        {
            name = ns;
            this.asm = asm;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ns">Namespace name</param>
        /// <param name="asm">Assembly name</param>
        public Namespace(string ns, string asm)
        {
            name = ns;
            // Assembly.Load throws when the name cannot be resolved, so this constructor never
            // leaves asm null.
            this.asm = Assembly.Load(asm);
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ns">Namespace name</param>
        public Namespace(string ns)
        {
            name = ns;
            // Gives the assembly of the method that called this constructor, so calling it through
            // another helper would record that helper's assembly instead.
            asm  = Assembly.GetCallingAssembly();
        }

        /// <summary>
        /// Check if we have valid values
        /// </summary>
        public bool IsValid
        {
            // False when the name is null or empty, or when a null assembly was passed to the
            // first constructor.
            get{return(   !String.IsNullOrEmpty(this.name)
                       && null != this.asm);}
        }
    }

}
