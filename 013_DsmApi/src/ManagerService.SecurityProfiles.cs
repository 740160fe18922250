namespace DsmApi {
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        private void OnscheduleDeleteOperationCompleted(object arg) {
            if ((this.scheduleDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scheduleDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scheduleSaveReturn")]
        public ScheduleTransport scheduleSave(ScheduleTransport s, string sID) {
            object[] results = this.Invoke("scheduleSave", new object[] {
                        s,
                        sID});
            return ((ScheduleTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginscheduleSave(ScheduleTransport s, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scheduleSave", new object[] {
                        s,
                        sID}, callback, asyncState);
        }
        
        public ScheduleTransport EndscheduleSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScheduleTransport)(results[0]));
        }
        
        public void scheduleSaveAsync(ScheduleTransport s, string sID) {
            this.scheduleSaveAsync(s, sID, null);
        }
        
        public void scheduleSaveAsync(ScheduleTransport s, string sID, object userState) {
            if ((this.scheduleSaveOperationCompleted == null)) {
                this.scheduleSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscheduleSaveOperationCompleted);
            }
            this.InvokeAsync("scheduleSave", new object[] {
                        s,
                        sID}, this.scheduleSaveOperationCompleted, userState);
        }
        
        private void OnscheduleSaveOperationCompleted(object arg) {
            if ((this.scheduleSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scheduleSaveCompleted(this, new scheduleSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scheduleRetrieveReturn")]
        public ScheduleTransport scheduleRetrieve(int id, string sID) {
            object[] results = this.Invoke("scheduleRetrieve", new object[] {
                        id,
                        sID});
            return ((ScheduleTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginscheduleRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scheduleRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        public ScheduleTransport EndscheduleRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScheduleTransport)(results[0]));
        }
        
        public void scheduleRetrieveAsync(int id, string sID) {
            this.scheduleRetrieveAsync(id, sID, null);
        }
        
        public void scheduleRetrieveAsync(int id, string sID, object userState) {
            if ((this.scheduleRetrieveOperationCompleted == null)) {
                this.scheduleRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscheduleRetrieveOperationCompleted);
            }
            this.InvokeAsync("scheduleRetrieve", new object[] {
                        id,
                        sID}, this.scheduleRetrieveOperationCompleted, userState);
        }
        
        private void OnscheduleRetrieveOperationCompleted(object arg) {
            if ((this.scheduleRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scheduleRetrieveCompleted(this, new scheduleRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scheduleRetrieveByNameReturn")]
        public ScheduleTransport scheduleRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("scheduleRetrieveByName", new object[] {
                        name,
                        sID});
            return ((ScheduleTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginscheduleRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scheduleRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        public ScheduleTransport EndscheduleRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScheduleTransport)(results[0]));
        }
        
        public void scheduleRetrieveByNameAsync(string name, string sID) {
            this.scheduleRetrieveByNameAsync(name, sID, null);
        }
        
        public void scheduleRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.scheduleRetrieveByNameOperationCompleted == null)) {
                this.scheduleRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscheduleRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("scheduleRetrieveByName", new object[] {
                        name,
                        sID}, this.scheduleRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnscheduleRetrieveByNameOperationCompleted(object arg) {
            if ((this.scheduleRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scheduleRetrieveByNameCompleted(this, new scheduleRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scheduleRetrieveAllReturn")]
        public ScheduleTransport[] scheduleRetrieveAll(string sID) {
            object[] results = this.Invoke("scheduleRetrieveAll", new object[] {
                        sID});
            return ((ScheduleTransport[])(results[0]));
        }
        
        public System.IAsyncResult BeginscheduleRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scheduleRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        public ScheduleTransport[] EndscheduleRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScheduleTransport[])(results[0]));
        }
        
        public void scheduleRetrieveAllAsync(string sID) {
            this.scheduleRetrieveAllAsync(sID, null);
        }
        
        public void scheduleRetrieveAllAsync(string sID, object userState) {
            if ((this.scheduleRetrieveAllOperationCompleted == null)) {
                this.scheduleRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscheduleRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("scheduleRetrieveAll", new object[] {
                        sID}, this.scheduleRetrieveAllOperationCompleted, userState);
        }
        
        private void OnscheduleRetrieveAllOperationCompleted(object arg) {
            if ((this.scheduleRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scheduleRetrieveAllCompleted(this, new scheduleRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void statefulConfigurationDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            this.Invoke("statefulConfigurationDelete", new object[] {
                        ids,
                        sID});
        }
        
        public System.IAsyncResult BeginstatefulConfigurationDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("statefulConfigurationDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        public void EndstatefulConfigurationDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void statefulConfigurationDeleteAsync(int[] ids, string sID) {
            this.statefulConfigurationDeleteAsync(ids, sID, null);
        }
        
        public void statefulConfigurationDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.statefulConfigurationDeleteOperationCompleted == null)) {
                this.statefulConfigurationDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstatefulConfigurationDeleteOperationCompleted);
            }
            this.InvokeAsync("statefulConfigurationDelete", new object[] {
                        ids,
                        sID}, this.statefulConfigurationDeleteOperationCompleted, userState);
        }
        
        private void OnstatefulConfigurationDeleteOperationCompleted(object arg) {
            if ((this.statefulConfigurationDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.statefulConfigurationDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("statefulConfigurationSaveReturn")]
        public StatefulConfigurationTransport statefulConfigurationSave(StatefulConfigurationTransport s, string sID) {
            object[] results = this.Invoke("statefulConfigurationSave", new object[] {
                        s,
                        sID});
            return ((StatefulConfigurationTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginstatefulConfigurationSave(StatefulConfigurationTransport s, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("statefulConfigurationSave", new object[] {
                        s,
                        sID}, callback, asyncState);
        }
        
        public StatefulConfigurationTransport EndstatefulConfigurationSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((StatefulConfigurationTransport)(results[0]));
        }
        
        public void statefulConfigurationSaveAsync(StatefulConfigurationTransport s, string sID) {
            this.statefulConfigurationSaveAsync(s, sID, null);
        }
        
        public void statefulConfigurationSaveAsync(StatefulConfigurationTransport s, string sID, object userState) {
            if ((this.statefulConfigurationSaveOperationCompleted == null)) {
                this.statefulConfigurationSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstatefulConfigurationSaveOperationCompleted);
            }
            this.InvokeAsync("statefulConfigurationSave", new object[] {
                        s,
                        sID}, this.statefulConfigurationSaveOperationCompleted, userState);
        }
        
        private void OnstatefulConfigurationSaveOperationCompleted(object arg) {
            if ((this.statefulConfigurationSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.statefulConfigurationSaveCompleted(this, new statefulConfigurationSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("statefulConfigurationRetrieveReturn")]
        public StatefulConfigurationTransport statefulConfigurationRetrieve(int id, string sID) {
            object[] results = this.Invoke("statefulConfigurationRetrieve", new object[] {
                        id,
                        sID});
            return ((StatefulConfigurationTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginstatefulConfigurationRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("statefulConfigurationRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        public StatefulConfigurationTransport EndstatefulConfigurationRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((StatefulConfigurationTransport)(results[0]));
        }
        
        public void statefulConfigurationRetrieveAsync(int id, string sID) {
            this.statefulConfigurationRetrieveAsync(id, sID, null);
        }
        
        public void statefulConfigurationRetrieveAsync(int id, string sID, object userState) {
            if ((this.statefulConfigurationRetrieveOperationCompleted == null)) {
                this.statefulConfigurationRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstatefulConfigurationRetrieveOperationCompleted);
            }
            this.InvokeAsync("statefulConfigurationRetrieve", new object[] {
                        id,
                        sID}, this.statefulConfigurationRetrieveOperationCompleted, userState);
        }
        
        private void OnstatefulConfigurationRetrieveOperationCompleted(object arg) {
            if ((this.statefulConfigurationRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.statefulConfigurationRetrieveCompleted(this, new statefulConfigurationRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("statefulConfigurationRetrieveByNameReturn")]
        public StatefulConfigurationTransport statefulConfigurationRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("statefulConfigurationRetrieveByName", new object[] {
                        name,
                        sID});
            return ((StatefulConfigurationTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginstatefulConfigurationRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("statefulConfigurationRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        public StatefulConfigurationTransport EndstatefulConfigurationRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((StatefulConfigurationTransport)(results[0]));
        }
        
        public void statefulConfigurationRetrieveByNameAsync(string name, string sID) {
            this.statefulConfigurationRetrieveByNameAsync(name, sID, null);
        }
        
        public void statefulConfigurationRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.statefulConfigurationRetrieveByNameOperationCompleted == null)) {
                this.statefulConfigurationRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstatefulConfigurationRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("statefulConfigurationRetrieveByName", new object[] {
                        name,
                        sID}, this.statefulConfigurationRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnstatefulConfigurationRetrieveByNameOperationCompleted(object arg) {
            if ((this.statefulConfigurationRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.statefulConfigurationRetrieveByNameCompleted(this, new statefulConfigurationRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("statefulConfigurationRetrieveAllReturn")]
        public StatefulConfigurationTransport[] statefulConfigurationRetrieveAll(string sID) {
            object[] results = this.Invoke("statefulConfigurationRetrieveAll", new object[] {
                        sID});
            return ((StatefulConfigurationTransport[])(results[0]));
        }
        
        public System.IAsyncResult BeginstatefulConfigurationRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("statefulConfigurationRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        public StatefulConfigurationTransport[] EndstatefulConfigurationRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((StatefulConfigurationTransport[])(results[0]));
        }
        
        public void statefulConfigurationRetrieveAllAsync(string sID) {
            this.statefulConfigurationRetrieveAllAsync(sID, null);
        }
        
        public void statefulConfigurationRetrieveAllAsync(string sID, object userState) {
            if ((this.statefulConfigurationRetrieveAllOperationCompleted == null)) {
                this.statefulConfigurationRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnstatefulConfigurationRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("statefulConfigurationRetrieveAll", new object[] {
                        sID}, this.statefulConfigurationRetrieveAllOperationCompleted, userState);
        }
        
        private void OnstatefulConfigurationRetrieveAllOperationCompleted(object arg) {
            if ((this.statefulConfigurationRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.statefulConfigurationRetrieveAllCompleted(this, new statefulConfigurationRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void securityProfileDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            this.Invoke("securityProfileDelete", new object[] {
                        ids,
                        sID});
        }
        
        public System.IAsyncResult BeginsecurityProfileDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        public void EndsecurityProfileDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void securityProfileDeleteAsync(int[] ids, string sID) {
            this.securityProfileDeleteAsync(ids, sID, null);
        }
        
        public void securityProfileDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.securityProfileDeleteOperationCompleted == null)) {
                this.securityProfileDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileDeleteOperationCompleted);
            }
            this.InvokeAsync("securityProfileDelete", new object[] {
                        ids,
                        sID}, this.securityProfileDeleteOperationCompleted, userState);
        }
        
        private void OnsecurityProfileDeleteOperationCompleted(object arg) {
            if ((this.securityProfileDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileSaveReturn")]
        public SecurityProfileTransport securityProfileSave(SecurityProfileTransport sp, string sID) {
            object[] results = this.Invoke("securityProfileSave", new object[] {
                        sp,
                        sID});
            return ((SecurityProfileTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginsecurityProfileSave(SecurityProfileTransport sp, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileSave", new object[] {
                        sp,
                        sID}, callback, asyncState);
        }
        
        public SecurityProfileTransport EndsecurityProfileSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileTransport)(results[0]));
        }
        
        public void securityProfileSaveAsync(SecurityProfileTransport sp, string sID) {
            this.securityProfileSaveAsync(sp, sID, null);
        }
        
        public void securityProfileSaveAsync(SecurityProfileTransport sp, string sID, object userState) {
            if ((this.securityProfileSaveOperationCompleted == null)) {
                this.securityProfileSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileSaveOperationCompleted);
            }
            this.InvokeAsync("securityProfileSave", new object[] {
                        sp,
                        sID}, this.securityProfileSaveOperationCompleted, userState);
        }
        
        private void OnsecurityProfileSaveOperationCompleted(object arg) {
            if ((this.securityProfileSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileSaveCompleted(this, new securityProfileSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileRetrieveReturn")]
        public SecurityProfileTransport securityProfileRetrieve(int id, string sID) {
            object[] results = this.Invoke("securityProfileRetrieve", new object[] {
                        id,
                        sID});
            return ((SecurityProfileTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginsecurityProfileRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        public SecurityProfileTransport EndsecurityProfileRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileTransport)(results[0]));
        }
        
        public void securityProfileRetrieveAsync(int id, string sID) {
            this.securityProfileRetrieveAsync(id, sID, null);
        }
        
        public void securityProfileRetrieveAsync(int id, string sID, object userState) {
            if ((this.securityProfileRetrieveOperationCompleted == null)) {
                this.securityProfileRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileRetrieveOperationCompleted);
            }
            this.InvokeAsync("securityProfileRetrieve", new object[] {
                        id,
                        sID}, this.securityProfileRetrieveOperationCompleted, userState);
        }
        
        private void OnsecurityProfileRetrieveOperationCompleted(object arg) {
            if ((this.securityProfileRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileRetrieveCompleted(this, new securityProfileRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileRetrieveByNameReturn")]
        public SecurityProfileTransport securityProfileRetrieveByName(string name, string sID) {
            object[] results = this.Invoke("securityProfileRetrieveByName", new object[] {
                        name,
                        sID});
            return ((SecurityProfileTransport)(results[0]));
        }
        
        public System.IAsyncResult BeginsecurityProfileRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        public SecurityProfileTransport EndsecurityProfileRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileTransport)(results[0]));
        }
        
        public void securityProfileRetrieveByNameAsync(string name, string sID) {
            this.securityProfileRetrieveByNameAsync(name, sID, null);
        }
        
        public void securityProfileRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.securityProfileRetrieveByNameOperationCompleted == null)) {
                this.securityProfileRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("securityProfileRetrieveByName", new object[] {
                        name,
                        sID}, this.securityProfileRetrieveByNameOperationCompleted, userState);
        }
        
        private void OnsecurityProfileRetrieveByNameOperationCompleted(object arg) {
            if ((this.securityProfileRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileRetrieveByNameCompleted(this, new securityProfileRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityProfileRetrieveAllReturn")]
        public SecurityProfileTransport[] securityProfileRetrieveAll(string sID) {
            object[] results = this.Invoke("securityProfileRetrieveAll", new object[] {
                        sID});
            return ((SecurityProfileTransport[])(results[0]));
        }
        
        public System.IAsyncResult BeginsecurityProfileRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("securityProfileRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        public SecurityProfileTransport[] EndsecurityProfileRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((SecurityProfileTransport[])(results[0]));
        }
        
        public void securityProfileRetrieveAllAsync(string sID) {
            this.securityProfileRetrieveAllAsync(sID, null);
        }
        
        public void securityProfileRetrieveAllAsync(string sID, object userState) {
            if ((this.securityProfileRetrieveAllOperationCompleted == null)) {
                this.securityProfileRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("securityProfileRetrieveAll", new object[] {
                        sID}, this.securityProfileRetrieveAllOperationCompleted, userState);
        }
    }
}
