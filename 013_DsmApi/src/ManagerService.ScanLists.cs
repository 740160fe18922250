/*
 * Wraps remote SOAP operations of a Manager service as typed C# methods on a
 * SoapHttpClientProtocol proxy: retrieving log inspection events, and deleting, saving and
 * retrieving scan file, file extension and directory lists. Most operations come in four shapes,
 * and each one passes the operation name and an object array of arguments, in declared order, to
 * the base class. The four shapes are a blocking call through Invoke, a Begin/End pair through
 * BeginInvoke and EndInvoke, and an event-based ...Async method through InvokeAsync. The Async
 * method's completion goes to a private On...OperationCompleted handler, which raises the matching
 * public ...Completed event. Each Async method creates its SendOrPostCallback field on first use
 * and reuses it for later calls on the same proxy instance, and every call sends the caller's sID
 * string as its last argument.
 */
namespace DsmApi {
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol {
        /// <summary>
        /// Runs when an asynchronous logInspectionDecoderRetrieveAll call finishes. The base class
        /// posts it to the SynchronizationContext captured when the call started, so in a Windows
        /// Forms or WPF app the subscribers run on the thread that made the call.
        /// </summary>
        private void OnlogInspectionDecoderRetrieveAllOperationCompleted(object arg) {
            // With no subscriber the outcome is dropped silently, including any Error from a
            // failed call; nothing is thrown back to whoever started the call.
            if ((this.logInspectionDecoderRetrieveAllCompleted != null)) {
                // The parameter is typed object only to fit the SendOrPostCallback signature; what
                // arrives is the InvokeCompletedEventArgs built by the base class's asynchronous
                // machinery.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Results goes along so the typed event args can carry the returned value. Error,
                // Cancelled and UserState are forwarded unchanged so subscribers can tell a
                // failure or cancellation from a real result and match it to the state they
                // passed.
                this.logInspectionDecoderRetrieveAllCompleted(this, new logInspectionDecoderRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Document/literal with wrapped parameters: the request body is one
        /// logInspectionEventRetrieve element in namespace urn:Manager with a child per parameter,
        /// named after the C# parameter. The return value is read from the child element
        /// logInspectionEventRetrieveReturn, so that name must match what the service sends or the
        /// result is not found.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionEventRetrieveReturn")]
        public LogInspectionEventListTransport logInspectionEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            // Blocks until the HTTP response arrives. The name string must equal this method's own
            // name, because the base class finds the attribute metadata above by that name. The
            // array must keep the declared parameter order, since values are matched to parameters
            // by position. A SOAP fault throws SoapException here; an HTTP failure throws
            // WebException.
            object[] results = this.Invoke("logInspectionEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID});
            // A wrapped response with no out parameters yields a single-entry array, so index 0 is
            // the deserialized logInspectionEventRetrieveReturn element.
            return ((LogInspectionEventListTransport)(results[0]));
        }


        /// <summary>
        /// Starts the same request and returns at once. callback, if given, runs on a background
        /// thread rather than the caller's synchronization context, and asyncState comes back as
        /// IAsyncResult.AsyncState.
        /// </summary>
        public System.IAsyncResult BeginlogInspectionEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, System.AsyncCallback callback, object asyncState) {
            // Reuses the blocking method's name, so the request is built from that method's
            // attributes; renaming logInspectionEventRetrieve without updating these strings
            // breaks every variant.
            return this.BeginInvoke("logInspectionEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, callback, asyncState);
        }


        /// <summary>
        /// Takes the IAsyncResult from BeginlogInspectionEventRetrieve, and waits if the response
        /// is not in yet.
        /// </summary>
        public LogInspectionEventListTransport EndlogInspectionEventRetrieve(System.IAsyncResult asyncResult) {
            // EndInvoke rethrows whatever the request raised, so a fault from the Begin call
            // surfaces here and nowhere else.
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionEventListTransport)(results[0]));
        }


        /// <summary>
        /// Passes a null userState, so completions of overlapping calls made through this overload
        /// can't be told apart by UserState.
        /// </summary>
        public void logInspectionEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID) {
            this.logInspectionEventRetrieveAsync(timeFilter, hostFilter, eventIdFilter, sID, null);
        }


        /// <summary>
        /// Returns at once; the result arrives through the logInspectionEventRetrieveCompleted
        /// event, not a return value. userState comes back as the event's UserState and is the
        /// value the base class's CancelAsync takes to cancel this call.
        /// </summary>
        public void logInspectionEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, object userState) {
            // The completion delegate is built on the first call and cached, so later calls on
            // this proxy reuse one delegate instead of allocating another.
            if ((this.logInspectionEventRetrieveOperationCompleted == null)) {
                this.logInspectionEventRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionEventRetrieveOperationCompleted);
            }
            // InvokeAsync captures the current SynchronizationContext and later posts the
            // completion to it through the cached delegate; a failed request is reported as the
            // event's Error rather than thrown to this caller.
            this.InvokeAsync("logInspectionEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, this.logInspectionEventRetrieveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Same shape as the decoder handler, but it wraps the outcome in the event-args type of
        /// this operation, so subscribers receive the event list.
        /// </summary>
        private void OnlogInspectionEventRetrieveOperationCompleted(object arg) {
            if ((this.logInspectionEventRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionEventRetrieveCompleted(this, new logInspectionEventRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// No return attribute because the operation yields nothing; the response is still read,
        /// and a fault in it still throws.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void scanFileListDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            // The XmlElement("ids") attribute writes the array as repeated sibling elements rather
            // than one container. For example {3, 7} becomes <ids>3</ids><ids>7</ids> followed by
            // <sID>, and an empty array sends no ids elements at all. The returned array is
            // ignored, since nothing comes back.
            this.Invoke("scanFileListDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <summary>
        /// There is no payload to read back, but the matching End call is still needed to learn
        /// whether the delete failed.
        /// </summary>
        public System.IAsyncResult BeginscanFileListDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileListDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Discards the results yet must be called, because EndInvoke is where a fault from the
        /// delete is rethrown.
        /// </summary>
        public void EndscanFileListDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        /// <summary>
        /// Forwards with a null userState.
        /// </summary>
        public void scanFileListDeleteAsync(int[] ids, string sID) {
            this.scanFileListDeleteAsync(ids, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileListDeleteCompleted.
        /// </summary>
        public void scanFileListDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.scanFileListDeleteOperationCompleted == null)) {
                this.scanFileListDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileListDeleteOperationCompleted);
            }
            this.InvokeAsync("scanFileListDelete", new object[] {
                        ids,
                        sID}, this.scanFileListDeleteOperationCompleted, userState);
        }
        
        /// <summary>
        /// The delete has no return value, so the event gets a plain AsyncCompletedEventArgs with
        /// only Error, Cancelled and UserState, and Results is dropped.
        /// </summary>
        private void OnscanFileListDeleteOperationCompleted(object arg) {
            if ((this.scanFileListDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileListDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a whole ScanFileListTransport and reads one back from scanFileListSaveReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileListSaveReturn")]
        public ScanFileListTransport scanFileListSave(ScanFileListTransport scanFileListTransport, string sID) {
            // The transport is serialized as the element scanFileListTransport, taken from the
            // parameter name, so renaming this parameter changes the request the service receives.
            object[] results = this.Invoke("scanFileListSave", new object[] {
                        scanFileListTransport,
                        sID});
            // The returned object is newly deserialized from the response and is not the instance
            // passed in; callers wanting the service's version must use this value.
            return ((ScanFileListTransport)(results[0]));
        }
        
        /// <summary>
        /// The same arguments as scanFileListSave, plus the callback and state for the IAsyncResult
        /// pattern.
        /// </summary>
        public System.IAsyncResult BeginscanFileListSave(ScanFileListTransport scanFileListTransport, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileListSave", new object[] {
                        scanFileListTransport,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns the deserialized saved list; a fault from the request is rethrown here rather
        /// than at Begin.
        /// </summary>
        public ScanFileListTransport EndscanFileListSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileListTransport)(results[0]));
        }
        
        public void scanFileListSaveAsync(ScanFileListTransport scanFileListTransport, string sID) {
            this.scanFileListSaveAsync(scanFileListTransport, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileListSaveCompleted, and this call's userState is
        /// echoed back there.
        /// </summary>
        public void scanFileListSaveAsync(ScanFileListTransport scanFileListTransport, string sID, object userState) {
            if ((this.scanFileListSaveOperationCompleted == null)) {
                this.scanFileListSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileListSaveOperationCompleted);
            }
            this.InvokeAsync("scanFileListSave", new object[] {
                        scanFileListTransport,
                        sID}, this.scanFileListSaveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Wraps the results in scanFileListSaveCompletedEventArgs so subscribers get the returned
        /// list.
        /// </summary>
        private void OnscanFileListSaveOperationCompleted(object arg) {
            if ((this.scanFileListSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileListSaveCompleted(this, new scanFileListSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches one scan file list by its integer id.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileListRetrieveReturn")]
        public ScanFileListTransport scanFileListRetrieve(int id, string sID) {
            // For id 5 the request body is <scanFileListRetrieve
            // xmlns="urn:Manager"><id>5</id><sID>…</sID></scanFileListRetrieve>; the int is boxed
            // into the object array, and the element names come from the parameter names.
            object[] results = this.Invoke("scanFileListRetrieve", new object[] {
                        id,
                        sID});
            return ((ScanFileListTransport)(results[0]));
        }
        
        /// <summary>
        /// Non-blocking counterpart of scanFileListRetrieve; pair it with EndscanFileListRetrieve.
        /// </summary>
        public System.IAsyncResult BeginscanFileListRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileListRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Casts index 0 to the single list, the same as the blocking call does.
        /// </summary>
        public ScanFileListTransport EndscanFileListRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileListTransport)(results[0]));
        }
        
        public void scanFileListRetrieveAsync(int id, string sID) {
            this.scanFileListRetrieveAsync(id, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileListRetrieveCompleted.
        /// </summary>
        public void scanFileListRetrieveAsync(int id, string sID, object userState) {
            if ((this.scanFileListRetrieveOperationCompleted == null)) {
                this.scanFileListRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileListRetrieveOperationCompleted);
            }
            this.InvokeAsync("scanFileListRetrieve", new object[] {
                        id,
                        sID}, this.scanFileListRetrieveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Skips work when nobody listens, otherwise raises the typed event for the retrieve-by-id
        /// result.
        /// </summary>
        private void OnscanFileListRetrieveOperationCompleted(object arg) {
            if ((this.scanFileListRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileListRetrieveCompleted(this, new scanFileListRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same as scanFileListRetrieve but keyed by a string sent as the element name; the code
        /// here doesn't decide how the service matches names.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileListRetrieveByNameReturn")]
        public ScanFileListTransport scanFileListRetrieveByName(string name, string sID) {
            // name goes to the serializer as given; the proxy makes no check of its own on it.
            object[] results = this.Invoke("scanFileListRetrieveByName", new object[] {
                        name,
                        sID});
            return ((ScanFileListTransport)(results[0]));
        }
        
        /// <summary>
        /// Begin half of the lookup by name.
        /// </summary>
        public System.IAsyncResult BeginscanFileListRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileListRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure of the lookup and otherwise returns index 0 as the list.
        /// </summary>
        public ScanFileListTransport EndscanFileListRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileListTransport)(results[0]));
        }
        
        public void scanFileListRetrieveByNameAsync(string name, string sID) {
            this.scanFileListRetrieveByNameAsync(name, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileListRetrieveByNameCompleted.
        /// </summary>
        public void scanFileListRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.scanFileListRetrieveByNameOperationCompleted == null)) {
                this.scanFileListRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileListRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("scanFileListRetrieveByName", new object[] {
                        name,
                        sID}, this.scanFileListRetrieveByNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the by-name completion event with its own typed args.
        /// </summary>
        private void OnscanFileListRetrieveByNameOperationCompleted(object arg) {
            if ((this.scanFileListRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileListRetrieveByNameCompleted(this, new scanFileListRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Takes only sID and returns an array. Because the return attribute applies to an array,
        /// the response is read as repeated scanFileListRetrieveAllReturn elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileListRetrieveAllReturn")]
        public ScanFileListTransport[] scanFileListRetrieveAll(string sID) {
            // The argument array has a single entry, so sID is the only child of the request
            // element.
            object[] results = this.Invoke("scanFileListRetrieveAll", new object[] {
                        sID});
            // Each returned element becomes one ScanFileListTransport, kept in the order it
            // arrived.
            return ((ScanFileListTransport[])(results[0]));
        }
        
        /// <summary>
        /// Non-blocking form of the retrieve-all call.
        /// </summary>
        public System.IAsyncResult BeginscanFileListRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileListRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure and otherwise returns the array.
        /// </summary>
        public ScanFileListTransport[] EndscanFileListRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileListTransport[])(results[0]));
        }
        
        public void scanFileListRetrieveAllAsync(string sID) {
            this.scanFileListRetrieveAllAsync(sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileListRetrieveAllCompleted.
        /// </summary>
        public void scanFileListRetrieveAllAsync(string sID, object userState) {
            if ((this.scanFileListRetrieveAllOperationCompleted == null)) {
                this.scanFileListRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileListRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("scanFileListRetrieveAll", new object[] {
                        sID}, this.scanFileListRetrieveAllOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the retrieve-all event, whose args carry the array result.
        /// </summary>
        private void OnscanFileListRetrieveAllOperationCompleted(object arg) {
            if ((this.scanFileListRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileListRetrieveAllCompleted(this, new scanFileListRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The file-extension list operations mirror the file list ones, differing only in
        /// operation names and transport type; this delete again sends ids as repeated elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void scanFileExtListDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            // Positional arguments ids then sID; a void operation, so the response yields no
            // value.
            this.Invoke("scanFileExtListDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <summary>
        /// Begin half of the extension list delete.
        /// </summary>
        public System.IAsyncResult BeginscanFileExtListDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileExtListDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Needed to observe a failed delete, because EndInvoke rethrows it.
        /// </summary>
        public void EndscanFileExtListDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void scanFileExtListDeleteAsync(int[] ids, string sID) {
            this.scanFileExtListDeleteAsync(ids, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileExtListDeleteCompleted.
        /// </summary>
        public void scanFileExtListDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.scanFileExtListDeleteOperationCompleted == null)) {
                this.scanFileExtListDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileExtListDeleteOperationCompleted);
            }
            this.InvokeAsync("scanFileExtListDelete", new object[] {
                        ids,
                        sID}, this.scanFileExtListDeleteOperationCompleted, userState);
        }
        
        /// <summary>
        /// As with the other deletes, only Error, Cancelled and UserState reach subscribers.
        /// </summary>
        private void OnscanFileExtListDeleteOperationCompleted(object arg) {
            if ((this.scanFileExtListDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileExtListDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves a ScanFileExtListTransport and reads the result from scanFileExtListSaveReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileExtListSaveReturn")]
        public ScanFileExtListTransport scanFileExtListSave(ScanFileExtListTransport scanFileExtListTransport, string sID) {
            // The element name scanFileExtListTransport comes from the parameter name.
            object[] results = this.Invoke("scanFileExtListSave", new object[] {
                        scanFileExtListTransport,
                        sID});
            // Returns a new deserialized instance; the argument object is not updated.
            return ((ScanFileExtListTransport)(results[0]));
        }
        
        /// <summary>
        /// Begin half of the extension list save.
        /// </summary>
        public System.IAsyncResult BeginscanFileExtListSave(ScanFileExtListTransport scanFileExtListTransport, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileExtListSave", new object[] {
                        scanFileExtListTransport,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure and otherwise returns the saved extension list.
        /// </summary>
        public ScanFileExtListTransport EndscanFileExtListSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileExtListTransport)(results[0]));
        }
        
        public void scanFileExtListSaveAsync(ScanFileExtListTransport scanFileExtListTransport, string sID) {
            this.scanFileExtListSaveAsync(scanFileExtListTransport, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileExtListSaveCompleted.
        /// </summary>
        public void scanFileExtListSaveAsync(ScanFileExtListTransport scanFileExtListTransport, string sID, object userState) {
            if ((this.scanFileExtListSaveOperationCompleted == null)) {
                this.scanFileExtListSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileExtListSaveOperationCompleted);
            }
            this.InvokeAsync("scanFileExtListSave", new object[] {
                        scanFileExtListTransport,
                        sID}, this.scanFileExtListSaveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the save event with typed args built from Results.
        /// </summary>
        private void OnscanFileExtListSaveOperationCompleted(object arg) {
            if ((this.scanFileExtListSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileExtListSaveCompleted(this, new scanFileExtListSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches one extension list by integer id.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileExtListRetrieveReturn")]
        public ScanFileExtListTransport scanFileExtListRetrieve(int id, string sID) {
            // The id and sID values go into the request, in that order, as elements id and sID.
            object[] results = this.Invoke("scanFileExtListRetrieve", new object[] {
                        id,
                        sID});
            return ((ScanFileExtListTransport)(results[0]));
        }
        
        /// <summary>
        /// Begin half of the extension list retrieve.
        /// </summary>
        public System.IAsyncResult BeginscanFileExtListRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileExtListRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Returns index 0 cast to the single extension list.
        /// </summary>
        public ScanFileExtListTransport EndscanFileExtListRetrieve(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileExtListTransport)(results[0]));
        }
        
        public void scanFileExtListRetrieveAsync(int id, string sID) {
            this.scanFileExtListRetrieveAsync(id, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileExtListRetrieveCompleted.
        /// </summary>
        public void scanFileExtListRetrieveAsync(int id, string sID, object userState) {
            if ((this.scanFileExtListRetrieveOperationCompleted == null)) {
                this.scanFileExtListRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileExtListRetrieveOperationCompleted);
            }
            this.InvokeAsync("scanFileExtListRetrieve", new object[] {
                        id,
                        sID}, this.scanFileExtListRetrieveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the retrieve-by-id event for extension lists.
        /// </summary>
        private void OnscanFileExtListRetrieveOperationCompleted(object arg) {
            if ((this.scanFileExtListRetrieveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileExtListRetrieveCompleted(this, new scanFileExtListRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Looks up one extension list by name, read back from scanFileExtListRetrieveByNameReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileExtListRetrieveByNameReturn")]
        public ScanFileExtListTransport scanFileExtListRetrieveByName(string name, string sID) {
            // Sends name then sID; no validation happens on this side.
            object[] results = this.Invoke("scanFileExtListRetrieveByName", new object[] {
                        name,
                        sID});
            return ((ScanFileExtListTransport)(results[0]));
        }
        
        /// <summary>
        /// Begin half of the by-name lookup.
        /// </summary>
        public System.IAsyncResult BeginscanFileExtListRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileExtListRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure and otherwise returns the matched list.
        /// </summary>
        public ScanFileExtListTransport EndscanFileExtListRetrieveByName(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileExtListTransport)(results[0]));
        }
        
        public void scanFileExtListRetrieveByNameAsync(string name, string sID) {
            this.scanFileExtListRetrieveByNameAsync(name, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileExtListRetrieveByNameCompleted.
        /// </summary>
        public void scanFileExtListRetrieveByNameAsync(string name, string sID, object userState) {
            if ((this.scanFileExtListRetrieveByNameOperationCompleted == null)) {
                this.scanFileExtListRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileExtListRetrieveByNameOperationCompleted);
            }
            this.InvokeAsync("scanFileExtListRetrieveByName", new object[] {
                        name,
                        sID}, this.scanFileExtListRetrieveByNameOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the by-name event for extension lists.
        /// </summary>
        private void OnscanFileExtListRetrieveByNameOperationCompleted(object arg) {
            if ((this.scanFileExtListRetrieveByNameCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileExtListRetrieveByNameCompleted(this, new scanFileExtListRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns every extension list, read from repeated scanFileExtListRetrieveAllReturn
        /// elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanFileExtListRetrieveAllReturn")]
        public ScanFileExtListTransport[] scanFileExtListRetrieveAll(string sID) {
            // sID is the only argument.
            object[] results = this.Invoke("scanFileExtListRetrieveAll", new object[] {
                        sID});
            // Casts to the array type; one entry per returned element, in order.
            return ((ScanFileExtListTransport[])(results[0]));
        }
        
        /// <summary>
        /// Begin half of the retrieve-all call.
        /// </summary>
        public System.IAsyncResult BeginscanFileExtListRetrieveAll(string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanFileExtListRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure and otherwise returns the array.
        /// </summary>
        public ScanFileExtListTransport[] EndscanFileExtListRetrieveAll(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanFileExtListTransport[])(results[0]));
        }
        
        public void scanFileExtListRetrieveAllAsync(string sID) {
            this.scanFileExtListRetrieveAllAsync(sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanFileExtListRetrieveAllCompleted.
        /// </summary>
        public void scanFileExtListRetrieveAllAsync(string sID, object userState) {
            if ((this.scanFileExtListRetrieveAllOperationCompleted == null)) {
                this.scanFileExtListRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanFileExtListRetrieveAllOperationCompleted);
            }
            this.InvokeAsync("scanFileExtListRetrieveAll", new object[] {
                        sID}, this.scanFileExtListRetrieveAllOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the retrieve-all event for extension lists.
        /// </summary>
        private void OnscanFileExtListRetrieveAllOperationCompleted(object arg) {
            if ((this.scanFileExtListRetrieveAllCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanFileExtListRetrieveAllCompleted(this, new scanFileExtListRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The directory list operations follow the same pattern; ids are again written as repeated
        /// elements.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void scanDirectoryListDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID) {
            // Sends ids then sID and ignores the empty result.
            this.Invoke("scanDirectoryListDelete", new object[] {
                        ids,
                        sID});
        }
        
        /// <summary>
        /// Begin half of the directory list delete.
        /// </summary>
        public System.IAsyncResult BeginscanDirectoryListDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanDirectoryListDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Call it to surface a failed delete.
        /// </summary>
        public void EndscanDirectoryListDelete(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        public void scanDirectoryListDeleteAsync(int[] ids, string sID) {
            this.scanDirectoryListDeleteAsync(ids, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanDirectoryListDeleteCompleted.
        /// </summary>
        public void scanDirectoryListDeleteAsync(int[] ids, string sID, object userState) {
            if ((this.scanDirectoryListDeleteOperationCompleted == null)) {
                this.scanDirectoryListDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanDirectoryListDeleteOperationCompleted);
            }
            this.InvokeAsync("scanDirectoryListDelete", new object[] {
                        ids,
                        sID}, this.scanDirectoryListDeleteOperationCompleted, userState);
        }
        
        /// <summary>
        /// The event carries only Error, Cancelled and UserState, since the delete returns nothing.
        /// </summary>
        private void OnscanDirectoryListDeleteOperationCompleted(object arg) {
            if ((this.scanDirectoryListDeleteCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanDirectoryListDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Saves a ScanDirectoryListTransport and reads the result from
        /// scanDirectoryListSaveReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanDirectoryListSaveReturn")]
        public ScanDirectoryListTransport scanDirectoryListSave(ScanDirectoryListTransport scanDirectoryListTransport, string sID) {
            // The element name scanDirectoryListTransport is taken from the parameter name.
            object[] results = this.Invoke("scanDirectoryListSave", new object[] {
                        scanDirectoryListTransport,
                        sID});
            // Returns a newly deserialized object, not the argument.
            return ((ScanDirectoryListTransport)(results[0]));
        }
        
        /// <summary>
        /// Begin half of the directory list save.
        /// </summary>
        public System.IAsyncResult BeginscanDirectoryListSave(ScanDirectoryListTransport scanDirectoryListTransport, string sID, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("scanDirectoryListSave", new object[] {
                        scanDirectoryListTransport,
                        sID}, callback, asyncState);
        }
        
        /// <summary>
        /// Rethrows any failure and otherwise returns the saved directory list.
        /// </summary>
        public ScanDirectoryListTransport EndscanDirectoryListSave(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((ScanDirectoryListTransport)(results[0]));
        }
        
        public void scanDirectoryListSaveAsync(ScanDirectoryListTransport scanDirectoryListTransport, string sID) {
            this.scanDirectoryListSaveAsync(scanDirectoryListTransport, sID, null);
        }
        
        /// <summary>
        /// Completion is reported through scanDirectoryListSaveCompleted.
        /// </summary>
        public void scanDirectoryListSaveAsync(ScanDirectoryListTransport scanDirectoryListTransport, string sID, object userState) {
            if ((this.scanDirectoryListSaveOperationCompleted == null)) {
                this.scanDirectoryListSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnscanDirectoryListSaveOperationCompleted);
            }
            this.InvokeAsync("scanDirectoryListSave", new object[] {
                        scanDirectoryListTransport,
                        sID}, this.scanDirectoryListSaveOperationCompleted, userState);
        }
        
        /// <summary>
        /// Raises the save event with typed args for the directory list.
        /// </summary>
        private void OnscanDirectoryListSaveOperationCompleted(object arg) {
            if ((this.scanDirectoryListSaveCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.scanDirectoryListSaveCompleted(this, new scanDirectoryListSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Fetches one directory list by integer id, read from scanDirectoryListRetrieveReturn.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("scanDirectoryListRetrieveReturn")]
        public ScanDirectoryListTransport scanDirectoryListRetrieve(int id, string sID) {
            // Blocks until the response arrives; a fault throws SoapException.
            object[] results = this.Invoke("scanDirectoryListRetrieve", new object[] {
                        id,
                        sID});
            // Index 0 holds the single deserialized directory list.
            return ((ScanDirectoryListTransport)(results[0]));
        }
    }
}
