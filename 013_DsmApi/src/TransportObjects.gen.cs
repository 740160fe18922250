using System;
using System.Xml;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.ComponentModel;
using System.Xml.Schema;

namespace DsmApi {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class AntiMalwareTransport : ConfigurationTransport {
        
        private bool alertField;
        
        private System.Nullable<int> excludeScanDirectoryListIDField;
        
        private System.Nullable<int> excludeScanFileExtListIDField;
        
        private System.Nullable<int> excludeScanFileListIDField;
        
        private System.Nullable<int> fileToScanField;
        
        private System.Nullable<int> firstScanActionField;
        
        private System.Nullable<int> folderToScanField;
        
        private System.Nullable<int> scanActionField;
        
        private bool intelliTrapEnabledField;
        
        private bool scanCompressedField;
        
        private System.Nullable<int> scanCompressedLayerField;
        
        private System.Nullable<int> scanCompressedSmallerField;
        
        private System.Nullable<int> scanDirListField;
        
        private System.Nullable<int> scanFilesActivityField;
        
        private System.Nullable<int> secondScanActionField;
        
        private System.Nullable<int> toScanFileExtListIDField;
        
        private System.Nullable<int> unScannableActionField;
        
        private bool spywareEnabledField;
        
        private System.Nullable<int> scanCustomActionForGenericField;
        
        /// <remarks/>
        public bool alert {
            get {
                return this.alertField;
            }
            set {
                this.alertField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> excludeScanDirectoryListID {
            get {
                return this.excludeScanDirectoryListIDField;
            }
            set {
                this.excludeScanDirectoryListIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> excludeScanFileExtListID {
            get {
                return this.excludeScanFileExtListIDField;
            }
            set {
                this.excludeScanFileExtListIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> excludeScanFileListID {
            get {
                return this.excludeScanFileListIDField;
            }
            set {
                this.excludeScanFileListIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> fileToScan {
            get {
                return this.fileToScanField;
            }
            set {
                this.fileToScanField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> firstScanAction {
            get {
                return this.firstScanActionField;
            }
            set {
                this.firstScanActionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> folderToScan {
            get {
                return this.folderToScanField;
            }
            set {
                this.folderToScanField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scanAction {
            get {
                return this.scanActionField;
            }
            set {
                this.scanActionField = value;
            }
        }
        
        /// <remarks/>
        public bool intelliTrapEnabled {
            get {
                return this.intelliTrapEnabledField;
            }
            set {
                this.intelliTrapEnabledField = value;
            }
        }
        
        /// <remarks/>
        public bool scanCompressed {
            get {
                return this.scanCompressedField;
            }
            set {
                this.scanCompressedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scanCompressedLayer {
            get {
                return this.scanCompressedLayerField;
            }
            set {
                this.scanCompressedLayerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scanCompressedSmaller {
            get {
                return this.scanCompressedSmallerField;
            }
            set {
                this.scanCompressedSmallerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scanDirList {
            get {
                return this.scanDirListField;
            }
            set {
                this.scanDirListField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scanFilesActivity {
            get {
                return this.scanFilesActivityField;
            }
            set {
                this.scanFilesActivityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> secondScanAction {
            get {
                return this.secondScanActionField;
            }
            set {
                this.secondScanActionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> toScanFileExtListID {
            get {
                return this.toScanFileExtListIDField;
            }
            set {
                this.toScanFileExtListIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> unScannableAction {
            get {
                return this.unScannableActionField;
            }
            set {
                this.unScannableActionField = value;
            }
        }
        
        /// <remarks/>
        public bool spywareEnabled {
            get {
                return this.spywareEnabledField;
            }
            set {
                this.spywareEnabledField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scanCustomActionForGeneric {
            get {
                return this.scanCustomActionForGenericField;
            }
            set {
                this.scanCustomActionForGenericField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LogInspectionDecoderTransport : ConfigurationTransport {
        
        private string tBUIDField;
        
        private bool authoritativeField;
        
        private string contentField;
        
        private string identifierField;
        
        private System.Nullable<System.DateTime> issuedField;
        
        private string minAgentVersionField;
        
        private string minManagerVersionField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TBUID {
            get {
                return this.tBUIDField;
            }
            set {
                this.tBUIDField = value;
            }
        }
        
        /// <remarks/>
        public bool authoritative {
            get {
                return this.authoritativeField;
            }
            set {
                this.authoritativeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> issued {
            get {
                return this.issuedField;
            }
            set {
                this.issuedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string minAgentVersion {
            get {
                return this.minAgentVersionField;
            }
            set {
                this.minAgentVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string minManagerVersion {
            get {
                return this.minManagerVersionField;
            }
            set {
                this.minManagerVersionField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class LogInspectionRuleTransport : ConfigurationTransport {
        
        private string tBUIDField;
        
        private int alertMinSeverityField;
        
        private bool authoritativeField;
        
        private string contentField;
        
        private string filesField;
        
        private string identifierField;
        
        private bool ignoreRecommendationsField;
        
        private System.Nullable<System.DateTime> issuedField;
        
        private string minAgentVersionField;
        
        private string minManagerVersionField;
        
        private bool raiseAlertField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TBUID {
            get {
                return this.tBUIDField;
            }
            set {
                this.tBUIDField = value;
            }
        }
        
        /// <remarks/>
        public int alertMinSeverity {
            get {
                return this.alertMinSeverityField;
            }
            set {
                this.alertMinSeverityField = value;
            }
        }
        
        /// <remarks/>
        public bool authoritative {
            get {
                return this.authoritativeField;
            }
            set {
                this.authoritativeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string files {
            get {
                return this.filesField;
            }
            set {
                this.filesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        public bool ignoreRecommendations {
            get {
                return this.ignoreRecommendationsField;
            }
            set {
                this.ignoreRecommendationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> issued {
            get {
                return this.issuedField;
            }
            set {
                this.issuedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string minAgentVersion {
            get {
                return this.minAgentVersionField;
            }
            set {
                this.minAgentVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string minManagerVersion {
            get {
                return this.minManagerVersionField;
            }
            set {
                this.minManagerVersionField = value;
            }
        }
        
        /// <remarks/>
        public bool raiseAlert {
            get {
                return this.raiseAlertField;
            }
            set {
                this.raiseAlertField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class IntegrityRuleTransport : ConfigurationTransport {
        
        private string tBUIDField;

        private bool allowOnChangeField;

        private bool authoritativeField;

        private string contentField;

        private string identifierField;

        private bool ignoreRecommendationsField;

        private System.Nullable<System.DateTime> issuedField;

        private string minAgentVersionField;

        private string minManagerVersionField;

        private bool raiseAlertField;

        private System.Nullable<EnumIntegrityRuleSeverity> severityField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TBUID {
            get {
                return this.tBUIDField;
            }
            set {
                this.tBUIDField = value;
            }
        }
        
        /// <remarks/>
        public bool allowOnChange {
            get {
                return this.allowOnChangeField;
            }
            set {
                this.allowOnChangeField = value;
            }
        }
        
        /// <remarks/>
        public bool authoritative {
            get {
                return this.authoritativeField;
            }
            set {
                this.authoritativeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string content {
            get {
                return this.contentField;
            }
            set {
                this.contentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        public bool ignoreRecommendations {
            get {
                return this.ignoreRecommendationsField;
            }
            set {
                this.ignoreRecommendationsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> issued {
            get {
                return this.issuedField;
            }
            set {
                this.issuedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string minAgentVersion {
            get {
                return this.minAgentVersionField;
            }
            set {
                this.minAgentVersionField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string minManagerVersion {
            get {
                return this.minManagerVersionField;
            }
            set {
                this.minManagerVersionField = value;
            }
        }
        
        /// <remarks/>
        public bool raiseAlert {
            get {
                return this.raiseAlertField;
            }
            set {
                this.raiseAlertField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumIntegrityRuleSeverity> severity {
            get {
                return this.severityField;
            }
            set {
                this.severityField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class HostGroupTransport : ConfigurationTransport {
        
        private bool externalField;
        
        private string externalIDField;
        
        private System.Nullable<int> parentGroupIDField;
        
        /// <remarks/>
        public bool external {
            get {
                return this.externalField;
            }
            set {
                this.externalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string externalID {
            get {
                return this.externalIDField;
            }
            set {
                this.externalIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> parentGroupID {
            get {
                return this.parentGroupIDField;
            }
            set {
                this.parentGroupIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class SecurityProfileTransport : ConfigurationTransport {
        
        private int[] dPIRuleIDsField;
        
        private System.Nullable<EnumSecurityProfileDPIState> dPIStateField;
        
        private int[] applicationTypeIDsField;
        
        private int[] firewallRuleIDsField;
        
        private System.Nullable<EnumSecurityProfileFirewallState> firewallStateField;
        
        private int[] integrityRuleIDsField;
        
        private System.Nullable<EnumSecurityProfileIntegrityState> integrityStateField;
        
        private int[] logInspectionRuleIDsField;
        
        private System.Nullable<EnumSecurityProfileLogInspectionState> logInspectionStateField;
        
        private System.Nullable<EnumSecurityProfileRecommendationState> recommendationStateField;
        
        private System.Nullable<int> scheduleIDField;
        
        private int[] antiMalwareRealTimeIDsField;
        
        private int[] antiMalwareRealTimeScheduleIDsField;
        
        private System.Nullable<int> antiMalwareManualIDField;
        
        private System.Nullable<int> antiMalwareScheduledIDField;
        
        private System.Nullable<EnumSecurityProfileAntiMalwareState> antiMalwareStateField;
        
        private System.Nullable<int> statefulConfigurationIDField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] DPIRuleIDs {
            get {
                return this.dPIRuleIDsField;
            }
            set {
                this.dPIRuleIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumSecurityProfileDPIState> DPIState {
            get {
                return this.dPIStateField;
            }
            set {
                this.dPIStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] applicationTypeIDs {
            get {
                return this.applicationTypeIDsField;
            }
            set {
                this.applicationTypeIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] firewallRuleIDs {
            get {
                return this.firewallRuleIDsField;
            }
            set {
                this.firewallRuleIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumSecurityProfileFirewallState> firewallState {
            get {
                return this.firewallStateField;
            }
            set {
                this.firewallStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] integrityRuleIDs {
            get {
                return this.integrityRuleIDsField;
            }
            set {
                this.integrityRuleIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumSecurityProfileIntegrityState> integrityState {
            get {
                return this.integrityStateField;
            }
            set {
                this.integrityStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] logInspectionRuleIDs {
            get {
                return this.logInspectionRuleIDsField;
            }
            set {
                this.logInspectionRuleIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumSecurityProfileLogInspectionState> logInspectionState {
            get {
                return this.logInspectionStateField;
            }
            set {
                this.logInspectionStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumSecurityProfileRecommendationState> recommendationState {
            get {
                return this.recommendationStateField;
            }
            set {
                this.recommendationStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scheduleID {
            get {
                return this.scheduleIDField;
            }
            set {
                this.scheduleIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] antiMalwareRealTimeIDs {
            get {
                return this.antiMalwareRealTimeIDsField;
            }
            set {
                this.antiMalwareRealTimeIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("item", IsNullable=false)]
        public int[] antiMalwareRealTimeScheduleIDs {
            get {
                return this.antiMalwareRealTimeScheduleIDsField;
            }
            set {
                this.antiMalwareRealTimeScheduleIDsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> antiMalwareManualID {
            get {
                return this.antiMalwareManualIDField;
            }
            set {
                this.antiMalwareManualIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> antiMalwareScheduledID {
            get {
                return this.antiMalwareScheduledIDField;
            }
            set {
                this.antiMalwareScheduledIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumSecurityProfileAntiMalwareState> antiMalwareState {
            get {
                return this.antiMalwareStateField;
            }
            set {
                this.antiMalwareStateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> statefulConfigurationID {
            get {
                return this.statefulConfigurationIDField;
            }
            set {
                this.statefulConfigurationIDField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class StatefulConfigurationTransport : ConfigurationTransport {
        
        private bool ackStormDropConnectionField;
        
        private bool ackStormProtectionField;
        
        private int ackStormProtectionThresholdField;
        
        private bool allowIncomingActiveFTPField;
        
        private bool allowIncomingPassiveFTPField;
        
        private bool allowOutgoingActiveFTPField;
        
        private bool allowOutgoingPassiveFTPField;
        
        private bool denyFragmentedPacketsField;
        
        private bool denyTcpCwrEceFlagsField;
        
        private bool enableICMPStatefulInspectionField;
        
        private bool enableICMPStatefulLoggingField;
        
        private bool enableTCPStatefulInspectionField;
        
        private bool enableTCPStatefulLoggingField;
        
        private bool enableUDPStatefulInspectionField;
        
        private bool enableUDPStatefulLoggingField;
        
        private bool limitHalfOpenConnectionsField;
        
        private int limitHalfOpenConnectionsToField;
        
        private bool limitIncomingConnectionsField;
        
        private int limitIncomingConnectionsToField;
        
        private bool limitOutgoingConnectionsField;
        
        private int limitOutgoingConnectionsToField;
        
        private bool synFloodProtectionField;
        
        private int synFloodProtectionThresholdField;
        
        /// <remarks/>
        public bool ackStormDropConnection {
            get {
                return this.ackStormDropConnectionField;
            }
            set {
                this.ackStormDropConnectionField = value;
            }
        }
        
        /// <remarks/>
        public bool ackStormProtection {
            get {
                return this.ackStormProtectionField;
            }
            set {
                this.ackStormProtectionField = value;
            }
        }
        
        /// <remarks/>
        public int ackStormProtectionThreshold {
            get {
                return this.ackStormProtectionThresholdField;
            }
            set {
                this.ackStormProtectionThresholdField = value;
            }
        }
        
        /// <remarks/>
        public bool allowIncomingActiveFTP {
            get {
                return this.allowIncomingActiveFTPField;
            }
            set {
                this.allowIncomingActiveFTPField = value;
            }
        }
        
        /// <remarks/>
        public bool allowIncomingPassiveFTP {
            get {
                return this.allowIncomingPassiveFTPField;
            }
            set {
                this.allowIncomingPassiveFTPField = value;
            }
        }
        
        /// <remarks/>
        public bool allowOutgoingActiveFTP {
            get {
                return this.allowOutgoingActiveFTPField;
            }
            set {
                this.allowOutgoingActiveFTPField = value;
            }
        }
        
        /// <remarks/>
        public bool allowOutgoingPassiveFTP {
            get {
                return this.allowOutgoingPassiveFTPField;
            }
            set {
                this.allowOutgoingPassiveFTPField = value;
            }
        }
        
        /// <remarks/>
        public bool denyFragmentedPackets {
            get {
                return this.denyFragmentedPacketsField;
            }
            set {
                this.denyFragmentedPacketsField = value;
            }
        }
        
        /// <remarks/>
        public bool denyTcpCwrEceFlags {
            get {
                return this.denyTcpCwrEceFlagsField;
            }
            set {
                this.denyTcpCwrEceFlagsField = value;
            }
        }
        
        /// <remarks/>
        public bool enableICMPStatefulInspection {
            get {
                return this.enableICMPStatefulInspectionField;
            }
            set {
                this.enableICMPStatefulInspectionField = value;
            }
        }
        
        /// <remarks/>
        public bool enableICMPStatefulLogging {
            get {
                return this.enableICMPStatefulLoggingField;
            }
            set {
                this.enableICMPStatefulLoggingField = value;
            }
        }
        
        /// <remarks/>
        public bool enableTCPStatefulInspection {
            get {
                return this.enableTCPStatefulInspectionField;
            }
            set {
                this.enableTCPStatefulInspectionField = value;
            }
        }
        
        /// <remarks/>
        public bool enableTCPStatefulLogging {
            get {
                return this.enableTCPStatefulLoggingField;
            }
            set {
                this.enableTCPStatefulLoggingField = value;
            }
        }
        
        /// <remarks/>
        public bool enableUDPStatefulInspection {
            get {
                return this.enableUDPStatefulInspectionField;
            }
            set {
                this.enableUDPStatefulInspectionField = value;
            }
        }
        
        /// <remarks/>
        public bool enableUDPStatefulLogging {
            get {
                return this.enableUDPStatefulLoggingField;
            }
            set {
                this.enableUDPStatefulLoggingField = value;
            }
        }
        
        /// <remarks/>
        public bool limitHalfOpenConnections {
            get {
                return this.limitHalfOpenConnectionsField;
            }
            set {
                this.limitHalfOpenConnectionsField = value;
            }
        }
        
        /// <remarks/>
        public int limitHalfOpenConnectionsTo {
            get {
                return this.limitHalfOpenConnectionsToField;
            }
            set {
                this.limitHalfOpenConnectionsToField = value;
            }
        }
        
        /// <remarks/>
        public bool limitIncomingConnections {
            get {
                return this.limitIncomingConnectionsField;
            }
            set {
                this.limitIncomingConnectionsField = value;
            }
        }
        
        /// <remarks/>
        public int limitIncomingConnectionsTo {
            get {
                return this.limitIncomingConnectionsToField;
            }
            set {
                this.limitIncomingConnectionsToField = value;
            }
        }
        
        /// <remarks/>
        public bool limitOutgoingConnections {
            get {
                return this.limitOutgoingConnectionsField;
            }
            set {
                this.limitOutgoingConnectionsField = value;
            }
        }
        
        /// <remarks/>
        public int limitOutgoingConnectionsTo {
            get {
                return this.limitOutgoingConnectionsToField;
            }
            set {
                this.limitOutgoingConnectionsToField = value;
            }
        }
        
        /// <remarks/>
        public bool synFloodProtection {
            get {
                return this.synFloodProtectionField;
            }
            set {
                this.synFloodProtectionField = value;
            }
        }
        
        /// <remarks/>
        public int synFloodProtectionThreshold {
            get {
                return this.synFloodProtectionThresholdField;
            }
            set {
                this.synFloodProtectionThresholdField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class ScheduleTransport : ConfigurationTransport {
        
        private string hourOfWeekField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string hourOfWeek {
            get {
                return this.hourOfWeekField;
            }
            set {
                this.hourOfWeekField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:Manager")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class DPIRuleTransport : ConfigurationTransport {
        
        private string tBUIDField;
        
        private System.Nullable<int> applicationTypeIDField;
        
        private bool authoritativeField;
        
        private double cvssScoreField;
        
        private bool detectOnlyField;
        
        private bool disableEventField;
        
        private bool eventOnPacketDropField;
        
        private bool eventOnPacketModifyField;
        
        private string identifierField;
        
        private bool ignoreRecommendationsField;
        
        private bool includePacketDataField;
        
        private System.Nullable<System.DateTime> issuedField;
        
        private System.Nullable<EnumDPIRuleAction> patternActionField;
        
        private bool patternCaseSensitiveField;
        
        private string patternEndField;
        
        private System.Nullable<EnumDPIRuleIf> patternIfField;
        
        private string patternPatternsField;
        
        private string patternStartField;
        
        private System.Nullable<EnumDPIRulePriority> priorityField;
        
        private bool raiseAlertField;
        
        private string ruleXMLField;
        
        private System.Nullable<int> scheduleIDField;
        
        private System.Nullable<EnumDPIRuleSeverity> severityField;
        
        private System.Nullable<EnumDPIRuleAction> signatureActionField;
        
        private bool signatureCaseSensitiveField;
        
        private string signatureSignatureField;
        
        private System.Nullable<EnumDPIRuleTemplateType> templateTypeField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string TBUID {
            get {
                return this.tBUIDField;
            }
            set {
                this.tBUIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> applicationTypeID {
            get {
                return this.applicationTypeIDField;
            }
            set {
                this.applicationTypeIDField = value;
            }
        }
        
        /// <remarks/>
        public bool authoritative {
            get {
                return this.authoritativeField;
            }
            set {
                this.authoritativeField = value;
            }
        }
        
        /// <remarks/>
        public double cvssScore {
            get {
                return this.cvssScoreField;
            }
            set {
                this.cvssScoreField = value;
            }
        }
        
        /// <remarks/>
        public bool detectOnly {
            get {
                return this.detectOnlyField;
            }
            set {
                this.detectOnlyField = value;
            }
        }
        
        /// <remarks/>
        public bool disableEvent {
            get {
                return this.disableEventField;
            }
            set {
                this.disableEventField = value;
            }
        }
        
        /// <remarks/>
        public bool eventOnPacketDrop {
            get {
                return this.eventOnPacketDropField;
            }
            set {
                this.eventOnPacketDropField = value;
            }
        }
        
        /// <remarks/>
        public bool eventOnPacketModify {
            get {
                return this.eventOnPacketModifyField;
            }
            set {
                this.eventOnPacketModifyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string identifier {
            get {
                return this.identifierField;
            }
            set {
                this.identifierField = value;
            }
        }
        
        /// <remarks/>
        public bool ignoreRecommendations {
            get {
                return this.ignoreRecommendationsField;
            }
            set {
                this.ignoreRecommendationsField = value;
            }
        }
        
        /// <remarks/>
        public bool includePacketData {
            get {
                return this.includePacketDataField;
            }
            set {
                this.includePacketDataField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<System.DateTime> issued {
            get {
                return this.issuedField;
            }
            set {
                this.issuedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumDPIRuleAction> patternAction {
            get {
                return this.patternActionField;
            }
            set {
                this.patternActionField = value;
            }
        }
        
        /// <remarks/>
        public bool patternCaseSensitive {
            get {
                return this.patternCaseSensitiveField;
            }
            set {
                this.patternCaseSensitiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string patternEnd {
            get {
                return this.patternEndField;
            }
            set {
                this.patternEndField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumDPIRuleIf> patternIf {
            get {
                return this.patternIfField;
            }
            set {
                this.patternIfField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string patternPatterns {
            get {
                return this.patternPatternsField;
            }
            set {
                this.patternPatternsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string patternStart {
            get {
                return this.patternStartField;
            }
            set {
                this.patternStartField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumDPIRulePriority> priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        /// <remarks/>
        public bool raiseAlert {
            get {
                return this.raiseAlertField;
            }
            set {
                this.raiseAlertField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string ruleXML {
            get {
                return this.ruleXMLField;
            }
            set {
                this.ruleXMLField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<int> scheduleID {
            get {
                return this.scheduleIDField;
            }
            set {
                this.scheduleIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumDPIRuleSeverity> severity {
            get {
                return this.severityField;
            }
            set {
                this.severityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumDPIRuleAction> signatureAction {
            get {
                return this.signatureActionField;
            }
            set {
                this.signatureActionField = value;
            }
        }
        
        /// <remarks/>
        public bool signatureCaseSensitive {
            get {
                return this.signatureCaseSensitiveField;
            }
            set {
                this.signatureCaseSensitiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string signatureSignature {
            get {
                return this.signatureSignatureField;
            }
            set {
                this.signatureSignatureField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public System.Nullable<EnumDPIRuleTemplateType> templateType {
            get {
                return this.templateTypeField;
            }
            set {
                this.templateTypeField = value;
            }
        }
    }
}
