// The rest of the wsdl-generated proxy that no file of this part holds, written from the code of the
// part: the callback field of every operation, the events ManagerService.cs does not declare, the
// authenticate operation (its event is declared; every operation takes the session ID it returns),
// the completed-event delegates and argument classes, and the transport and enum types the
// signatures name (without members: the code reads none; each enum has one placeholder value, as
// the XML serializer maps no enum without a member: a value the server sends that is not there fails to read).
namespace DsmApi {
    using System.ComponentModel;
    using System.Threading;

    public partial class ManagerService {
        private SendOrPostCallback addActivationCodeOperationCompleted, antiMalwareDeleteOperationCompleted,
            antiMalwareEventRetrieveOperationCompleted, antiMalwareRetrieveOperationCompleted,
            antiMalwareRetrieveAllOperationCompleted, antiMalwareRetrieveByNameOperationCompleted,
            antiMalwareSaveOperationCompleted, applicationTypeDeleteOperationCompleted,
            applicationTypeRetrieveOperationCompleted, applicationTypeRetrieveAllOperationCompleted,
            applicationTypeRetrieveByNameOperationCompleted, applicationTypeSaveOperationCompleted,
            authenticateOperationCompleted, DPIEventRetrieveOperationCompleted,
            DPIRuleDeleteOperationCompleted, DPIRuleRetrieveOperationCompleted,
            DPIRuleRetrieveAllOperationCompleted, DPIRuleRetrieveByNameOperationCompleted,
            DPIRuleSaveOperationCompleted, endSessionOperationCompleted,
            firewallEventRetrieveOperationCompleted, firewallRuleDeleteOperationCompleted,
            firewallRuleRetrieveOperationCompleted, firewallRuleRetrieveAllOperationCompleted,
            firewallRuleRetrieveByNameOperationCompleted, firewallRuleSaveOperationCompleted,
            getApiVersionOperationCompleted, getManagerTimeOperationCompleted,
            hostAgentActivateOperationCompleted, hostAgentDeactivateOperationCompleted,
            hostCreateOperationCompleted, hostDeleteOperationCompleted, hostGetEventsNowOperationCompleted,
            hostGetEventsNowSyncOperationCompleted, hostGetStatusOperationCompleted,
            hostGroupCreateOperationCompleted, hostGroupDeleteOperationCompleted,
            hostGroupRetrieveOperationCompleted, hostGroupRetrieveAllOperationCompleted,
            hostGroupRetrieveByNameOperationCompleted, hostIntegrityScanOperationCompleted,
            hostLockOperationCompleted, hostMoveToHostGroupOperationCompleted,
            hostRebuildBaselineOperationCompleted, hostRetrieveOperationCompleted,
            hostRetrieveAllOperationCompleted, hostRetrieveByHostGroupOperationCompleted,
            hostRetrieveByNameOperationCompleted, hostSecurityProfileClearOperationCompleted,
            hostSettingClearOperationCompleted, hostSettingGetOperationCompleted,
            hostSettingSetOperationCompleted, hostUnlockOperationCompleted, hostUpdateNowOperationCompleted,
            integrityEventRetrieveOperationCompleted, integrityRuleDeleteOperationCompleted,
            integrityRuleRetrieveOperationCompleted, integrityRuleRetrieveAllOperationCompleted,
            integrityRuleRetrieveByNameOperationCompleted, integrityRuleSaveOperationCompleted,
            IPListDeleteOperationCompleted, IPListRetrieveOperationCompleted,
            IPListRetrieveAllOperationCompleted, IPListRetrieveByNameOperationCompleted,
            IPListSaveOperationCompleted, logInspectionDecoderDeleteOperationCompleted,
            logInspectionDecoderRetrieveOperationCompleted, logInspectionDecoderRetrieveAllOperationCompleted,
            logInspectionDecoderRetrieveByNameOperationCompleted, logInspectionDecoderSaveOperationCompleted,
            logInspectionEventRetrieveOperationCompleted, logInspectionRuleDeleteOperationCompleted,
            logInspectionRuleRetrieveOperationCompleted, logInspectionRuleRetrieveAllOperationCompleted,
            logInspectionRuleRetrieveByNameOperationCompleted, logInspectionRuleSaveOperationCompleted,
            MACListDeleteOperationCompleted, MACListRetrieveOperationCompleted,
            MACListRetrieveAllOperationCompleted, MACListRetrieveByNameOperationCompleted,
            MACListSaveOperationCompleted, portListDeleteOperationCompleted,
            portListRetrieveOperationCompleted, portListRetrieveAllOperationCompleted,
            portListRetrieveByNameOperationCompleted, portListSaveOperationCompleted,
            retrieveActivationCodeOperationCompleted, scanDirectoryListDeleteOperationCompleted,
            scanDirectoryListRetrieveOperationCompleted, scanDirectoryListRetrieveAllOperationCompleted,
            scanDirectoryListRetrieveByNameOperationCompleted, scanDirectoryListSaveOperationCompleted,
            scanFileExtListDeleteOperationCompleted, scanFileExtListRetrieveOperationCompleted,
            scanFileExtListRetrieveAllOperationCompleted, scanFileExtListRetrieveByNameOperationCompleted,
            scanFileExtListSaveOperationCompleted, scanFileListDeleteOperationCompleted,
            scanFileListRetrieveOperationCompleted, scanFileListRetrieveAllOperationCompleted,
            scanFileListRetrieveByNameOperationCompleted, scanFileListSaveOperationCompleted,
            scheduleDeleteOperationCompleted, scheduleRetrieveOperationCompleted,
            scheduleRetrieveAllOperationCompleted, scheduleRetrieveByNameOperationCompleted,
            scheduleSaveOperationCompleted, securityProfileAntiMalwareRetrieveOperationCompleted,
            securityProfileAntiMalwareRetrieveAllOperationCompleted,
            securityProfileAntiMalwareSaveOperationCompleted, securityProfileAssignToHostOperationCompleted,
            securityProfileDeleteOperationCompleted, securityProfileRetrieveOperationCompleted,
            securityProfileRetrieveAllOperationCompleted, securityProfileRetrieveByNameOperationCompleted,
            securityProfileSaveOperationCompleted, securityProfileSettingClearOperationCompleted,
            securityProfileSettingGetOperationCompleted, securityProfileSettingSetOperationCompleted,
            securityUpdateApplyOperationCompleted, securityUpdateDeleteOperationCompleted,
            securityUpdateExportOperationCompleted, securityUpdateGetApplierInformationOperationCompleted,
            securityUpdateRetrieveOperationCompleted, securityUpdateRetrieveAllOperationCompleted,
            securityUpdateStoreOperationCompleted, softwareApplyToHostsOperationCompleted,
            softwareDeleteOperationCompleted, softwareExportOperationCompleted,
            softwareRetrieveOperationCompleted, softwareRetrieveAllOperationCompleted,
            softwareRetrieveForHostOperationCompleted, softwareStoreOperationCompleted,
            softwareVersionStringsCompareOperationCompleted, statefulConfigurationDeleteOperationCompleted,
            statefulConfigurationRetrieveOperationCompleted,
            statefulConfigurationRetrieveAllOperationCompleted,
            statefulConfigurationRetrieveByNameOperationCompleted,
            statefulConfigurationSaveOperationCompleted, systemEventRetrieveOperationCompleted,
            systemInformationRetrieveOperationCompleted, systemSettingGetOperationCompleted,
            systemSettingSetOperationCompleted, updateComponentFromAUOperationCompleted;
        public event addActivationCodeCompletedEventHandler addActivationCodeCompleted;
        public event applicationTypeDeleteCompletedEventHandler applicationTypeDeleteCompleted;
        public event applicationTypeRetrieveCompletedEventHandler applicationTypeRetrieveCompleted;
        public event applicationTypeRetrieveAllCompletedEventHandler applicationTypeRetrieveAllCompleted;
        public event applicationTypeRetrieveByNameCompletedEventHandler applicationTypeRetrieveByNameCompleted;
        public event applicationTypeSaveCompletedEventHandler applicationTypeSaveCompleted;
        public event DPIEventRetrieveCompletedEventHandler DPIEventRetrieveCompleted;
        public event DPIRuleDeleteCompletedEventHandler DPIRuleDeleteCompleted;
        public event DPIRuleRetrieveCompletedEventHandler DPIRuleRetrieveCompleted;
        public event DPIRuleRetrieveAllCompletedEventHandler DPIRuleRetrieveAllCompleted;
        public event DPIRuleRetrieveByNameCompletedEventHandler DPIRuleRetrieveByNameCompleted;
        public event DPIRuleSaveCompletedEventHandler DPIRuleSaveCompleted;
        public event endSessionCompletedEventHandler endSessionCompleted;
        public event firewallEventRetrieveCompletedEventHandler firewallEventRetrieveCompleted;
        public event firewallRuleDeleteCompletedEventHandler firewallRuleDeleteCompleted;
        public event firewallRuleRetrieveCompletedEventHandler firewallRuleRetrieveCompleted;
        public event firewallRuleRetrieveAllCompletedEventHandler firewallRuleRetrieveAllCompleted;
        public event firewallRuleRetrieveByNameCompletedEventHandler firewallRuleRetrieveByNameCompleted;
        public event firewallRuleSaveCompletedEventHandler firewallRuleSaveCompleted;
        public event getApiVersionCompletedEventHandler getApiVersionCompleted;
        public event getManagerTimeCompletedEventHandler getManagerTimeCompleted;
        public event hostAgentActivateCompletedEventHandler hostAgentActivateCompleted;
        public event hostAgentDeactivateCompletedEventHandler hostAgentDeactivateCompleted;
        public event hostCreateCompletedEventHandler hostCreateCompleted;
        public event hostDeleteCompletedEventHandler hostDeleteCompleted;
        public event hostGetEventsNowCompletedEventHandler hostGetEventsNowCompleted;
        public event hostGetEventsNowSyncCompletedEventHandler hostGetEventsNowSyncCompleted;
        public event hostGetStatusCompletedEventHandler hostGetStatusCompleted;
        public event hostGroupCreateCompletedEventHandler hostGroupCreateCompleted;
        public event hostGroupDeleteCompletedEventHandler hostGroupDeleteCompleted;
        public event hostGroupRetrieveCompletedEventHandler hostGroupRetrieveCompleted;
        public event hostGroupRetrieveAllCompletedEventHandler hostGroupRetrieveAllCompleted;
        public event hostGroupRetrieveByNameCompletedEventHandler hostGroupRetrieveByNameCompleted;
        public event hostLockCompletedEventHandler hostLockCompleted;
        public event hostRetrieveCompletedEventHandler hostRetrieveCompleted;
        public event hostRetrieveAllCompletedEventHandler hostRetrieveAllCompleted;
        public event hostRetrieveByNameCompletedEventHandler hostRetrieveByNameCompleted;
        public event hostSecurityProfileClearCompletedEventHandler hostSecurityProfileClearCompleted;
        public event hostSettingClearCompletedEventHandler hostSettingClearCompleted;
        public event hostSettingGetCompletedEventHandler hostSettingGetCompleted;
        public event hostSettingSetCompletedEventHandler hostSettingSetCompleted;
        public event hostUnlockCompletedEventHandler hostUnlockCompleted;
        public event hostUpdateNowCompletedEventHandler hostUpdateNowCompleted;
        public event IPListDeleteCompletedEventHandler IPListDeleteCompleted;
        public event IPListRetrieveCompletedEventHandler IPListRetrieveCompleted;
        public event IPListRetrieveAllCompletedEventHandler IPListRetrieveAllCompleted;
        public event IPListRetrieveByNameCompletedEventHandler IPListRetrieveByNameCompleted;
        public event IPListSaveCompletedEventHandler IPListSaveCompleted;
        public event MACListDeleteCompletedEventHandler MACListDeleteCompleted;
        public event MACListRetrieveCompletedEventHandler MACListRetrieveCompleted;
        public event MACListRetrieveAllCompletedEventHandler MACListRetrieveAllCompleted;
        public event MACListRetrieveByNameCompletedEventHandler MACListRetrieveByNameCompleted;
        public event MACListSaveCompletedEventHandler MACListSaveCompleted;
        public event portListDeleteCompletedEventHandler portListDeleteCompleted;
        public event portListRetrieveCompletedEventHandler portListRetrieveCompleted;
        public event portListRetrieveAllCompletedEventHandler portListRetrieveAllCompleted;
        public event portListRetrieveByNameCompletedEventHandler portListRetrieveByNameCompleted;
        public event portListSaveCompletedEventHandler portListSaveCompleted;
        public event retrieveActivationCodeCompletedEventHandler retrieveActivationCodeCompleted;
        public event scheduleDeleteCompletedEventHandler scheduleDeleteCompleted;
        public event scheduleRetrieveCompletedEventHandler scheduleRetrieveCompleted;
        public event scheduleRetrieveAllCompletedEventHandler scheduleRetrieveAllCompleted;
        public event scheduleRetrieveByNameCompletedEventHandler scheduleRetrieveByNameCompleted;
        public event scheduleSaveCompletedEventHandler scheduleSaveCompleted;
        public event securityProfileAssignToHostCompletedEventHandler securityProfileAssignToHostCompleted;
        public event securityProfileDeleteCompletedEventHandler securityProfileDeleteCompleted;
        public event securityProfileRetrieveCompletedEventHandler securityProfileRetrieveCompleted;
        public event securityProfileRetrieveAllCompletedEventHandler securityProfileRetrieveAllCompleted;
        public event securityProfileRetrieveByNameCompletedEventHandler securityProfileRetrieveByNameCompleted;
        public event securityProfileSaveCompletedEventHandler securityProfileSaveCompleted;
        public event securityProfileSettingClearCompletedEventHandler securityProfileSettingClearCompleted;
        public event securityProfileSettingGetCompletedEventHandler securityProfileSettingGetCompleted;
        public event securityProfileSettingSetCompletedEventHandler securityProfileSettingSetCompleted;
        public event securityUpdateApplyCompletedEventHandler securityUpdateApplyCompleted;
        public event securityUpdateDeleteCompletedEventHandler securityUpdateDeleteCompleted;
        public event securityUpdateExportCompletedEventHandler securityUpdateExportCompleted;
        public event securityUpdateGetApplierInformationCompletedEventHandler securityUpdateGetApplierInformationCompleted;
        public event securityUpdateRetrieveCompletedEventHandler securityUpdateRetrieveCompleted;
        public event securityUpdateRetrieveAllCompletedEventHandler securityUpdateRetrieveAllCompleted;
        public event securityUpdateStoreCompletedEventHandler securityUpdateStoreCompleted;
        public event softwareApplyToHostsCompletedEventHandler softwareApplyToHostsCompleted;
        public event softwareDeleteCompletedEventHandler softwareDeleteCompleted;
        public event softwareExportCompletedEventHandler softwareExportCompleted;
        public event softwareRetrieveCompletedEventHandler softwareRetrieveCompleted;
        public event softwareRetrieveAllCompletedEventHandler softwareRetrieveAllCompleted;
        public event softwareStoreCompletedEventHandler softwareStoreCompleted;
        public event softwareVersionStringsCompareCompletedEventHandler softwareVersionStringsCompareCompleted;
        public event statefulConfigurationDeleteCompletedEventHandler statefulConfigurationDeleteCompleted;
        public event statefulConfigurationRetrieveCompletedEventHandler statefulConfigurationRetrieveCompleted;
        public event statefulConfigurationRetrieveAllCompletedEventHandler statefulConfigurationRetrieveAllCompleted;
        public event statefulConfigurationRetrieveByNameCompletedEventHandler statefulConfigurationRetrieveByNameCompleted;
        public event statefulConfigurationSaveCompletedEventHandler statefulConfigurationSaveCompleted;
        public event systemEventRetrieveCompletedEventHandler systemEventRetrieveCompleted;
        public event systemInformationRetrieveCompletedEventHandler systemInformationRetrieveCompleted;
        public event systemSettingGetCompletedEventHandler systemSettingGetCompleted;
        public event systemSettingSetCompletedEventHandler systemSettingSetCompleted;

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("authenticateReturn")]
        public string authenticate(string username, string password) {
            return ((string)(this.Invoke("authenticate", new object[] { username, password })[0]));
        }
    }

    public class CompletedEventArgs<T> : AsyncCompletedEventArgs {
        private object[] results;
        internal CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState) { this.results = results; }
        public T Result { get { this.RaiseExceptionIfNecessary(); return ((T)(this.results[0])); } }
    }

    public delegate void addActivationCodeCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void antiMalwareDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void antiMalwareEventRetrieveCompletedEventHandler(object sender, antiMalwareEventRetrieveCompletedEventArgs e);
    public class antiMalwareEventRetrieveCompletedEventArgs : CompletedEventArgs<AntiMalwareEventListTransport> { internal antiMalwareEventRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void antiMalwareRetrieveCompletedEventHandler(object sender, antiMalwareRetrieveCompletedEventArgs e);
    public class antiMalwareRetrieveCompletedEventArgs : CompletedEventArgs<AntiMalwareTransport> { internal antiMalwareRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void antiMalwareRetrieveAllCompletedEventHandler(object sender, antiMalwareRetrieveAllCompletedEventArgs e);
    public class antiMalwareRetrieveAllCompletedEventArgs : CompletedEventArgs<AntiMalwareTransport[]> { internal antiMalwareRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void antiMalwareRetrieveByNameCompletedEventHandler(object sender, antiMalwareRetrieveByNameCompletedEventArgs e);
    public class antiMalwareRetrieveByNameCompletedEventArgs : CompletedEventArgs<AntiMalwareTransport> { internal antiMalwareRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void antiMalwareSaveCompletedEventHandler(object sender, antiMalwareSaveCompletedEventArgs e);
    public class antiMalwareSaveCompletedEventArgs : CompletedEventArgs<AntiMalwareTransport> { internal antiMalwareSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void applicationTypeDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void applicationTypeRetrieveCompletedEventHandler(object sender, applicationTypeRetrieveCompletedEventArgs e);
    public class applicationTypeRetrieveCompletedEventArgs : CompletedEventArgs<ApplicationTypeTransport> { internal applicationTypeRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void applicationTypeRetrieveAllCompletedEventHandler(object sender, applicationTypeRetrieveAllCompletedEventArgs e);
    public class applicationTypeRetrieveAllCompletedEventArgs : CompletedEventArgs<ApplicationTypeTransport[]> { internal applicationTypeRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void applicationTypeRetrieveByNameCompletedEventHandler(object sender, applicationTypeRetrieveByNameCompletedEventArgs e);
    public class applicationTypeRetrieveByNameCompletedEventArgs : CompletedEventArgs<ApplicationTypeTransport> { internal applicationTypeRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void applicationTypeSaveCompletedEventHandler(object sender, applicationTypeSaveCompletedEventArgs e);
    public class applicationTypeSaveCompletedEventArgs : CompletedEventArgs<ApplicationTypeTransport> { internal applicationTypeSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void authenticateCompletedEventHandler(object sender, authenticateCompletedEventArgs e);
    public class authenticateCompletedEventArgs : CompletedEventArgs<string> { internal authenticateCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void DPIEventRetrieveCompletedEventHandler(object sender, DPIEventRetrieveCompletedEventArgs e);
    public class DPIEventRetrieveCompletedEventArgs : CompletedEventArgs<DPIEventListTransport> { internal DPIEventRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void DPIRuleDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void DPIRuleRetrieveCompletedEventHandler(object sender, DPIRuleRetrieveCompletedEventArgs e);
    public class DPIRuleRetrieveCompletedEventArgs : CompletedEventArgs<DPIRuleTransport> { internal DPIRuleRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void DPIRuleRetrieveAllCompletedEventHandler(object sender, DPIRuleRetrieveAllCompletedEventArgs e);
    public class DPIRuleRetrieveAllCompletedEventArgs : CompletedEventArgs<DPIRuleTransport[]> { internal DPIRuleRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void DPIRuleRetrieveByNameCompletedEventHandler(object sender, DPIRuleRetrieveByNameCompletedEventArgs e);
    public class DPIRuleRetrieveByNameCompletedEventArgs : CompletedEventArgs<DPIRuleTransport> { internal DPIRuleRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void DPIRuleSaveCompletedEventHandler(object sender, DPIRuleSaveCompletedEventArgs e);
    public class DPIRuleSaveCompletedEventArgs : CompletedEventArgs<DPIRuleTransport> { internal DPIRuleSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void endSessionCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void firewallEventRetrieveCompletedEventHandler(object sender, firewallEventRetrieveCompletedEventArgs e);
    public class firewallEventRetrieveCompletedEventArgs : CompletedEventArgs<FirewallEventListTransport> { internal firewallEventRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void firewallRuleDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void firewallRuleRetrieveCompletedEventHandler(object sender, firewallRuleRetrieveCompletedEventArgs e);
    public class firewallRuleRetrieveCompletedEventArgs : CompletedEventArgs<FirewallRuleTransport> { internal firewallRuleRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void firewallRuleRetrieveAllCompletedEventHandler(object sender, firewallRuleRetrieveAllCompletedEventArgs e);
    public class firewallRuleRetrieveAllCompletedEventArgs : CompletedEventArgs<FirewallRuleTransport[]> { internal firewallRuleRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void firewallRuleRetrieveByNameCompletedEventHandler(object sender, firewallRuleRetrieveByNameCompletedEventArgs e);
    public class firewallRuleRetrieveByNameCompletedEventArgs : CompletedEventArgs<FirewallRuleTransport> { internal firewallRuleRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void firewallRuleSaveCompletedEventHandler(object sender, firewallRuleSaveCompletedEventArgs e);
    public class firewallRuleSaveCompletedEventArgs : CompletedEventArgs<FirewallRuleTransport> { internal firewallRuleSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void getApiVersionCompletedEventHandler(object sender, getApiVersionCompletedEventArgs e);
    public class getApiVersionCompletedEventArgs : CompletedEventArgs<int> { internal getApiVersionCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void getManagerTimeCompletedEventHandler(object sender, getManagerTimeCompletedEventArgs e);
    public class getManagerTimeCompletedEventArgs : CompletedEventArgs<System.DateTime> { internal getManagerTimeCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostAgentActivateCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostAgentDeactivateCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostAntiMalwareScanCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostCreateCompletedEventHandler(object sender, hostCreateCompletedEventArgs e);
    public class hostCreateCompletedEventArgs : CompletedEventArgs<HostTransport> { internal hostCreateCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostGetEventsNowCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostGetEventsNowSyncCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostGetStatusCompletedEventHandler(object sender, hostGetStatusCompletedEventArgs e);
    public class hostGetStatusCompletedEventArgs : CompletedEventArgs<HostStatusTransport> { internal hostGetStatusCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostGroupCreateCompletedEventHandler(object sender, hostGroupCreateCompletedEventArgs e);
    public class hostGroupCreateCompletedEventArgs : CompletedEventArgs<HostGroupTransport> { internal hostGroupCreateCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostGroupDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostGroupRetrieveCompletedEventHandler(object sender, hostGroupRetrieveCompletedEventArgs e);
    public class hostGroupRetrieveCompletedEventArgs : CompletedEventArgs<HostGroupTransport> { internal hostGroupRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostGroupRetrieveAllCompletedEventHandler(object sender, hostGroupRetrieveAllCompletedEventArgs e);
    public class hostGroupRetrieveAllCompletedEventArgs : CompletedEventArgs<HostGroupTransport[]> { internal hostGroupRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostGroupRetrieveByNameCompletedEventHandler(object sender, hostGroupRetrieveByNameCompletedEventArgs e);
    public class hostGroupRetrieveByNameCompletedEventArgs : CompletedEventArgs<HostGroupTransport> { internal hostGroupRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostIntegrityScanCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostLockCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostMoveToHostGroupCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostRebuildBaselineCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostRetrieveCompletedEventHandler(object sender, hostRetrieveCompletedEventArgs e);
    public class hostRetrieveCompletedEventArgs : CompletedEventArgs<HostTransport> { internal hostRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostRetrieveAllCompletedEventHandler(object sender, hostRetrieveAllCompletedEventArgs e);
    public class hostRetrieveAllCompletedEventArgs : CompletedEventArgs<HostTransport[]> { internal hostRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostRetrieveByHostGroupCompletedEventHandler(object sender, hostRetrieveByHostGroupCompletedEventArgs e);
    public class hostRetrieveByHostGroupCompletedEventArgs : CompletedEventArgs<HostTransport[]> { internal hostRetrieveByHostGroupCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostRetrieveByNameCompletedEventHandler(object sender, hostRetrieveByNameCompletedEventArgs e);
    public class hostRetrieveByNameCompletedEventArgs : CompletedEventArgs<HostTransport> { internal hostRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostRollbackComponentCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostSecurityProfileClearCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostSettingClearCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostSettingGetCompletedEventHandler(object sender, hostSettingGetCompletedEventArgs e);
    public class hostSettingGetCompletedEventArgs : CompletedEventArgs<EditableSettingStoredTransport[]> { internal hostSettingGetCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void hostSettingSetCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostUnlockCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostUpdateComponentCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void hostUpdateNowCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void integrityEventRetrieveCompletedEventHandler(object sender, integrityEventRetrieveCompletedEventArgs e);
    public class integrityEventRetrieveCompletedEventArgs : CompletedEventArgs<IntegrityEventListTransport> { internal integrityEventRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void integrityRuleDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void integrityRuleRetrieveCompletedEventHandler(object sender, integrityRuleRetrieveCompletedEventArgs e);
    public class integrityRuleRetrieveCompletedEventArgs : CompletedEventArgs<IntegrityRuleTransport> { internal integrityRuleRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void integrityRuleRetrieveAllCompletedEventHandler(object sender, integrityRuleRetrieveAllCompletedEventArgs e);
    public class integrityRuleRetrieveAllCompletedEventArgs : CompletedEventArgs<IntegrityRuleTransport[]> { internal integrityRuleRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void integrityRuleRetrieveByNameCompletedEventHandler(object sender, integrityRuleRetrieveByNameCompletedEventArgs e);
    public class integrityRuleRetrieveByNameCompletedEventArgs : CompletedEventArgs<IntegrityRuleTransport> { internal integrityRuleRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void integrityRuleSaveCompletedEventHandler(object sender, integrityRuleSaveCompletedEventArgs e);
    public class integrityRuleSaveCompletedEventArgs : CompletedEventArgs<IntegrityRuleTransport> { internal integrityRuleSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void IPListDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void IPListRetrieveCompletedEventHandler(object sender, IPListRetrieveCompletedEventArgs e);
    public class IPListRetrieveCompletedEventArgs : CompletedEventArgs<IPListTransport> { internal IPListRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void IPListRetrieveAllCompletedEventHandler(object sender, IPListRetrieveAllCompletedEventArgs e);
    public class IPListRetrieveAllCompletedEventArgs : CompletedEventArgs<IPListTransport[]> { internal IPListRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void IPListRetrieveByNameCompletedEventHandler(object sender, IPListRetrieveByNameCompletedEventArgs e);
    public class IPListRetrieveByNameCompletedEventArgs : CompletedEventArgs<IPListTransport> { internal IPListRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void IPListSaveCompletedEventHandler(object sender, IPListSaveCompletedEventArgs e);
    public class IPListSaveCompletedEventArgs : CompletedEventArgs<IPListTransport> { internal IPListSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionDecoderDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void logInspectionDecoderRetrieveCompletedEventHandler(object sender, logInspectionDecoderRetrieveCompletedEventArgs e);
    public class logInspectionDecoderRetrieveCompletedEventArgs : CompletedEventArgs<LogInspectionDecoderTransport> { internal logInspectionDecoderRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionDecoderRetrieveAllCompletedEventHandler(object sender, logInspectionDecoderRetrieveAllCompletedEventArgs e);
    public class logInspectionDecoderRetrieveAllCompletedEventArgs : CompletedEventArgs<LogInspectionDecoderTransport[]> { internal logInspectionDecoderRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionDecoderRetrieveByNameCompletedEventHandler(object sender, logInspectionDecoderRetrieveByNameCompletedEventArgs e);
    public class logInspectionDecoderRetrieveByNameCompletedEventArgs : CompletedEventArgs<LogInspectionDecoderTransport> { internal logInspectionDecoderRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionDecoderSaveCompletedEventHandler(object sender, logInspectionDecoderSaveCompletedEventArgs e);
    public class logInspectionDecoderSaveCompletedEventArgs : CompletedEventArgs<LogInspectionDecoderTransport> { internal logInspectionDecoderSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionEventRetrieveCompletedEventHandler(object sender, logInspectionEventRetrieveCompletedEventArgs e);
    public class logInspectionEventRetrieveCompletedEventArgs : CompletedEventArgs<LogInspectionEventListTransport> { internal logInspectionEventRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionRuleDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void logInspectionRuleRetrieveCompletedEventHandler(object sender, logInspectionRuleRetrieveCompletedEventArgs e);
    public class logInspectionRuleRetrieveCompletedEventArgs : CompletedEventArgs<LogInspectionRuleTransport> { internal logInspectionRuleRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionRuleRetrieveAllCompletedEventHandler(object sender, logInspectionRuleRetrieveAllCompletedEventArgs e);
    public class logInspectionRuleRetrieveAllCompletedEventArgs : CompletedEventArgs<LogInspectionRuleTransport[]> { internal logInspectionRuleRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionRuleRetrieveByNameCompletedEventHandler(object sender, logInspectionRuleRetrieveByNameCompletedEventArgs e);
    public class logInspectionRuleRetrieveByNameCompletedEventArgs : CompletedEventArgs<LogInspectionRuleTransport> { internal logInspectionRuleRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void logInspectionRuleSaveCompletedEventHandler(object sender, logInspectionRuleSaveCompletedEventArgs e);
    public class logInspectionRuleSaveCompletedEventArgs : CompletedEventArgs<LogInspectionRuleTransport> { internal logInspectionRuleSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void MACListDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void MACListRetrieveCompletedEventHandler(object sender, MACListRetrieveCompletedEventArgs e);
    public class MACListRetrieveCompletedEventArgs : CompletedEventArgs<MACListTransport> { internal MACListRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void MACListRetrieveAllCompletedEventHandler(object sender, MACListRetrieveAllCompletedEventArgs e);
    public class MACListRetrieveAllCompletedEventArgs : CompletedEventArgs<MACListTransport[]> { internal MACListRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void MACListRetrieveByNameCompletedEventHandler(object sender, MACListRetrieveByNameCompletedEventArgs e);
    public class MACListRetrieveByNameCompletedEventArgs : CompletedEventArgs<MACListTransport> { internal MACListRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void MACListSaveCompletedEventHandler(object sender, MACListSaveCompletedEventArgs e);
    public class MACListSaveCompletedEventArgs : CompletedEventArgs<MACListTransport> { internal MACListSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void portListDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void portListRetrieveCompletedEventHandler(object sender, portListRetrieveCompletedEventArgs e);
    public class portListRetrieveCompletedEventArgs : CompletedEventArgs<PortListTransport> { internal portListRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void portListRetrieveAllCompletedEventHandler(object sender, portListRetrieveAllCompletedEventArgs e);
    public class portListRetrieveAllCompletedEventArgs : CompletedEventArgs<PortListTransport[]> { internal portListRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void portListRetrieveByNameCompletedEventHandler(object sender, portListRetrieveByNameCompletedEventArgs e);
    public class portListRetrieveByNameCompletedEventArgs : CompletedEventArgs<PortListTransport> { internal portListRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void portListSaveCompletedEventHandler(object sender, portListSaveCompletedEventArgs e);
    public class portListSaveCompletedEventArgs : CompletedEventArgs<PortListTransport> { internal portListSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void retrieveActivationCodeCompletedEventHandler(object sender, retrieveActivationCodeCompletedEventArgs e);
    public class retrieveActivationCodeCompletedEventArgs : CompletedEventArgs<string> { internal retrieveActivationCodeCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanDirectoryListDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void scanDirectoryListRetrieveCompletedEventHandler(object sender, scanDirectoryListRetrieveCompletedEventArgs e);
    public class scanDirectoryListRetrieveCompletedEventArgs : CompletedEventArgs<ScanDirectoryListTransport> { internal scanDirectoryListRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanDirectoryListRetrieveAllCompletedEventHandler(object sender, scanDirectoryListRetrieveAllCompletedEventArgs e);
    public class scanDirectoryListRetrieveAllCompletedEventArgs : CompletedEventArgs<ScanDirectoryListTransport[]> { internal scanDirectoryListRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanDirectoryListRetrieveByNameCompletedEventHandler(object sender, scanDirectoryListRetrieveByNameCompletedEventArgs e);
    public class scanDirectoryListRetrieveByNameCompletedEventArgs : CompletedEventArgs<ScanDirectoryListTransport> { internal scanDirectoryListRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanDirectoryListSaveCompletedEventHandler(object sender, scanDirectoryListSaveCompletedEventArgs e);
    public class scanDirectoryListSaveCompletedEventArgs : CompletedEventArgs<ScanDirectoryListTransport> { internal scanDirectoryListSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileExtListDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void scanFileExtListRetrieveCompletedEventHandler(object sender, scanFileExtListRetrieveCompletedEventArgs e);
    public class scanFileExtListRetrieveCompletedEventArgs : CompletedEventArgs<ScanFileExtListTransport> { internal scanFileExtListRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileExtListRetrieveAllCompletedEventHandler(object sender, scanFileExtListRetrieveAllCompletedEventArgs e);
    public class scanFileExtListRetrieveAllCompletedEventArgs : CompletedEventArgs<ScanFileExtListTransport[]> { internal scanFileExtListRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileExtListRetrieveByNameCompletedEventHandler(object sender, scanFileExtListRetrieveByNameCompletedEventArgs e);
    public class scanFileExtListRetrieveByNameCompletedEventArgs : CompletedEventArgs<ScanFileExtListTransport> { internal scanFileExtListRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileExtListSaveCompletedEventHandler(object sender, scanFileExtListSaveCompletedEventArgs e);
    public class scanFileExtListSaveCompletedEventArgs : CompletedEventArgs<ScanFileExtListTransport> { internal scanFileExtListSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileListDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void scanFileListRetrieveCompletedEventHandler(object sender, scanFileListRetrieveCompletedEventArgs e);
    public class scanFileListRetrieveCompletedEventArgs : CompletedEventArgs<ScanFileListTransport> { internal scanFileListRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileListRetrieveAllCompletedEventHandler(object sender, scanFileListRetrieveAllCompletedEventArgs e);
    public class scanFileListRetrieveAllCompletedEventArgs : CompletedEventArgs<ScanFileListTransport[]> { internal scanFileListRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileListRetrieveByNameCompletedEventHandler(object sender, scanFileListRetrieveByNameCompletedEventArgs e);
    public class scanFileListRetrieveByNameCompletedEventArgs : CompletedEventArgs<ScanFileListTransport> { internal scanFileListRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scanFileListSaveCompletedEventHandler(object sender, scanFileListSaveCompletedEventArgs e);
    public class scanFileListSaveCompletedEventArgs : CompletedEventArgs<ScanFileListTransport> { internal scanFileListSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scheduleDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void scheduleRetrieveCompletedEventHandler(object sender, scheduleRetrieveCompletedEventArgs e);
    public class scheduleRetrieveCompletedEventArgs : CompletedEventArgs<ScheduleTransport> { internal scheduleRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scheduleRetrieveAllCompletedEventHandler(object sender, scheduleRetrieveAllCompletedEventArgs e);
    public class scheduleRetrieveAllCompletedEventArgs : CompletedEventArgs<ScheduleTransport[]> { internal scheduleRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scheduleRetrieveByNameCompletedEventHandler(object sender, scheduleRetrieveByNameCompletedEventArgs e);
    public class scheduleRetrieveByNameCompletedEventArgs : CompletedEventArgs<ScheduleTransport> { internal scheduleRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void scheduleSaveCompletedEventHandler(object sender, scheduleSaveCompletedEventArgs e);
    public class scheduleSaveCompletedEventArgs : CompletedEventArgs<ScheduleTransport> { internal scheduleSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileAntiMalwareRetrieveCompletedEventHandler(object sender, securityProfileAntiMalwareRetrieveCompletedEventArgs e);
    public class securityProfileAntiMalwareRetrieveCompletedEventArgs : CompletedEventArgs<SecurityProfileAntiMalwareTransport> { internal securityProfileAntiMalwareRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileAntiMalwareRetrieveAllCompletedEventHandler(object sender, securityProfileAntiMalwareRetrieveAllCompletedEventArgs e);
    public class securityProfileAntiMalwareRetrieveAllCompletedEventArgs : CompletedEventArgs<SecurityProfileAntiMalwareTransport[]> { internal securityProfileAntiMalwareRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileAntiMalwareSaveCompletedEventHandler(object sender, securityProfileAntiMalwareSaveCompletedEventArgs e);
    public class securityProfileAntiMalwareSaveCompletedEventArgs : CompletedEventArgs<SecurityProfileAntiMalwareTransport> { internal securityProfileAntiMalwareSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileAssignToHostCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void securityProfileDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void securityProfileRetrieveCompletedEventHandler(object sender, securityProfileRetrieveCompletedEventArgs e);
    public class securityProfileRetrieveCompletedEventArgs : CompletedEventArgs<SecurityProfileTransport> { internal securityProfileRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileRetrieveAllCompletedEventHandler(object sender, securityProfileRetrieveAllCompletedEventArgs e);
    public class securityProfileRetrieveAllCompletedEventArgs : CompletedEventArgs<SecurityProfileTransport[]> { internal securityProfileRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileRetrieveByNameCompletedEventHandler(object sender, securityProfileRetrieveByNameCompletedEventArgs e);
    public class securityProfileRetrieveByNameCompletedEventArgs : CompletedEventArgs<SecurityProfileTransport> { internal securityProfileRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileSaveCompletedEventHandler(object sender, securityProfileSaveCompletedEventArgs e);
    public class securityProfileSaveCompletedEventArgs : CompletedEventArgs<SecurityProfileTransport> { internal securityProfileSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileSettingClearCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void securityProfileSettingGetCompletedEventHandler(object sender, securityProfileSettingGetCompletedEventArgs e);
    public class securityProfileSettingGetCompletedEventArgs : CompletedEventArgs<EditableSettingStoredTransport[]> { internal securityProfileSettingGetCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityProfileSettingSetCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void securityUpdateApplyCompletedEventHandler(object sender, securityUpdateApplyCompletedEventArgs e);
    public class securityUpdateApplyCompletedEventArgs : CompletedEventArgs<ApplierInformationTransport> { internal securityUpdateApplyCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityUpdateDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void securityUpdateExportCompletedEventHandler(object sender, securityUpdateExportCompletedEventArgs e);
    public class securityUpdateExportCompletedEventArgs : CompletedEventArgs<byte[]> { internal securityUpdateExportCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityUpdateGetApplierInformationCompletedEventHandler(object sender, securityUpdateGetApplierInformationCompletedEventArgs e);
    public class securityUpdateGetApplierInformationCompletedEventArgs : CompletedEventArgs<ApplierInformationTransport> { internal securityUpdateGetApplierInformationCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityUpdateRetrieveCompletedEventHandler(object sender, securityUpdateRetrieveCompletedEventArgs e);
    public class securityUpdateRetrieveCompletedEventArgs : CompletedEventArgs<SecurityUpdateTransport> { internal securityUpdateRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityUpdateRetrieveAllCompletedEventHandler(object sender, securityUpdateRetrieveAllCompletedEventArgs e);
    public class securityUpdateRetrieveAllCompletedEventArgs : CompletedEventArgs<SecurityUpdateTransport[]> { internal securityUpdateRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void securityUpdateStoreCompletedEventHandler(object sender, securityUpdateStoreCompletedEventArgs e);
    public class securityUpdateStoreCompletedEventArgs : CompletedEventArgs<SecurityUpdateTransport> { internal securityUpdateStoreCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void softwareApplyToHostsCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void softwareDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void softwareExportCompletedEventHandler(object sender, softwareExportCompletedEventArgs e);
    public class softwareExportCompletedEventArgs : CompletedEventArgs<byte[]> { internal softwareExportCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void softwareRetrieveCompletedEventHandler(object sender, softwareRetrieveCompletedEventArgs e);
    public class softwareRetrieveCompletedEventArgs : CompletedEventArgs<SoftwareTransport> { internal softwareRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void softwareRetrieveAllCompletedEventHandler(object sender, softwareRetrieveAllCompletedEventArgs e);
    public class softwareRetrieveAllCompletedEventArgs : CompletedEventArgs<SoftwareTransport[]> { internal softwareRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void softwareRetrieveForHostCompletedEventHandler(object sender, softwareRetrieveForHostCompletedEventArgs e);
    public class softwareRetrieveForHostCompletedEventArgs : CompletedEventArgs<SoftwareTransport[]> { internal softwareRetrieveForHostCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void softwareStoreCompletedEventHandler(object sender, softwareStoreCompletedEventArgs e);
    public class softwareStoreCompletedEventArgs : CompletedEventArgs<SoftwareTransport> { internal softwareStoreCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void softwareVersionStringsCompareCompletedEventHandler(object sender, softwareVersionStringsCompareCompletedEventArgs e);
    public class softwareVersionStringsCompareCompletedEventArgs : CompletedEventArgs<EnumCompareResults> { internal softwareVersionStringsCompareCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void statefulConfigurationDeleteCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void statefulConfigurationRetrieveCompletedEventHandler(object sender, statefulConfigurationRetrieveCompletedEventArgs e);
    public class statefulConfigurationRetrieveCompletedEventArgs : CompletedEventArgs<StatefulConfigurationTransport> { internal statefulConfigurationRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void statefulConfigurationRetrieveAllCompletedEventHandler(object sender, statefulConfigurationRetrieveAllCompletedEventArgs e);
    public class statefulConfigurationRetrieveAllCompletedEventArgs : CompletedEventArgs<StatefulConfigurationTransport[]> { internal statefulConfigurationRetrieveAllCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void statefulConfigurationRetrieveByNameCompletedEventHandler(object sender, statefulConfigurationRetrieveByNameCompletedEventArgs e);
    public class statefulConfigurationRetrieveByNameCompletedEventArgs : CompletedEventArgs<StatefulConfigurationTransport> { internal statefulConfigurationRetrieveByNameCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void statefulConfigurationSaveCompletedEventHandler(object sender, statefulConfigurationSaveCompletedEventArgs e);
    public class statefulConfigurationSaveCompletedEventArgs : CompletedEventArgs<StatefulConfigurationTransport> { internal statefulConfigurationSaveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void systemEventRetrieveCompletedEventHandler(object sender, systemEventRetrieveCompletedEventArgs e);
    public class systemEventRetrieveCompletedEventArgs : CompletedEventArgs<SystemEventListTransport> { internal systemEventRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void systemInformationRetrieveCompletedEventHandler(object sender, systemInformationRetrieveCompletedEventArgs e);
    public class systemInformationRetrieveCompletedEventArgs : CompletedEventArgs<SystemInformationTransport[]> { internal systemInformationRetrieveCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void systemSettingGetCompletedEventHandler(object sender, systemSettingGetCompletedEventArgs e);
    public class systemSettingGetCompletedEventArgs : CompletedEventArgs<EditableSettingStoredTransport[]> { internal systemSettingGetCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }
    public delegate void systemSettingSetCompletedEventHandler(object sender, AsyncCompletedEventArgs e);
    public delegate void updateComponentFromAUCompletedEventHandler(object sender, updateComponentFromAUCompletedEventArgs e);
    public class updateComponentFromAUCompletedEventArgs : CompletedEventArgs<bool> { internal updateComponentFromAUCompletedEventArgs(object[] r, System.Exception e, bool c, object u) : base(r, e, c, u) { } }

    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class AntiMalwareEventListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class ApplicationTypeTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class ApplierInformationTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class ConfigurationTransport : TransportObject { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class DPIEventListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class EditableSettingStoredTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class EditableSettingTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumCompareResults { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumDPIRuleAction { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumDPIRuleIf { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumDPIRulePriority { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumDPIRuleSeverity { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumDPIRuleTemplateType { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumEditableSettingKey { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumEventOrigin { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumIntegrityRuleSeverity { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumSecurityProfileAntiMalwareState { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumSecurityProfileDPIState { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumSecurityProfileFirewallState { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumSecurityProfileIntegrityState { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumSecurityProfileLogInspectionState { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public enum EnumSecurityProfileRecommendationState { None }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class FirewallEventListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class FirewallRuleTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class HostFilterTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class HostStatusTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class HostTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class IDFilterTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class IPListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class IntegrityEventListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class LogInspectionEventListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class MACListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class PortListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class ScanDirectoryListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class ScanFileExtListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class ScanFileListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class SecurityProfileAntiMalwareTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class SecurityUpdateTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class SoftwareTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class SystemEventListTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class SystemInformationTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class TimeFilterTransport { }
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    public class TransportObject { }
}
