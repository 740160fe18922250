/*
 * Wraps the body's object under "param". The generic parameter named UDSOEntity hides the
 * same-named entity class.
 */
using System.Web;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.RESTful.Shared.WebAPIUserDefinedSOUtility
{
    public class UDSORequest<UDSOEntity>
    {
        [Required]
        public UDSOEntity param { get; set; }

    }
}
