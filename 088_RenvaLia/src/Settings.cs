/*
 * Typed shapes of the settings object for each mode, mapping snake_case JSON keys to properties.
 * Every property is Required.Always, so Newtonsoft throws when a key is absent or null. Empty
 * strings pass here and are rejected later by CheckParameters.
 */
using Newtonsoft.Json;

namespace RenvaLia
{
    public class BackupSettings
    {
        [JsonProperty(PropertyName = "sa_name", Required = Required.Always)]
        public string Account { get; set; }
        
        [JsonProperty(PropertyName = "sa_key", Required = Required.Always)]
        public string Key { get; set; }
        
        [JsonProperty(PropertyName = "setting_container", Required = Required.Always)]
        public string ContainerName { get; set; }
        
        [JsonProperty(PropertyName = "setting_zipname", Required = Required.Always)]
        public string ZipFileName { get; set; }
        
        [JsonProperty(PropertyName = "backup_list_file", Required = Required.Always)]
        public string BackupListFile { get; set; }
        
        [JsonProperty(PropertyName = "backup_temp_dir", Required = Required.Always)]
        public string BackupTempDir { get; set; }
    }

    /// <summary>
    /// Read by CheckParameters for restore mode, then passed on as the raw object to
    /// RestoreUtility. backup_temp_dir shares its key with BackupSettings.
    /// </summary>
    public class RestoreSettings
    {
        [JsonProperty(PropertyName = "settingfile_url", Required = Required.Always)]
        public string DownloadUrl { get; set; }

        [JsonProperty(PropertyName = "backup_zip_file", Required = Required.Always)]
        public string BackupZipFile { get; set; }

        [JsonProperty(PropertyName = "backup_temp_dir", Required = Required.Always)]
        public string BackupTempDir { get; set; }
    }
}
