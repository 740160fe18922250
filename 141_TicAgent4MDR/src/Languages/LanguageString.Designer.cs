namespace TicAgent4MDR.Languages
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class LanguageString
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LanguageString()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TicAgent4MDR.Languages.LanguageString", typeof(LanguageString).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ErrorServerCfgHostPortDuplicate
        {
            get
            {
                return ResourceManager.GetString("ErrorServerCfgHostPortDuplicate", resourceCulture);
            }
        }

        internal static string RegistryDefaultValue
        {
            get
            {
                return ResourceManager.GetString("RegistryDefaultValue", resourceCulture);
            }
        }

        internal static string ServerStatusErrorNotFound
        {
            get
            {
                return ResourceManager.GetString("ServerStatusErrorNotFound", resourceCulture);
            }
        }

        internal static string ServiceContinuePending
        {
            get
            {
                return ResourceManager.GetString("ServiceContinuePending", resourceCulture);
            }
        }

        internal static string ServicePaused
        {
            get
            {
                return ResourceManager.GetString("ServicePaused", resourceCulture);
            }
        }

        internal static string ServicePausePending
        {
            get
            {
                return ResourceManager.GetString("ServicePausePending", resourceCulture);
            }
        }

        internal static string ServiceRunning
        {
            get
            {
                return ResourceManager.GetString("ServiceRunning", resourceCulture);
            }
        }

        internal static string ServiceStartPending
        {
            get
            {
                return ResourceManager.GetString("ServiceStartPending", resourceCulture);
            }
        }

        internal static string ServiceStopped
        {
            get
            {
                return ResourceManager.GetString("ServiceStopped", resourceCulture);
            }
        }

        internal static string ServiceStopPending
        {
            get
            {
                return ResourceManager.GetString("ServiceStopPending", resourceCulture);
            }
        }

        internal static string TicExceptionConfigNotExist
        {
            get
            {
                return ResourceManager.GetString("TicExceptionConfigNotExist", resourceCulture);
            }
        }

        internal static string TicExceptionDuplicateName
        {
            get
            {
                return ResourceManager.GetString("TicExceptionDuplicateName", resourceCulture);
            }
        }

        internal static string TicExceptionEmptyHostName
        {
            get
            {
                return ResourceManager.GetString("TicExceptionEmptyHostName", resourceCulture);
            }
        }

        internal static string TicExceptionEmptyLuwaks
        {
            get
            {
                return ResourceManager.GetString("TicExceptionEmptyLuwaks", resourceCulture);
            }
        }

        internal static string TicExceptionEmptyLuwakSettings
        {
            get
            {
                return ResourceManager.GetString("TicExceptionEmptyLuwakSettings", resourceCulture);
            }
        }

        internal static string TicExceptionEmptyName
        {
            get
            {
                return ResourceManager.GetString("TicExceptionEmptyName", resourceCulture);
            }
        }

        internal static string TicExceptionXMLException
        {
            get
            {
                return ResourceManager.GetString("TicExceptionXMLException", resourceCulture);
            }
        }

        internal static string TicExceptionXMLSocketException
        {
            get
            {
                return ResourceManager.GetString("TicExceptionXMLSocketException", resourceCulture);
            }
        }

        internal static string TicExpectionEmptyAgentGuid
        {
            get
            {
                return ResourceManager.GetString("TicExpectionEmptyAgentGuid", resourceCulture);
            }
        }

        internal static string TicExpectionInvalidAgentGuid
        {
            get
            {
                return ResourceManager.GetString("TicExpectionInvalidAgentGuid", resourceCulture);
            }
        }

        internal static string TicExpectionPluginConfigInvalid
        {
            get
            {
                return ResourceManager.GetString("TicExpectionPluginConfigInvalid", resourceCulture);
            }
        }

        internal static string WarnServerMaximum
        {
            get
            {
                return ResourceManager.GetString("WarnServerMaximum", resourceCulture);
            }
        }

        internal static string WarnServerSkip
        {
            get
            {
                return ResourceManager.GetString("WarnServerSkip", resourceCulture);
            }
        }
    }
}
