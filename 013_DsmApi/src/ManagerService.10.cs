namespace DsmApi {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ManagerSoapBinding", Namespace="urn:Manager")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TransportObject))]
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <remarks/>
        public System.IAsyncResult BeginscanDirectoryListRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanDirectoryListRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ScanDirectoryListTransport EndscanDirectoryListRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanDirectoryListTransport)(results[0]));
        }
        
        /// <remarks/>
        public void scanDirectoryListRetrieveAsync(int id, string sID) {
            this.scanDirectoryListRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void scanDirectoryListRetrieveAsync(int id, string sID, object userState) {
            if ((this.scanDirectoryListRetrieveOperationCompleted == null)) {
                this.scanDirectoryListRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanDirectoryListRetrieveOperationCompleted);
            }
            this.InvokeAsync("scanDirectoryListRetrieve", new object[] {
                        id,
                        sID}, this.scanDirectoryListRetrieveOperationCompleted, userState);
        }
        
        private void OnscanDirectoryListRetrieveOperationCompleted(object arg) {
            if ((this.scanDirectoryListRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanDirectoryListRetrieveCompleted(this, new scanDirectoryListRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanDirectoryListRetrieveByNameReturn")]
        public ScanDirectoryListTransport scanDirectoryListRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("scanDirectoryListRetrieveByName", new object[] {
                        name,
                        sID});
            return ((ScanDirectoryListTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginscanDirectoryListRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanDirectoryListRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ScanDirectoryListTransport EndscanDirectoryListRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanDirectoryListTransport)(results[0]));
        }
        
        /// <remarks/>
        public void scanDirectoryListRetrieveByNameAsync(string name, string sID) {
            this.scanDirectoryListRetrieveByNameAsync(name, sID, null);
        }
        
        /// <remarks/>
        public void scanDirectoryListRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.scanDirectoryListRetrieveByNameOperationCompleted == null)) {
                this.scanDirectoryListRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanDirectoryListRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("scanDirectoryListRetrieveByName", new object[] {
                        name,
                        sID}, this.scanDirectoryListRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnscanDirectoryListRetrieveByNameOperationCompleted(object arg) {
            if ((this.scanDirectoryListRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanDirectoryListRetrieveByNameCompleted(this, new scanDirectoryListRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanDirectoryListRetrieveAllReturn")]
        public ScanDirectoryListTransport[] scanDirectoryListRetrieveAll(string sID) {
            object[] results = this.Invoke("scanDirectoryListRetrieveAll", new object[] {
                        sID});
            return ((ScanDirectoryListTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginscanDirectoryListRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanDirectoryListRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public ScanDirectoryListTransport[] EndscanDirectoryListRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanDirectoryListTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void scanDirectoryListRetrieveAllAsync(string sID) {
            this.scanDirectoryListRetrieveAllAsync(sID, null);
        }
        
        /// <remarks/>
        public void scanDirectoryListRetrieveAllAsync(string sID, object userState) {
            if ((this.scanDirectoryListRetrieveAllOperationCompleted == null)) {
                this.scanDirectoryListRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanDirectoryListRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("scanDirectoryListRetrieveAll", new object[] {
                        sID}, this.scanDirectoryListRetrieveAllOperationCompleted, userState);
        }
        
        private void OnscanDirectoryListRetrieveAllOperationCompleted(object arg) {
            if ((this.scanDirectoryListRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanDirectoryListRetrieveAllCompleted(this, new scanDirectoryListRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void antiMalwareDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            this.Invoke("antiMalwareDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginantiMalwareDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("antiMalwareDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndantiMalwareDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void antiMalwareDeleteAsync(int[] ids, string sID) {
            this.antiMalwareDeleteAsync(ids, sID, null);
        }
        
        /// <remarks/>
        public void antiMalwareDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.antiMalwareDeleteOperationCompleted == null)) {
                this.antiMalwareDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnantiMalwareDeleteOperationCompleted);
            }
            this.InvokeAsync("antiMalwareDelete", new object[] {
                        ids,
                        sID}, this.antiMalwareDeleteOperationCompleted, userState);
        }
        
        private void OnantiMalwareDeleteOperationCompleted(object arg) {
            if ((this.antiMalwareDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.antiMalwareDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("antiMalwareSaveReturn")]
        public AntiMalwareTransport antiMalwareSave(AntiMalwareTransport antiMalwareTransport, string sID) {
            object[] results = this.Invoke("antiMalwareSave", new object[] {
                        antiMalwareTransport,
                        sID});
            return ((AntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginantiMalwareSave(AntiMalwareTransport antiMalwareTransport, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("antiMalwareSave", new object[] {
                        antiMalwareTransport,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public AntiMalwareTransport EndantiMalwareSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void antiMalwareSaveAsync(AntiMalwareTransport antiMalwareTransport, string sID) {
            this.antiMalwareSaveAsync(antiMalwareTransport, sID, null);
        }
        
        /// <remarks/>
        public void antiMalwareSaveAsync(AntiMalwareTransport antiMalwareTransport, string sID, object userState) {
            if ((this.antiMalwareSaveOperationCompleted == null)) {
                this.antiMalwareSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnantiMalwareSaveOperationCompleted);
            }
            this.InvokeAsync("antiMalwareSave", new object[] {
                        antiMalwareTransport,
                        sID}, this.antiMalwareSaveOperationCompleted, userState);
        }
        
        private void OnantiMalwareSaveOperationCompleted(object arg) {
            if ((this.antiMalwareSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.antiMalwareSaveCompleted(this, new antiMalwareSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("antiMalwareRetrieveReturn")]
        public AntiMalwareTransport antiMalwareRetrieve(int id, string sID) {
            object[] results = this.Invoke("antiMalwareRetrieve", new object[] {
                        id,
                        sID});
            return ((AntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginantiMalwareRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("antiMalwareRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public AntiMalwareTransport EndantiMalwareRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void antiMalwareRetrieveAsync(int id, string sID) {
            this.antiMalwareRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void antiMalwareRetrieveAsync(int id, string sID, object userState) {
            if ((this.antiMalwareRetrieveOperationCompleted == null)) {
                this.antiMalwareRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnantiMalwareRetrieveOperationCompleted);
            }
            this.InvokeAsync("antiMalwareRetrieve", new object[] {
                        id,
                        sID}, this.antiMalwareRetrieveOperationCompleted, userState);
        }
        
        private void OnantiMalwareRetrieveOperationCompleted(object arg) {
            if ((this.antiMalwareRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.antiMalwareRetrieveCompleted(this, new antiMalwareRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("antiMalwareRetrieveByNameReturn")]
        public AntiMalwareTransport antiMalwareRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("antiMalwareRetrieveByName", new object[] {
                        name,
                        sID});
            return ((AntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginantiMalwareRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("antiMalwareRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public AntiMalwareTransport EndantiMalwareRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void antiMalwareRetrieveByNameAsync(string name, string sID) {
            this.antiMalwareRetrieveByNameAsync(name, sID, null);
        }
        
        /// <remarks/>
        public void antiMalwareRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.antiMalwareRetrieveByNameOperationCompleted == null)) {
                this.antiMalwareRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnantiMalwareRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("antiMalwareRetrieveByName", new object[] {
                        name,
                        sID}, this.antiMalwareRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnantiMalwareRetrieveByNameOperationCompleted(object arg) {
            if ((this.antiMalwareRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.antiMalwareRetrieveByNameCompleted(this, new antiMalwareRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("antiMalwareRetrieveAllReturn")]
        public AntiMalwareTransport[] antiMalwareRetrieveAll(string sID) {
            object[] results = this.Invoke("antiMalwareRetrieveAll", new object[] {
                        sID});
            return ((AntiMalwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginantiMalwareRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("antiMalwareRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public AntiMalwareTransport[] EndantiMalwareRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AntiMalwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void antiMalwareRetrieveAllAsync(string sID) {
            this.antiMalwareRetrieveAllAsync(sID, null);
        }
        
        /// <remarks/>
        public void antiMalwareRetrieveAllAsync(string sID, object userState) {
            if ((this.antiMalwareRetrieveAllOperationCompleted == null)) {
                this.antiMalwareRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnantiMalwareRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("antiMalwareRetrieveAll", new object[] {
                        sID}, this.antiMalwareRetrieveAllOperationCompleted, userState);
        }
        
        private void OnantiMalwareRetrieveAllOperationCompleted(object arg) {
            if ((this.antiMalwareRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.antiMalwareRetrieveAllCompleted(this, new antiMalwareRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("antiMalwareEventRetrieveReturn")]
        public AntiMalwareEventListTransport antiMalwareEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            object[] results = this.Invoke("antiMalwareEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID});
            return ((AntiMalwareEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginantiMalwareEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("antiMalwareEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public AntiMalwareEventListTransport EndantiMalwareEventRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((AntiMalwareEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public void antiMalwareEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            this.antiMalwareEventRetrieveAsync(timeFilter, hostFilter, eventIdFilter, sID, null);
        }
        
        /// <remarks/>
        public void antiMalwareEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, object userState) {
            if ((this.antiMalwareEventRetrieveOperationCompleted == null)) {
                this.antiMalwareEventRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnantiMalwareEventRetrieveOperationCompleted);
            }
            this.InvokeAsync("antiMalwareEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, this.antiMalwareEventRetrieveOperationCompleted, userState);
        }
        
        private void OnantiMalwareEventRetrieveOperationCompleted(object arg) {
            if ((this.antiMalwareEventRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.antiMalwareEventRetrieveCompleted(this, new antiMalwareEventRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileAntiMalwareSaveReturn")]
        public SecurityProfileAntiMalwareTransport securityProfileAntiMalwareSave(SecurityProfileAntiMalwareTransport securityProfileAntiMalwareTransport, string sID) {
            object[] results = this.Invoke("securityProfileAntiMalwareSave", new object[] {
                        securityProfileAntiMalwareTransport,
                        sID});
            return ((SecurityProfileAntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityProfileAntiMalwareSave(SecurityProfileAntiMalwareTransport securityProfileAntiMalwareTransport, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileAntiMalwareSave", new object[] {
                        securityProfileAntiMalwareTransport,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SecurityProfileAntiMalwareTransport EndsecurityProfileAntiMalwareSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileAntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void securityProfileAntiMalwareSaveAsync(SecurityProfileAntiMalwareTransport securityProfileAntiMalwareTransport, string sID) {
            this.securityProfileAntiMalwareSaveAsync(securityProfileAntiMalwareTransport, sID, null);
        }
        
        /// <remarks/>
        public void securityProfileAntiMalwareSaveAsync(SecurityProfileAntiMalwareTransport securityProfileAntiMalwareTransport, string sID, object userState) {
            if ((this.securityProfileAntiMalwareSaveOperationCompleted == null)) {
                this.securityProfileAntiMalwareSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileAntiMalwareSaveOperationCompleted);
            }
            this.InvokeAsync("securityProfileAntiMalwareSave", new object[] {
                        securityProfileAntiMalwareTransport,
                        sID}, this.securityProfileAntiMalwareSaveOperationCompleted, userState);
        }
        
        private void OnsecurityProfileAntiMalwareSaveOperationCompleted(object arg) {
            if ((this.securityProfileAntiMalwareSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileAntiMalwareSaveCompleted(this, new securityProfileAntiMalwareSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileAntiMalwareRetrieveReturn")]
        public SecurityProfileAntiMalwareTransport securityProfileAntiMalwareRetrieve(int id, string sID) {
            object[] results = this.Invoke("securityProfileAntiMalwareRetrieve", new object[] {
                        id,
                        sID});
            return ((SecurityProfileAntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityProfileAntiMalwareRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileAntiMalwareRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SecurityProfileAntiMalwareTransport EndsecurityProfileAntiMalwareRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileAntiMalwareTransport)(results[0]));
        }
        
        /// <remarks/>
        public void securityProfileAntiMalwareRetrieveAsync(int id, string sID) {
            this.securityProfileAntiMalwareRetrieveAsync(id, sID, null);
        }
        
        /// <remarks/>
        public void securityProfileAntiMalwareRetrieveAsync(int id, string sID, object userState) {
            if ((this.securityProfileAntiMalwareRetrieveOperationCompleted == null)) {
                this.securityProfileAntiMalwareRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileAntiMalwareRetrieveOperationCompleted);
            }
            this.InvokeAsync("securityProfileAntiMalwareRetrieve", new object[] {
                        id,
                        sID}, this.securityProfileAntiMalwareRetrieveOperationCompleted, userState);
        }
        

        private void OnsecurityProfileAntiMalwareRetrieveOperationCompleted(object arg) {
            if ((this.securityProfileAntiMalwareRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileAntiMalwareRetrieveCompleted(this, new securityProfileAntiMalwareRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileAntiMalwareRetrieveAllReturn")]
        public SecurityProfileAntiMalwareTransport[] securityProfileAntiMalwareRetrieveAll(string sID) {
            object[] results = this.Invoke("securityProfileAntiMalwareRetrieveAll", new object[] {
                        sID});
            return ((SecurityProfileAntiMalwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityProfileAntiMalwareRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileAntiMalwareRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SecurityProfileAntiMalwareTransport[] EndsecurityProfileAntiMalwareRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileAntiMalwareTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void securityProfileAntiMalwareRetrieveAllAsync(string sID) {
            this.securityProfileAntiMalwareRetrieveAllAsync(sID, null);
        }
        
        /// <remarks/>
        public void securityProfileAntiMalwareRetrieveAllAsync(string sID, object userState) {
            if ((this.securityProfileAntiMalwareRetrieveAllOperationCompleted == null)) {
                this.securityProfileAntiMalwareRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileAntiMalwareRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("securityProfileAntiMalwareRetrieveAll", new object[] {
                        sID}, this.securityProfileAntiMalwareRetrieveAllOperationCompleted, userState);
        }
        
        private void OnsecurityProfileAntiMalwareRetrieveAllOperationCompleted(object arg) {
            if ((this.securityProfileAntiMalwareRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileAntiMalwareRetrieveAllCompleted(this, new securityProfileAntiMalwareRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("updateComponentFromAUReturn")]
        public bool updateComponentFromAU(int type, int id, bool applyDSRU, string sID) {
            object[] results = this.Invoke("updateComponentFromAU", new object[] {
                        type,
                        id,
                        applyDSRU,
                        sID});
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginupdateComponentFromAU(int type, int id, bool applyDSRU, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("updateComponentFromAU", new object[] {
                        type,
                        id,
                        applyDSRU,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public bool EndupdateComponentFromAU(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        /// <remarks/>
        public void updateComponentFromAUAsync(int type, int id, bool applyDSRU, string sID) {
            this.updateComponentFromAUAsync(type, id, applyDSRU, sID, null);
        }
        
        /// <remarks/>
        public void updateComponentFromAUAsync(int type, int id, bool applyDSRU, string sID, object userState) {
            if ((this.updateComponentFromAUOperationCompleted == null)) {
                this.updateComponentFromAUOperationCompleted = new System.Threading.SendOrPostCallback(this.OnupdateComponentFromAUOperationCompleted);
            }
            this.InvokeAsync("updateComponentFromAU", new object[] {
                        type,
                        id,
                        applyDSRU,
                        sID}, this.updateComponentFromAUOperationCompleted, userState);
        }
        
        private void OnupdateComponentFromAUOperationCompleted(object arg) {
            if ((this.updateComponentFromAUCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.updateComponentFromAUCompleted(this, new updateComponentFromAUCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
}
