/*
 * Client-side SOAP proxy calls for one part of the Manager service: assigning and clearing
 * security profiles on hosts, host updates and settings, API version and server time, event
 * retrieval, and storing a security update. Each operation has the same three paths. A blocking
 * method hands its operation name and an ordered argument array to the base class's Invoke and
 * casts the first result. A Begin/End pair does the same through BeginInvoke and EndInvoke. An
 * Async overload starts InvokeAsync with a per-operation SendOrPostCallback field created on first
 * use, and that callback's handler turns the base-class completion args into the matching
 * Completed event. The operation name string and the argument order must match the attributed
 * synchronous method, because the base class reads the SOAP and XML mapping from that method.
 */
namespace DsmApi {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Runs when an InvokeAsync call for securityProfileRetrieveAll finishes. The base class
        /// passes its InvokeCompletedEventArgs typed as object, so the cast is needed before
        /// anything can be read. With no subscriber, this handler delivers the outcome, including
        /// any error, nowhere.
        /// </summary>
        private void OnsecurityProfileRetrieveAllOperationCompleted(object arg) {
            if ((this.securityProfileRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results is passed whole to the typed args class, which is where the returned
                // value is read from. Error, Cancelled and UserState are forwarded unchanged so
                // the subscriber can match this completion to the call that started it.
                this.securityProfileRetrieveAllCompleted(this, new securityProfileRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void securityProfileAssignToHost(int securityProfileID, [System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
            // Invoke finds this method's SOAP metadata by the name string, so the string must stay
            // equal to the method name. The array order must match the parameter list: profile ID,
            // host IDs, then sID. The returned array is ignored because the operation is void, but
            // a SOAP fault from the server is still thrown from here as an exception.
            this.Invoke("securityProfileAssignToHost", new object[] {
                        securityProfileID,
                        hostIDs,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityProfileAssignToHost(int securityProfileID, int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
            // Starts the same request without blocking and returns the IAsyncResult that
            // EndsecurityProfileAssignToHost needs. The callback runs when the response arrives,
            // and asyncState comes back to it as IAsyncResult.AsyncState.
            return this.BeginInvoke("securityProfileAssignToHost", new object[] {
                        securityProfileID,
                        hostIDs,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndsecurityProfileAssignToHost(System.IAsyncResult asyncResult) {
            // Blocks until the call started by the matching Begin method completes and rethrows
            // any failure from it. The IAsyncResult passed in must be the one that Begin returned.
            // Nothing is read from the results because the operation returns no value.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void securityProfileAssignToHostAsync(int securityProfileID, int[] hostIDs, string sID) {
            // Passes null as userState, so this completion cannot be told apart from other
            // concurrent calls by its state object.
            this.securityProfileAssignToHostAsync(securityProfileID, hostIDs, sID, null);
        }
        
        /// <remarks/>
        public void securityProfileAssignToHostAsync(int securityProfileID, int[] hostIDs, string sID, object userState) {
            // The completion delegate is created on first use and kept in a field, so later calls
            // on this instance reuse one delegate instead of allocating a new one each time.
            if ((this.securityProfileAssignToHostOperationCompleted == null)) {
                this.securityProfileAssignToHostOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsecurityProfileAssignToHostOperationCompleted);
            }
            // InvokeAsync returns at once. When the reply arrives, the base class posts the
            // callback through the synchronization context current at this call, so a caller on a
            // UI thread gets the Completed event back on that thread. userState is also the value
            // that CancelAsync takes to pick which pending call to cancel.
            this.InvokeAsync("securityProfileAssignToHost", new object[] {
                        securityProfileID,
                        hostIDs,
                        sID}, this.securityProfileAssignToHostOperationCompleted, userState);
        }
        
        /// <summary>
        /// The operation is void, so the event carries a plain AsyncCompletedEventArgs with no
        /// result. A failed call does not throw on this path; it arrives here in Error, so
        /// subscribers should check Error and Cancelled.
        /// </summary>
        private void OnsecurityProfileAssignToHostOperationCompleted(object arg) {
            if ((this.securityProfileAssignToHostCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.securityProfileAssignToHostCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostUpdateNow([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
            // Sends the host ID array and sID as the hostUpdateNow operation.
            // XmlElement("hostIDs") on the parameter writes the array as repeated hostIDs elements
            // with no wrapping element: {3, 7} becomes two sibling hostIDs elements holding 3 and
            // 7.
            this.Invoke("hostUpdateNow", new object[] {
                        hostIDs,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostUpdateNow(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
            // The argument array mirrors the synchronous method's parameter order. Swapping
            // hostIDs and sID would fail when the base class serializes the values against that
            // method's signature.
            return this.BeginInvoke("hostUpdateNow", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostUpdateNow(System.IAsyncResult asyncResult) {
            // Completes the call begun by BeginhostUpdateNow and rethrows its failure. The results
            // are not read because hostUpdateNow returns nothing.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostUpdateNowAsync(int[] hostIDs, string sID) {
            // Same as the overload below with a null userState.
            this.hostUpdateNowAsync(hostIDs, sID, null);
        }
        
        /// <remarks/>
        public void hostUpdateNowAsync(int[] hostIDs, string sID, object userState) {
            // Uses the same create-on-first-use pattern as the other Async methods. This field
            // belongs to hostUpdateNow alone, so its handler raises only hostUpdateNowCompleted.
            if ((this.hostUpdateNowOperationCompleted == null)) {
                this.hostUpdateNowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostUpdateNowOperationCompleted);
            }
            this.InvokeAsync("hostUpdateNow", new object[] {
                        hostIDs,
                        sID}, this.hostUpdateNowOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises hostUpdateNowCompleted with the error, cancel flag and user state. Results is not
        /// used because the operation returns nothing.
        /// </summary>
        private void OnhostUpdateNowOperationCompleted(object arg) {
            if ((this.hostUpdateNowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostUpdateNowCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostSettingSet(int hostID, [System.Xml.Serialization.XmlElementAttribute("editableSettings")] EditableSettingTransport[] editableSettings, string sID) {
            // Sends one host ID with an array of EditableSettingTransport items, each written as
            // its own editableSettings element. The elements appear in the request in array order.
            this.Invoke("hostSettingSet", new object[] {
                        hostID,
                        editableSettings,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostSettingSet(int hostID, EditableSettingTransport[] editableSettings, string sID, System.AsyncCallback callback, object asyncState) {
            // Asynchronous start of hostSettingSet. The same three values go in the same order,
            // and the IAsyncResult returned must be handed to EndhostSettingSet.
            return this.BeginInvoke("hostSettingSet", new object[] {
                        hostID,
                        editableSettings,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostSettingSet(System.IAsyncResult asyncResult) {
            // Waits for hostSettingSet to finish and surfaces any failure from it as an exception.
            // No result is read.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostSettingSetAsync(int hostID, EditableSettingTransport[] editableSettings, string sID) {
            // Delegates with a null userState.
            this.hostSettingSetAsync(hostID, editableSettings, sID, null);
        }
        
        /// <remarks/>
        public void hostSettingSetAsync(int hostID, EditableSettingTransport[] editableSettings, string sID, object userState) {
            // The hostSettingSet completion delegate is made once per proxy instance and reused by
            // every later hostSettingSetAsync call.
            if ((this.hostSettingSetOperationCompleted == null)) {
                this.hostSettingSetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostSettingSetOperationCompleted);
            }
            // The call is queued with this operation's own callback. The hostID, editableSettings
            // and sID values travel in the same positions as in the blocking call.
            this.InvokeAsync("hostSettingSet", new object[] {
                        hostID,
                        editableSettings,
                        sID}, this.hostSettingSetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Forwards only the error, cancel flag and user state, since hostSettingSet has no return
        /// value to expose.
        /// </summary>
        private void OnhostSettingSetOperationCompleted(object arg) {
            if ((this.hostSettingSetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostSettingSetCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostSettingClear(int hostID, [System.Xml.Serialization.XmlElementAttribute("keys")] EnumEditableSettingKey[] keys, string sID) {
            // Sends hostSettingClear with the keys as EnumEditableSettingKey values. XmlSerializer
            // writes each enum value as text from its enum mapping rather than as a number, each
            // inside its own keys element.
            this.Invoke("hostSettingClear", new object[] {
                        hostID,
                        keys,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostSettingClear(int hostID, EnumEditableSettingKey[] keys, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of hostSettingClear. The argument order is the same as the
            // blocking method's: hostID, keys, sID.
            return this.BeginInvoke("hostSettingClear", new object[] {
                        hostID,
                        keys,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostSettingClear(System.IAsyncResult asyncResult) {
            // Ends hostSettingClear. Any fault or transport error raised during the call comes out
            // of this call.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostSettingClearAsync(int hostID, EnumEditableSettingKey[] keys, string sID) {
            // Null userState overload.
            this.hostSettingClearAsync(hostID, keys, sID, null);
        }
        
        /// <remarks/>
        public void hostSettingClearAsync(int hostID, EnumEditableSettingKey[] keys, string sID, object userState) {
            // Creates the hostSettingClear completion delegate on the first call only.
            if ((this.hostSettingClearOperationCompleted == null)) {
                this.hostSettingClearOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostSettingClearOperationCompleted);
            }
            // Starts hostSettingClear in the background. The reply is reported through
            // OnhostSettingClearOperationCompleted.
            this.InvokeAsync("hostSettingClear", new object[] {
                        hostID,
                        keys,
                        sID}, this.hostSettingClearOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises hostSettingClearCompleted with no result, because the operation is void.
        /// </summary>
        private void OnhostSettingClearOperationCompleted(object arg) {
            if ((this.hostSettingClearCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostSettingClearCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("hostSettingGetReturn")]
        public EditableSettingStoredTransport[] hostSettingGet(int hostID, [System.Xml.Serialization.XmlElementAttribute("keys")] EnumEditableSettingKey[] keys, string sID) {
            // Unlike the void calls, this one reads the reply. Invoke returns the deserialized
            // response values, and the return value mapped from hostSettingGetReturn sits at index
            // 0.
            object[] results = this.Invoke("hostSettingGet", new object[] {
                        hostID,
                        keys,
                        sID});
            // A direct cast, so a first value that is not an EditableSettingStoredTransport array
            // throws InvalidCastException here instead of returning.
            return ((EditableSettingStoredTransport[])(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostSettingGet(int hostID, EnumEditableSettingKey[] keys, string sID, System.AsyncCallback callback, object asyncState) {
            // Starts hostSettingGet without blocking. The settings array is obtained later from
            // EndhostSettingGet.
            return this.BeginInvoke("hostSettingGet", new object[] {
                        hostID,
                        keys,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public EditableSettingStoredTransport[] EndhostSettingGet(System.IAsyncResult asyncResult) {
            // EndInvoke yields the same results array as the blocking path. It rethrows any error
            // from the call before a result is read.
            object[] results = this.EndInvoke(asyncResult);
            // As in the blocking method, the stored settings are the first result, cast to the
            // array type.
            return ((EditableSettingStoredTransport[])(results[0]));
        }
        
        /// <remarks/>
        public void hostSettingGetAsync(int hostID, EnumEditableSettingKey[] keys, string sID) {
            // Null userState overload.
            this.hostSettingGetAsync(hostID, keys, sID, null);
        }
        
        /// <remarks/>
        public void hostSettingGetAsync(int hostID, EnumEditableSettingKey[] keys, string sID, object userState) {
            // Creates the hostSettingGet completion delegate once and reuses it for later calls.
            if ((this.hostSettingGetOperationCompleted == null)) {
                this.hostSettingGetOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostSettingGetOperationCompleted);
            }
            // The array returned by the server reaches the subscriber through the Completed event
            // args instead of a return value.
            this.InvokeAsync("hostSettingGet", new object[] {
                        hostID,
                        keys,
                        sID}, this.hostSettingGetOperationCompleted, userState);
        }
        
        /// <summary>
        /// Unlike the void handlers, this one needs the raw Results array so the typed args can
        /// expose the settings.
        /// </summary>
        private void OnhostSettingGetOperationCompleted(object arg) {
            if ((this.hostSettingGetCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed hostSettingGetCompletedEventArgs is built from the passed Results,
                // which is where a subscriber reads the returned settings.
                this.hostSettingGetCompleted(this, new hostSettingGetCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("getApiVersionReturn")]
        public int getApiVersion() {
            // The operation takes no arguments, so an empty array is sent. In the wrapped style
            // the request still contains a getApiVersion element in the urn:Manager namespace.
            object[] results = this.Invoke("getApiVersion", new object[0]);
            // Unboxes the first result to int. The value comes from the getApiVersionReturn
            // element of the response.
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetApiVersion(System.AsyncCallback callback, object asyncState) {
            // Non-blocking version with no operation arguments. Only the callback and state are
            // supplied.
            return this.BeginInvoke("getApiVersion", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public int EndgetApiVersion(System.IAsyncResult asyncResult) {
            // Completes the call, then unboxes index 0 to int, the same way the blocking method
            // does.
            object[] results = this.EndInvoke(asyncResult);
            return ((int)(results[0]));
        }
        
        /// <remarks/>
        public void getApiVersionAsync() {
            // Null userState overload.
            this.getApiVersionAsync(null);
        }
        
        /// <remarks/>
        public void getApiVersionAsync(object userState) {
            // Creates the getApiVersion completion delegate on the first Async call.
            if ((this.getApiVersionOperationCompleted == null)) {
                this.getApiVersionOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetApiVersionOperationCompleted);
            }
            // An empty argument array is again passed because the operation takes no parameters.
            this.InvokeAsync("getApiVersion", new object[0], this.getApiVersionOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises getApiVersionCompleted with typed args built from Results, so subscribers can
        /// read the version number.
        /// </summary>
        private void OngetApiVersionOperationCompleted(object arg) {
            if ((this.getApiVersionCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getApiVersionCompleted(this, new getApiVersionCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("getManagerTimeReturn")]
        public System.DateTime getManagerTime() {
            // No arguments. The reply's getManagerTimeReturn element carries the value.
            object[] results = this.Invoke("getManagerTime", new object[0]);
            // Unboxes to DateTime. XmlSerializer reads the value from the xs:dateTime text in the
            // reply.
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BegingetManagerTime(System.AsyncCallback callback, object asyncState) {
            // Non-blocking start. The time value is read in EndgetManagerTime.
            return this.BeginInvoke("getManagerTime", new object[0], callback, asyncState);
        }
        
        /// <remarks/>
        public System.DateTime EndgetManagerTime(System.IAsyncResult asyncResult) {
            // Completes the call and unboxes index 0 as DateTime. Errors from the call are
            // rethrown before the cast.
            object[] results = this.EndInvoke(asyncResult);
            return ((System.DateTime)(results[0]));
        }
        
        /// <remarks/>
        public void getManagerTimeAsync() {
            // Null userState overload.
            this.getManagerTimeAsync(null);
        }
        
        /// <remarks/>
        public void getManagerTimeAsync(object userState) {
            // Creates the getManagerTime completion delegate once per instance.
            if ((this.getManagerTimeOperationCompleted == null)) {
                this.getManagerTimeOperationCompleted = new System.Threading.SendOrPostCallback(this.OngetManagerTimeOperationCompleted);
            }
            // Starts getManagerTime with its own completion callback.
            this.InvokeAsync("getManagerTime", new object[0], this.getManagerTimeOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps Results in getManagerTimeCompletedEventArgs so subscribers can read the manager's
        /// time.
        /// </summary>
        private void OngetManagerTimeOperationCompleted(object arg) {
            if ((this.getManagerTimeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.getManagerTimeCompleted(this, new getManagerTimeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("DPIEventRetrieveReturn")]
        public DPIEventListTransport DPIEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            // Sends three filter objects and sID. In the wrapped style each is written as a child
            // element named after its parameter, in the order timeFilter, hostFilter,
            // eventIdFilter, sID.
            object[] results = this.Invoke("DPIEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID});
            // The whole event list arrives as one DPIEventListTransport, cast from the first
            // result.
            return ((DPIEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginDPIEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start. The four arguments keep the same order as in DPIEventRetrieve.
            return this.BeginInvoke("DPIEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public DPIEventListTransport EndDPIEventRetrieve(System.IAsyncResult asyncResult) {
            // Completes the call and casts index 0 to the list type.
            object[] results = this.EndInvoke(asyncResult);
            return ((DPIEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public void DPIEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            // Null userState overload.
            this.DPIEventRetrieveAsync(timeFilter, hostFilter, eventIdFilter, sID, null);
        }
        
        /// <remarks/>
        public void DPIEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, object userState) {
            // Creates the DPIEventRetrieve completion delegate once per instance.
            if ((this.DPIEventRetrieveOperationCompleted == null)) {
                this.DPIEventRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDPIEventRetrieveOperationCompleted);
            }
            // The filters and sID go in the same order as in the blocking method, with this
            // operation's callback.
            this.InvokeAsync("DPIEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, this.DPIEventRetrieveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises DPIEventRetrieveCompleted with typed args that carry the Results array holding
        /// the event list.
        /// </summary>
        private void OnDPIEventRetrieveOperationCompleted(object arg) {
            if ((this.DPIEventRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.DPIEventRetrieveCompleted(this, new DPIEventRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("firewallEventRetrieveReturn")]
        public FirewallEventListTransport firewallEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            // Same request shape as DPIEventRetrieve, but it targets firewallEventRetrieve and the
            // result is cast to FirewallEventListTransport. The two calls take the same filter
            // types, so one set of filter objects can be passed to both.
            object[] results = this.Invoke("firewallEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID});
            // Casts the first result to FirewallEventListTransport.
            return ((FirewallEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginfirewallEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of firewallEventRetrieve with the same four arguments.
            return this.BeginInvoke("firewallEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public FirewallEventListTransport EndfirewallEventRetrieve(System.IAsyncResult asyncResult) {
            // Completes the call, rethrowing its error, and casts index 0.
            object[] results = this.EndInvoke(asyncResult);
            return ((FirewallEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public void firewallEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            // Null userState overload.
            this.firewallEventRetrieveAsync(timeFilter, hostFilter, eventIdFilter, sID, null);
        }
        
        /// <remarks/>
        public void firewallEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, object userState) {
            // Creates the firewallEventRetrieve completion delegate on first use.
            if ((this.firewallEventRetrieveOperationCompleted == null)) {
                this.firewallEventRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnfirewallEventRetrieveOperationCompleted);
            }
            // Queues firewallEventRetrieve with the filters and sID in signature order.
            this.InvokeAsync("firewallEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, this.firewallEventRetrieveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Passes Results to firewallEventRetrieveCompletedEventArgs, from which the subscriber
        /// reads the list.
        /// </summary>
        private void OnfirewallEventRetrieveOperationCompleted(object arg) {
            if ((this.firewallEventRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.firewallEventRetrieveCompleted(this, new firewallEventRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("systemEventRetrieveReturn")]
        public SystemEventListTransport systemEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, bool includeNonHostEvents, string sID) {
            // Adds includeNonHostEvents as the fourth argument, between eventIdFilter and sID in
            // both the array and the signature. The bool is written as xs:boolean text, true or
            // false.
            object[] results = this.Invoke("systemEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        includeNonHostEvents,
                        sID});
            // Casts the first result to SystemEventListTransport.
            return ((SystemEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsystemEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, bool includeNonHostEvents, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start. It has five operation arguments, in the same order as the
            // blocking method.
            return this.BeginInvoke("systemEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        includeNonHostEvents,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public SystemEventListTransport EndsystemEventRetrieve(System.IAsyncResult asyncResult) {
            // Completes systemEventRetrieve and casts index 0.
            object[] results = this.EndInvoke(asyncResult);
            return ((SystemEventListTransport)(results[0]));
        }
        
        /// <remarks/>
        public void systemEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, bool includeNonHostEvents, string sID) {
            // Null userState overload.
            this.systemEventRetrieveAsync(timeFilter, hostFilter, eventIdFilter, includeNonHostEvents, sID, null);
        }
        
        /// <remarks/>
        public void systemEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, bool includeNonHostEvents, string sID, object userState) {
            // Creates the systemEventRetrieve completion delegate once per instance.
            if ((this.systemEventRetrieveOperationCompleted == null)) {
                this.systemEventRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnsystemEventRetrieveOperationCompleted);
            }
            // Starts the call with all five values, the includeNonHostEvents flag included, in
            // signature order.
            this.InvokeAsync("systemEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        includeNonHostEvents,
                        sID}, this.systemEventRetrieveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps Results in systemEventRetrieveCompletedEventArgs for subscribers.
        /// </summary>
        private void OnsystemEventRetrieveOperationCompleted(object arg) {
            if ((this.systemEventRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.systemEventRetrieveCompleted(this, new systemEventRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostSecurityProfileClear([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID) {
            // Sends the host IDs as repeated hostIDs elements, as in hostUpdateNow. The operation
            // is void, so only a thrown fault signals failure.
            this.Invoke("hostSecurityProfileClear", new object[] {
                        hostIDs,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostSecurityProfileClear(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of hostSecurityProfileClear.
            return this.BeginInvoke("hostSecurityProfileClear", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostSecurityProfileClear(System.IAsyncResult asyncResult) {
            // Ends the call and rethrows any failure. There is no result to read.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostSecurityProfileClearAsync(int[] hostIDs, string sID) {
            // Null userState overload.
            this.hostSecurityProfileClearAsync(hostIDs, sID, null);
        }
        
        /// <remarks/>
        public void hostSecurityProfileClearAsync(int[] hostIDs, string sID, object userState) {
            // Creates the hostSecurityProfileClear completion delegate on first use.
            if ((this.hostSecurityProfileClearOperationCompleted == null)) {
                this.hostSecurityProfileClearOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostSecurityProfileClearOperationCompleted);
            }
            // Starts the clear in the background with its own callback.
            this.InvokeAsync("hostSecurityProfileClear", new object[] {
                        hostIDs,
                        sID}, this.hostSecurityProfileClearOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the completion event with plain AsyncCompletedEventArgs, because no value is
        /// returned.
        /// </summary>
        private void OnhostSecurityProfileClearOperationCompleted(object arg) {
            if ((this.hostSecurityProfileClearCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostSecurityProfileClearCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostGetEventsNow(int hostID, string sID) {
            // Takes a single hostID rather than an array, so each call addresses one host.
            this.Invoke("hostGetEventsNow", new object[] {
                        hostID,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGetEventsNow(int hostID, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start with hostID and sID.
            return this.BeginInvoke("hostGetEventsNow", new object[] {
                        hostID,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostGetEventsNow(System.IAsyncResult asyncResult) {
            // Ends hostGetEventsNow and rethrows its error.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostGetEventsNowAsync(int hostID, string sID) {
            // Null userState overload.
            this.hostGetEventsNowAsync(hostID, sID, null);
        }
        
        /// <remarks/>
        public void hostGetEventsNowAsync(int hostID, string sID, object userState) {
            // Creates the hostGetEventsNow completion delegate once.
            if ((this.hostGetEventsNowOperationCompleted == null)) {
                this.hostGetEventsNowOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGetEventsNowOperationCompleted);
            }
            // Starts hostGetEventsNow with its own callback.
            this.InvokeAsync("hostGetEventsNow", new object[] {
                        hostID,
                        sID}, this.hostGetEventsNowOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises hostGetEventsNowCompleted with no result.
        /// </summary>
        private void OnhostGetEventsNowOperationCompleted(object arg) {
            if ((this.hostGetEventsNowCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGetEventsNowCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostGetEventsNowSync(int hostID, string sID) {
            // A separate operation from hostGetEventsNow with the same arguments. This client
            // treats both the same way; any difference in when the server replies does not show
            // here.
            this.Invoke("hostGetEventsNowSync", new object[] {
                        hostID,
                        sID});
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginhostGetEventsNowSync(int hostID, string sID, System.AsyncCallback callback, object asyncState) {
            // Non-blocking start of hostGetEventsNowSync.
            return this.BeginInvoke("hostGetEventsNowSync", new object[] {
                        hostID,
                        sID}, callback, asyncState);
        }
        
        /// <remarks/>
        public void EndhostGetEventsNowSync(System.IAsyncResult asyncResult) {
            // Ends the call and rethrows any failure. It returns nothing.
            this.EndInvoke(asyncResult);
        }
        
        /// <remarks/>
        public void hostGetEventsNowSyncAsync(int hostID, string sID) {
            // Null userState overload.
            this.hostGetEventsNowSyncAsync(hostID, sID, null);
        }
        
        /// <remarks/>
        public void hostGetEventsNowSyncAsync(int hostID, string sID, object userState) {
            // Creates the hostGetEventsNowSync completion delegate once per instance.
            if ((this.hostGetEventsNowSyncOperationCompleted == null)) {
                this.hostGetEventsNowSyncOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostGetEventsNowSyncOperationCompleted);
            }
            // Starts hostGetEventsNowSync with its own callback, separate from the one
            // hostGetEventsNow uses.
            this.InvokeAsync("hostGetEventsNowSync", new object[] {
                        hostID,
                        sID}, this.hostGetEventsNowSyncOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises hostGetEventsNowSyncCompleted with plain AsyncCompletedEventArgs.
        /// </summary>
        private void OnhostGetEventsNowSyncOperationCompleted(object arg) {
            if ((this.hostGetEventsNowSyncCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostGetEventsNowSyncCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("securityUpdateStoreReturn")]
        public SecurityUpdateTransport securityUpdateStore([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] securityUpdate, string fileName, string sID) {
            // The byte array marked base64Binary is sent as base64 text inside the securityUpdate
            // element, so that part of the request grows by about a third: 3,000 bytes become
            // 4,000 characters. fileName and sID follow in signature order.
            object[] results = this.Invoke("securityUpdateStore", new object[] {
                        securityUpdate,
                        fileName,
                        sID});
            // Returns the SecurityUpdateTransport that the server sends back for the stored
            // update.
            return ((SecurityUpdateTransport)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginsecurityUpdateStore(byte[] securityUpdate, string fileName, string sID, System.AsyncCallback callback, object asyncState) {
            // Starts securityUpdateStore without blocking. The SecurityUpdateTransport result is
            // read later by passing the returned IAsyncResult to EndInvoke and taking index 0.
            return this.BeginInvoke("securityUpdateStore", new object[] {
                        securityUpdate,
                        fileName,
                        sID}, callback, asyncState);
        }
    }
}
