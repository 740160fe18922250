using System;

namespace AlmeZo.TMCM.SDK.TMCMDataProvider.NET.Shared
{
    /// <summary>
    /// The entity is need for parameter of AddLabelsIntoEndpoint API.
    /// </summary>
    public class LabelEntity
    {
        /// <summary>
        /// [Required]Label GUID.
        /// </summary>
        public string Guid;

        /// <summary>
        /// [Optional]The resource type. 0:endpoint 1:cloud server.
        /// Default value is 0.
        /// </summary>
        public int ResourceType;
    }
}
