#pragma warning disable 1591

namespace DsmApi {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;

    
    /// <remarks/>
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public void softwareApplyToHostsAsync(int[] hostIDs, string installerVersion, string sID, object userState) {
            if ((this.softwareApplyToHostsOperationCompleted == null)) {
                this.softwareApplyToHostsOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareApplyToHostsOperationCompleted);
            }
            this.InvokeAsync("softwareApplyToHosts", new object[] {
                        hostIDs,
                        installerVersion,
                        sID}, this.softwareApplyToHostsOperationCompleted, userState);
        }
        
        private void OnsoftwareApplyToHostsOperationCompleted(object arg) {
            if ((this.softwareApplyToHostsCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareApplyToHostsCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostGroupRetrieveReturn")]
        public HostGroupTransport hostGroupRetrieve(int id, string sID) {
            object[] results = this.Invoke("hostGroupRetrieve", new object[] {
                        id,
                        sID});
            return ((HostGroupTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGroupRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostGroupRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public HostGroupTransport EndhostGroupRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HostGroupTransport)(results[0]));
        }
        
        /// <remarks/>
        public void hostGroupRetrieveAsync(int id, string sID) {
            this.hostGroupRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void hostGroupRetrieveAsync(int id, string sID, object userState) {
            if ((this.hostGroupRetrieveOperationCompleted == null)) {
                this.hostGroupRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGroupRetrieveOperationCompleted);
            }
            this.InvokeAsync("hostGroupRetrieve", new object[] {
                        id,
                        sID}, this.hostGroupRetrieveOperationCompleted, userState);
        }
        
        private void OnhostGroupRetrieveOperationCompleted(object arg) {
            if ((this.hostGroupRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGroupRetrieveCompleted(this, new hostGroupRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostGroupRetrieveByNameReturn")]
        public HostGroupTransport hostGroupRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("hostGroupRetrieveByName", new object[] {
                        name,
                        sID});
            return ((HostGroupTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGroupRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostGroupRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public HostGroupTransport EndhostGroupRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HostGroupTransport)(results[0]));
        }
        
        /// <remarks/>
        public void hostGroupRetrieveByNameAsync(string name, string sID) {
            this.hostGroupRetrieveByNameAsync(name, sID, null);
        }
        
        /// <remarks/>
        public void hostGroupRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.hostGroupRetrieveByNameOperationCompleted == null)) {
                this.hostGroupRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGroupRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("hostGroupRetrieveByName", new object[] {
                        name,
                        sID}, this.hostGroupRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnhostGroupRetrieveByNameOperationCompleted(object arg) {
            if ((this.hostGroupRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGroupRetrieveByNameCompleted(this, new hostGroupRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostGroupRetrieveAllReturn")]
        public HostGroupTransport[] hostGroupRetrieveAll(string sID) {
            object[] results = this.Invoke("hostGroupRetrieveAll", new object[] {
                        sID});
            return ((HostGroupTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGroupRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostGroupRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public HostGroupTransport[] EndhostGroupRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HostGroupTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void hostGroupRetrieveAllAsync(string sID) {
            this.hostGroupRetrieveAllAsync(sID, null);
        }
        
        /// <remarks/>
        public void hostGroupRetrieveAllAsync(string sID, object userState) {
            if ((this.hostGroupRetrieveAllOperationCompleted == null)) {
                this.hostGroupRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGroupRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("hostGroupRetrieveAll", new object[] {
                        sID}, this.hostGroupRetrieveAllOperationCompleted, userState);
        }
        
        private void OnhostGroupRetrieveAllOperationCompleted(object arg) {
            if ((this.hostGroupRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGroupRetrieveAllCompleted(this, new hostGroupRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostGroupDelete(int id, string sID) {
            this.Invoke("hostGroupDelete", new object[] {
                        id,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGroupDelete(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostGroupDelete", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostGroupDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostGroupDeleteAsync(int id, string sID) {
            this.hostGroupDeleteAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void hostGroupDeleteAsync(int id, string sID, object userState) {
            if ((this.hostGroupDeleteOperationCompleted == null)) {
                this.hostGroupDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGroupDeleteOperationCompleted);
            }
            this.InvokeAsync("hostGroupDelete", new object[] {
                        id,
                        sID}, this.hostGroupDeleteOperationCompleted, userState);
        }
        
        private void OnhostGroupDeleteOperationCompleted(object arg) {
            if ((this.hostGroupDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGroupDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostGroupCreateReturn")]
        public HostGroupTransport hostGroupCreate(HostGroupTransport hostGroup, string sID) {
            object[] results = this.Invoke("hostGroupCreate", new object[] {
                        hostGroup,
                        sID});
            return ((HostGroupTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGroupCreate(HostGroupTransport hostGroup, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostGroupCreate", new object[] {
                        hostGroup,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public HostGroupTransport EndhostGroupCreate(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HostGroupTransport)(results[0]));
        }
        
        /// <remarks/>
        public void hostGroupCreateAsync(HostGroupTransport hostGroup, string sID) {
            this.hostGroupCreateAsync(hostGroup, sID, null);
        }
        
        /// <remarks/>
        public void hostGroupCreateAsync(HostGroupTransport hostGroup, string sID, object userState) {
            if ((this.hostGroupCreateOperationCompleted == null)) {
                this.hostGroupCreateOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGroupCreateOperationCompleted);
            }
            this.InvokeAsync("hostGroupCreate", new object[] {
                        hostGroup,
                        sID}, this.hostGroupCreateOperationCompleted, userState);
        }
        
        private void OnhostGroupCreateOperationCompleted(object arg) {
            if ((this.hostGroupCreateCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGroupCreateCompleted(this, new hostGroupCreateCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("systemInformationRetrieveReturn")]
        public SystemInformationTransport[] systemInformationRetrieve(string sID) {
            object[] results = this.Invoke("systemInformationRetrieve", new object[] {
                        sID});
            return ((SystemInformationTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsystemInformationRetrieve(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("systemInformationRetrieve", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SystemInformationTransport[] EndsystemInformationRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SystemInformationTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void systemInformationRetrieveAsync(string sID) {
            this.systemInformationRetrieveAsync(sID, null);
        }
        
        /// <remarks/>
        public void systemInformationRetrieveAsync(string sID, object userState) {
            if ((this.systemInformationRetrieveOperationCompleted == null)) {
                this.systemInformationRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsystemInformationRetrieveOperationCompleted);
            }
            this.InvokeAsync("systemInformationRetrieve", new object[] {
                        sID}, this.systemInformationRetrieveOperationCompleted, userState);
        }
        
        private void OnsystemInformationRetrieveOperationCompleted(object arg) {
            if ((this.systemInformationRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.systemInformationRetrieveCompleted(this, new systemInformationRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("softwareRetrieveForHostReturn")]
        public SoftwareTransport[] softwareRetrieveForHost(int hostID, string sID) {
            object[] results = this.Invoke("softwareRetrieveForHost", new object[] {
                        hostID,
                        sID});
            return ((SoftwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareRetrieveForHost(int hostID, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareRetrieveForHost", new object[] {
                        hostID,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SoftwareTransport[] EndsoftwareRetrieveForHost(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SoftwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void softwareRetrieveForHostAsync(int hostID, string sID) {
            this.softwareRetrieveForHostAsync(hostID, sID, null);
        }
        
        /// <remarks/>
        public void softwareRetrieveForHostAsync(int hostID, string sID, object userState) {
            if ((this.softwareRetrieveForHostOperationCompleted == null)) {
                this.softwareRetrieveForHostOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareRetrieveForHostOperationCompleted);
            }
            this.InvokeAsync("softwareRetrieveForHost", new object[] {
                        hostID,
                        sID}, this.softwareRetrieveForHostOperationCompleted, userState);
        }
        
        private void OnsoftwareRetrieveForHostOperationCompleted(object arg) {
            if ((this.softwareRetrieveForHostCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareRetrieveForHostCompleted(this, new softwareRetrieveForHostCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostRetrieveByHostGroupReturn")]
        public HostTransport[] hostRetrieveByHostGroup(int hostGroupID, string sID) {
            object[] results = this.Invoke("hostRetrieveByHostGroup", new object[] {
                        hostGroupID,
                        sID});
            return ((HostTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostRetrieveByHostGroup(int hostGroupID, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostRetrieveByHostGroup", new object[] {
                        hostGroupID,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public HostTransport[] EndhostRetrieveByHostGroup(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((HostTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void hostRetrieveByHostGroupAsync(int hostGroupID, string sID) {
            this.hostRetrieveByHostGroupAsync(hostGroupID, sID, null);
        }
        
        /// <remarks/>
        public void hostRetrieveByHostGroupAsync(int hostGroupID, string sID, object userState) {
            if ((this.hostRetrieveByHostGroupOperationCompleted == null)) {
                this.hostRetrieveByHostGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostRetrieveByHostGroupOperationCompleted);
            }
            this.InvokeAsync("hostRetrieveByHostGroup", new object[] {
                        hostGroupID,
                        sID}, this.hostRetrieveByHostGroupOperationCompleted, userState);
        }
        
        private void OnhostRetrieveByHostGroupOperationCompleted(object arg) {
            if ((this.hostRetrieveByHostGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostRetrieveByHostGroupCompleted(this, new hostRetrieveByHostGroupCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostMoveToHostGroup([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, int hostGroupID, string sID) {
            this.Invoke("hostMoveToHostGroup", new object[] {
                        hostIDs,
                        hostGroupID,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostMoveToHostGroup(int[] hostIDs, int hostGroupID, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("hostMoveToHostGroup", new object[] {
                        hostIDs,
                        hostGroupID,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostMoveToHostGroup(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostMoveToHostGroupAsync(int[] hostIDs, int hostGroupID, string sID) {
            this.hostMoveToHostGroupAsync(hostIDs, hostGroupID, sID, null);
        }
        
        /// <remarks/>
        public void hostMoveToHostGroupAsync(int[] hostIDs, int hostGroupID, string sID, object userState) {
            if ((this.hostMoveToHostGroupOperationCompleted == null)) {
                this.hostMoveToHostGroupOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostMoveToHostGroupOperationCompleted);
            }
            this.InvokeAsync("hostMoveToHostGroup", new object[] {
                        hostIDs,
                        hostGroupID,
                        sID}, this.hostMoveToHostGroupOperationCompleted, userState);
        }
        
        private void OnhostMoveToHostGroupOperationCompleted(object arg) {
            if ((this.hostMoveToHostGroupCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostMoveToHostGroupCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void integrityRuleDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            this.Invoke("integrityRuleDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginintegrityRuleDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("integrityRuleDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndintegrityRuleDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void integrityRuleDeleteAsync(int[] ids, string sID) {
            this.integrityRuleDeleteAsync(ids, sID, null);
        }
        
        /// <remarks/>
        public void integrityRuleDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.integrityRuleDeleteOperationCompleted == null)) {
                this.integrityRuleDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnintegrityRuleDeleteOperationCompleted);
            }
            this.InvokeAsync("integrityRuleDelete", new object[] {
                        ids,
                        sID}, this.integrityRuleDeleteOperationCompleted, userState);
        }
        
        private void OnintegrityRuleDeleteOperationCompleted(object arg) {
            if ((this.integrityRuleDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.integrityRuleDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("integrityRuleSaveReturn")]
        public IntegrityRuleTransport integrityRuleSave(IntegrityRuleTransport irt, string sID) {
            object[] results = this.Invoke("integrityRuleSave", new object[] {
                        irt,
                        sID});
            return ((IntegrityRuleTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginintegrityRuleSave(IntegrityRuleTransport irt, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("integrityRuleSave", new object[] {
                        irt,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public IntegrityRuleTransport EndintegrityRuleSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((IntegrityRuleTransport)(results[0]));
        }
        
        /// <remarks/>
        public void integrityRuleSaveAsync(IntegrityRuleTransport irt, string sID) {
            this.integrityRuleSaveAsync(irt, sID, null);
        }
        
        /// <remarks/>
        public void integrityRuleSaveAsync(IntegrityRuleTransport irt, string sID, object userState) {
            if ((this.integrityRuleSaveOperationCompleted == null)) {
                this.integrityRuleSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnintegrityRuleSaveOperationCompleted);
            }
            this.InvokeAsync("integrityRuleSave", new object[] {
                        irt,
                        sID}, this.integrityRuleSaveOperationCompleted, userState);
        }
        
        private void OnintegrityRuleSaveOperationCompleted(object arg) {
            if ((this.integrityRuleSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.integrityRuleSaveCompleted(this, new integrityRuleSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("integrityRuleRetrieveReturn")]
        public IntegrityRuleTransport integrityRuleRetrieve(int id, string sID) {
            object[] results = this.Invoke("integrityRuleRetrieve", new object[] {
                        id,
                        sID});
            return ((IntegrityRuleTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginintegrityRuleRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("integrityRuleRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public IntegrityRuleTransport EndintegrityRuleRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((IntegrityRuleTransport)(results[0]));
        }
        
        /// <remarks/>
        public void integrityRuleRetrieveAsync(int id, string sID) {
            this.integrityRuleRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void integrityRuleRetrieveAsync(int id, string sID, object userState) {
            if ((this.integrityRuleRetrieveOperationCompleted == null)) {
                this.integrityRuleRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnintegrityRuleRetrieveOperationCompleted);
            }
            this.InvokeAsync("integrityRuleRetrieve", new object[] {
                        id,
                        sID}, this.integrityRuleRetrieveOperationCompleted, userState);
        }
        
        private void OnintegrityRuleRetrieveOperationCompleted(object arg) {
            if ((this.integrityRuleRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.integrityRuleRetrieveCompleted(this, new integrityRuleRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("integrityRuleRetrieveByNameReturn")]
        public IntegrityRuleTransport integrityRuleRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("integrityRuleRetrieveByName", new object[] {
                        name,
                        sID});
            return ((IntegrityRuleTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginintegrityRuleRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("integrityRuleRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public IntegrityRuleTransport EndintegrityRuleRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((IntegrityRuleTransport)(results[0]));
        }
        
        /// <remarks/>
        public void integrityRuleRetrieveByNameAsync(string name, string sID) {
            this.integrityRuleRetrieveByNameAsync(name, sID, null);
        }
        
        /// <remarks/>
        public void integrityRuleRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.integrityRuleRetrieveByNameOperationCompleted == null)) {
                this.integrityRuleRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnintegrityRuleRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("integrityRuleRetrieveByName", new object[] {
                        name,
                        sID}, this.integrityRuleRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnintegrityRuleRetrieveByNameOperationCompleted(object arg) {
            if ((this.integrityRuleRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.integrityRuleRetrieveByNameCompleted(this, new integrityRuleRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("integrityRuleRetrieveAllReturn")]
        public IntegrityRuleTransport[] integrityRuleRetrieveAll(string sID) {
            object[] results = this.Invoke("integrityRuleRetrieveAll", new object[] {
                        sID});
            return ((IntegrityRuleTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginintegrityRuleRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("integrityRuleRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public IntegrityRuleTransport[] EndintegrityRuleRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((IntegrityRuleTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void integrityRuleRetrieveAllAsync(string sID) {
            this.integrityRuleRetrieveAllAsync(sID, null);
        }
    }
}

#pragma warning restore 1591
