using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Threading;

namespace DsmApi {
    
    /// <remarks/>
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <remarks/>
        public SecurityUpdateTransport EndsecurityUpdateStore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityUpdateTransport)(results[0]));
        }
        
        /// <remarks/>
        public void securityUpdateStoreAsync(byte[] securityUpdate, string fileName, string sID) {
            this.securityUpdateStoreAsync(securityUpdate, fileName, sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateStoreAsync(byte[] securityUpdate, string fileName, string sID, object userState) {
            if ((this.securityUpdateStoreOperationCompleted == null)) {
                this.securityUpdateStoreOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateStoreOperationCompleted);
            }
            this.InvokeAsync("securityUpdateStore", new object[] {
                        securityUpdate,
                        fileName,
                        sID}, this.securityUpdateStoreOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateStoreOperationCompleted(object arg) {
            if ((this.securityUpdateStoreCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateStoreCompleted(this, new securityUpdateStoreCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityUpdateRetrieveReturn")]
        public SecurityUpdateTransport securityUpdateRetrieve(int id, string sID) {
            object[] results = this.Invoke("securityUpdateRetrieve", new object[] {
                        id,
                        sID});
            return ((SecurityUpdateTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityUpdateRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SecurityUpdateTransport EndsecurityUpdateRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityUpdateTransport)(results[0]));
        }
        
        /// <remarks/>
        public void securityUpdateRetrieveAsync(int id, string sID) {
            this.securityUpdateRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateRetrieveAsync(int id, string sID, object userState) {
            if ((this.securityUpdateRetrieveOperationCompleted == null)) {
                this.securityUpdateRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateRetrieveOperationCompleted);
            }
            this.InvokeAsync("securityUpdateRetrieve", new object[] {
                        id,
                        sID}, this.securityUpdateRetrieveOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateRetrieveOperationCompleted(object arg) {
            if ((this.securityUpdateRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateRetrieveCompleted(this, new securityUpdateRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityUpdateRetrieveAllReturn")]
        public SecurityUpdateTransport[] securityUpdateRetrieveAll(string sID) {
            object[] results = this.Invoke("securityUpdateRetrieveAll", new object[] {
                        sID});
            return ((SecurityUpdateTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityUpdateRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SecurityUpdateTransport[] EndsecurityUpdateRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityUpdateTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void securityUpdateRetrieveAllAsync(string sID) {
            this.securityUpdateRetrieveAllAsync(sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateRetrieveAllAsync(string sID, object userState) {
            if ((this.securityUpdateRetrieveAllOperationCompleted == null)) {
                this.securityUpdateRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("securityUpdateRetrieveAll", new object[] {
                        sID}, this.securityUpdateRetrieveAllOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateRetrieveAllOperationCompleted(object arg) {
            if ((this.securityUpdateRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateRetrieveAllCompleted(this, new securityUpdateRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityUpdateExportReturn", DataType="base64Binary")]
        public byte[] securityUpdateExport(int id, string sID) {
            object[] results = this.Invoke("securityUpdateExport", new object[] {
                        id,
                        sID});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateExport(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityUpdateExport", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndsecurityUpdateExport(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void securityUpdateExportAsync(int id, string sID) {
            this.securityUpdateExportAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateExportAsync(int id, string sID, object userState) {
            if ((this.securityUpdateExportOperationCompleted == null)) {
                this.securityUpdateExportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateExportOperationCompleted);
            }
            this.InvokeAsync("securityUpdateExport", new object[] {
                        id,
                        sID}, this.securityUpdateExportOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateExportOperationCompleted(object arg) {
            if ((this.securityUpdateExportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateExportCompleted(this, new securityUpdateExportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void securityUpdateDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            this.Invoke("securityUpdateDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityUpdateDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsecurityUpdateDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void securityUpdateDeleteAsync(int[] ids, string sID) {
            this.securityUpdateDeleteAsync(ids, sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.securityUpdateDeleteOperationCompleted == null)) {
                this.securityUpdateDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateDeleteOperationCompleted);
            }
            this.InvokeAsync("securityUpdateDelete", new object[] {
                        ids,
                        sID}, this.securityUpdateDeleteOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateDeleteOperationCompleted(object arg) {
            if ((this.securityUpdateDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityUpdateGetApplierInformationReturn")]
        public ApplierInformationTransport securityUpdateGetApplierInformation(int ID, string sID) {
            object[] results = this.Invoke("securityUpdateGetApplierInformation", new object[] {
                        ID,
                        sID});
            return ((ApplierInformationTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateGetApplierInformation(int ID, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityUpdateGetApplierInformation", new object[] {
                        ID,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ApplierInformationTransport EndsecurityUpdateGetApplierInformation(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ApplierInformationTransport)(results[0]));
        }
        
        /// <remarks/>
        public void securityUpdateGetApplierInformationAsync(int ID, string sID) {
            this.securityUpdateGetApplierInformationAsync(ID, sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateGetApplierInformationAsync(int ID, string sID, object userState) {
            if ((this.securityUpdateGetApplierInformationOperationCompleted == null)) {
                this.securityUpdateGetApplierInformationOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateGetApplierInformationOperationCompleted);
            }
            this.InvokeAsync("securityUpdateGetApplierInformation", new object[] {
                        ID,
                        sID}, this.securityUpdateGetApplierInformationOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateGetApplierInformationOperationCompleted(object arg) {
            if ((this.securityUpdateGetApplierInformationCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateGetApplierInformationCompleted(this, new securityUpdateGetApplierInformationCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityUpdateApplyReturn")]
        public ApplierInformationTransport securityUpdateApply(int ID, bool detectOnly, string sID) {
            object[] results = this.Invoke("securityUpdateApply", new object[] {
                        ID,
                        detectOnly,
                        sID});
            return ((ApplierInformationTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateApply(int ID, bool detectOnly, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityUpdateApply", new object[] {
                        ID,
                        detectOnly,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ApplierInformationTransport EndsecurityUpdateApply(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ApplierInformationTransport)(results[0]));
        }
        
        /// <remarks/>
        public void securityUpdateApplyAsync(int ID, bool detectOnly, string sID) {
            this.securityUpdateApplyAsync(ID, detectOnly, sID, null);
        }
        
        /// <remarks/>
        public void securityUpdateApplyAsync(int ID, bool detectOnly, string sID, object userState) {
            if ((this.securityUpdateApplyOperationCompleted == null)) {
                this.securityUpdateApplyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityUpdateApplyOperationCompleted);
            }
            this.InvokeAsync("securityUpdateApply", new object[] {
                        ID,
                        detectOnly,
                        sID}, this.securityUpdateApplyOperationCompleted, userState);
        }
        
        private void OnsecurityUpdateApplyOperationCompleted(object arg) {
            if ((this.securityUpdateApplyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityUpdateApplyCompleted(this, new securityUpdateApplyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("retrieveActivationCodeReturn")]
        public string retrieveActivationCode(int moduleNumber, string sID) {
            object[] results = this.Invoke("retrieveActivationCode", new object[] {
                        moduleNumber,
                        sID});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginretrieveActivationCode(int moduleNumber, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("retrieveActivationCode", new object[] {
                        moduleNumber,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndretrieveActivationCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void retrieveActivationCodeAsync(int moduleNumber, string sID) {
            this.retrieveActivationCodeAsync(moduleNumber, sID, null);
        }
        
        /// <remarks/>
        public void retrieveActivationCodeAsync(int moduleNumber, string sID, object userState) {
            if ((this.retrieveActivationCodeOperationCompleted == null)) {
                this.retrieveActivationCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnretrieveActivationCodeOperationCompleted);
            }
            this.InvokeAsync("retrieveActivationCode", new object[] {
                        moduleNumber,
                        sID}, this.retrieveActivationCodeOperationCompleted, userState);
        }
        
        private void OnretrieveActivationCodeOperationCompleted(object arg) {
            if ((this.retrieveActivationCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.retrieveActivationCodeCompleted(this, new retrieveActivationCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void addActivationCode(int moduleNumber, string activationCode, string sID) {
            this.Invoke("addActivationCode", new object[] {
                        moduleNumber,
                        activationCode,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginaddActivationCode(int moduleNumber, string activationCode, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("addActivationCode", new object[] {
                        moduleNumber,
                        activationCode,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndaddActivationCode(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void addActivationCodeAsync(int moduleNumber, string activationCode, string sID) {
            this.addActivationCodeAsync(moduleNumber, activationCode, sID, null);
        }
        
        /// <remarks/>
        public void addActivationCodeAsync(int moduleNumber, string activationCode, string sID, object userState) {
            if ((this.addActivationCodeOperationCompleted == null)) {
                this.addActivationCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnaddActivationCodeOperationCompleted);
            }
            this.InvokeAsync("addActivationCode", new object[] {
                        moduleNumber,
                        activationCode,
                        sID}, this.addActivationCodeOperationCompleted, userState);
        }
        
        private void OnaddActivationCodeOperationCompleted(object arg) {
            if ((this.addActivationCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.addActivationCodeCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("softwareStoreReturn")]
        public SoftwareTransport softwareStore([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] software, string fileName, string notes, string sID) {
            object[] results = this.Invoke("softwareStore", new object[] {
                        software,
                        fileName,
                        notes,
                        sID});
            return ((SoftwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareStore(byte[] software, string fileName, string notes, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareStore", new object[] {
                        software,
                        fileName,
                        notes,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SoftwareTransport EndsoftwareStore(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SoftwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void softwareStoreAsync(byte[] software, string fileName, string notes, string sID) {
            this.softwareStoreAsync(software, fileName, notes, sID, null);
        }
        
        /// <remarks/>
        public void softwareStoreAsync(byte[] software, string fileName, string notes, string sID, object userState) {
            if ((this.softwareStoreOperationCompleted == null)) {
                this.softwareStoreOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareStoreOperationCompleted);
            }
            this.InvokeAsync("softwareStore", new object[] {
                        software,
                        fileName,
                        notes,
                        sID}, this.softwareStoreOperationCompleted, userState);
        }
        
        private void OnsoftwareStoreOperationCompleted(object arg) {
            if ((this.softwareStoreCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareStoreCompleted(this, new softwareStoreCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("softwareRetrieveReturn")]
        public SoftwareTransport softwareRetrieve(int id, string sID) {
            object[] results = this.Invoke("softwareRetrieve", new object[] {
                        id,
                        sID});
            return ((SoftwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SoftwareTransport EndsoftwareRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SoftwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void softwareRetrieveAsync(int id, string sID) {
            this.softwareRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void softwareRetrieveAsync(int id, string sID, object userState) {
            if ((this.softwareRetrieveOperationCompleted == null)) {
                this.softwareRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareRetrieveOperationCompleted);
            }
            this.InvokeAsync("softwareRetrieve", new object[] {
                        id,
                        sID}, this.softwareRetrieveOperationCompleted, userState);
        }
        
        private void OnsoftwareRetrieveOperationCompleted(object arg) {
            if ((this.softwareRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareRetrieveCompleted(this, new softwareRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("softwareRetrieveAllReturn")]
        public SoftwareTransport[] softwareRetrieveAll(string sID) {
            object[] results = this.Invoke("softwareRetrieveAll", new object[] {
                        sID});
            return ((SoftwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SoftwareTransport[] EndsoftwareRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SoftwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void softwareRetrieveAllAsync(string sID) {
            this.softwareRetrieveAllAsync(sID, null);
        }
        
        /// <remarks/>
        public void softwareRetrieveAllAsync(string sID, object userState) {
            if ((this.softwareRetrieveAllOperationCompleted == null)) {
                this.softwareRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("softwareRetrieveAll", new object[] {
                        sID}, this.softwareRetrieveAllOperationCompleted, userState);
        }
        
        private void OnsoftwareRetrieveAllOperationCompleted(object arg) {
            if ((this.softwareRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareRetrieveAllCompleted(this, new softwareRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("softwareExportReturn", DataType="base64Binary")]
        public byte[] softwareExport(int id, string sID) {
            object[] results = this.Invoke("softwareExport", new object[] {
                        id,
                        sID});
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareExport(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareExport", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public byte[] EndsoftwareExport(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        /// <remarks/>
        public void softwareExportAsync(int id, string sID) {
            this.softwareExportAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void softwareExportAsync(int id, string sID, object userState) {
            if ((this.softwareExportOperationCompleted == null)) {
                this.softwareExportOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareExportOperationCompleted);
            }
            this.InvokeAsync("softwareExport", new object[] {
                        id,
                        sID}, this.softwareExportOperationCompleted, userState);
        }
        
        private void OnsoftwareExportOperationCompleted(object arg) {
            if ((this.softwareExportCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareExportCompleted(this, new softwareExportCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void softwareDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            this.Invoke("softwareDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsoftwareDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void softwareDeleteAsync(int[] ids, string sID) {
            this.softwareDeleteAsync(ids, sID, null);
        }
        
        /// <remarks/>
        public void softwareDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.softwareDeleteOperationCompleted == null)) {
                this.softwareDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsoftwareDeleteOperationCompleted);
            }
            this.InvokeAsync("softwareDelete", new object[] {
                        ids,
                        sID}, this.softwareDeleteOperationCompleted, userState);
        }
        
        private void OnsoftwareDeleteOperationCompleted(object arg) {
            if ((this.softwareDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.softwareDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void softwareApplyToHosts([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string installerVersion, string sID) {
            this.Invoke("softwareApplyToHosts", new object[] {
                        hostIDs,
                        installerVersion,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsoftwareApplyToHosts(int[] hostIDs, string installerVersion, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("softwareApplyToHosts", new object[] {
                        hostIDs,
                        installerVersion,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsoftwareApplyToHosts(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void softwareApplyToHostsAsync(int[] hostIDs, string installerVersion, string sID) {
            this.softwareApplyToHostsAsync(hostIDs, installerVersion, sID, null);
        }
    }
}
