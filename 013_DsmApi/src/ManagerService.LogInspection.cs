/*
 * Client-side SOAP proxy for the `urn:Manager` service. It covers integrity events, integrity
 * scans and baselines, and log inspection rules and decoders. Every operation comes in three
 * calling styles over the `SoapHttpClientProtocol` base: a blocking call through `Invoke`, a
 * Begin/End pair through `BeginInvoke`/`EndInvoke`, and an event-based `...Async` method through
 * `InvokeAsync`. All three styles send the same operation-name string and an argument array in the
 * declared parameter order. The base class uses that name to find the attributed synchronous
 * method and read its serialization metadata. Each event-based operation keeps one lazily created
 * `SendOrPostCallback` field, and a private `On...OperationCompleted` handler wraps the base-class
 * completion data into a `...Completed` event.
 */
namespace DsmApi
{
    using System;
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    public partial class ManagerService : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        /// <summary>
        /// Starts the operation without blocking and returns at once. The outcome arrives later
        /// through `OnintegrityRuleRetrieveAllOperationCompleted`, which raises
        /// `integrityRuleRetrieveAllCompleted`. The `sID` value is the only argument, so the
        /// request carries one parameter element.
        /// </summary>
        public void integrityRuleRetrieveAllAsync(string sID, object userState)
        {
            // The callback delegate is built on the first asynchronous call and stored in the
            // field. Later calls reuse the same delegate instead of allocating a new one each
            // time.
            if ((this.integrityRuleRetrieveAllOperationCompleted == null))
            {
                this.integrityRuleRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnintegrityRuleRetrieveAllOperationCompleted);
            }
            // This string must equal the name of the synchronous proxy method that carries
            // `SoapDocumentMethodAttribute`. The base class looks up the request and response
            // metadata by this name, so renaming that method without changing the string breaks
            // the call.
            string methodName = "integrityRuleRetrieveAll";
            // Argument positions must match the parameter order of the attributed synchronous
            // method, because the base class pairs array slots with parameters by index.
            object[] args = new object[1];
            args[0] = sID;
            // The `userState` value comes back unchanged as `UserState` on the completion event.
            // It is also the key that `CancelAsync` takes to cancel this pending call.
            InvokeAsync(methodName, args, this.integrityRuleRetrieveAllOperationCompleted, userState);
        }
        /// <summary>
        /// The base class invokes this through the `SynchronizationContext` captured when
        /// `InvokeAsync` was called. In a Windows Forms or WPF application that puts the event on
        /// the UI thread. When nobody subscribes to the event, the result and any `Error` are
        /// dropped without being raised.
        /// </summary>
        private void OnintegrityRuleRetrieveAllOperationCompleted(object arg)
        {
            if ((this.integrityRuleRetrieveAllCompleted != null))
            {
                // `InvokeAsync` hands its completion callback an `InvokeCompletedEventArgs`, which
                // is why the untyped `arg` can be cast directly.
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // `Results` holds the deserialized return values, and `Error` carries any
                // exception from the call. Both are passed through so subscribers can tell success
                // from failure.
                this.integrityRuleRetrieveAllCompleted(this, new integrityRuleRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Document/literal wrapped style: the request body is one element in `urn:Manager`, with
        /// one child element per parameter in declared order. Literal use means the XML follows the
        /// schema with no SOAP encoding. The response is read from the same namespace.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("integrityEventRetrieveReturn")]
        public IntegrityEventListTransport integrityEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID)
        {
            // Order here is `timeFilter`, `hostFilter`, `eventIdFilter`, `sID`. It must stay
            // aligned with the method signature because the serializer maps array slots to
            // parameters by position.
            object[] results = this.Invoke("integrityEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID});
            // `Invoke` returns one slot per output value. This operation has only a return value
            // and no out parameters, so slot 0 is the whole result.
            return ((IntegrityEventListTransport)(results[0]));
        }
        /// <summary>
        /// Begin half of the asynchronous pattern. It returns immediately, and `callback` runs on a
        /// worker thread when the response is in. The returned `IAsyncResult` must later be passed
        /// to `EndintegrityEventRetrieve` to get the result.
        /// </summary>
        public System.IAsyncResult BeginintegrityEventRetrieve(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("integrityEventRetrieve", new object[] {
                        timeFilter,
                        hostFilter,
                        eventIdFilter,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Blocks if the call has not finished yet. Any fault or transport error from the request
        /// is thrown here rather than in the Begin call.
        /// </summary>
        public IntegrityEventListTransport EndintegrityEventRetrieve(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((IntegrityEventListTransport)(results[0]));
        }
        /// <summary>
        /// Convenience overload that passes a null `userState`, so the completion event reports a
        /// null `UserState`.
        /// </summary>
        public void integrityEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID)
        {
            this.integrityEventRetrieveAsync(timeFilter, hostFilter, eventIdFilter, sID, null);
        }
        /// <summary>
        /// Same flow as the other event-based methods, with four arguments packed in signature
        /// order.
        /// </summary>
        public void integrityEventRetrieveAsync(TimeFilterTransport timeFilter, HostFilterTransport hostFilter, IDFilterTransport eventIdFilter, string sID, object userState)
        {
            if ((this.integrityEventRetrieveOperationCompleted == null))
            {
                this.integrityEventRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnintegrityEventRetrieveOperationCompleted);
            }
            string methodName = "integrityEventRetrieve";
            // Array size 4 matches the four parameters of `integrityEventRetrieve`. A size
            // mismatch would mean the call no longer lines up with the operation's metadata.
            object[] args = new object[4];
            args[0] = timeFilter;
            args[1] = hostFilter;
            args[2] = eventIdFilter;
            args[3] = sID;
            InvokeAsync(methodName, args, this.integrityEventRetrieveOperationCompleted, userState);
        }
        /// <summary>
        /// Raises `integrityEventRetrieveCompleted` with typed event data built from the base-class
        /// results. With no subscriber, the response is ignored.
        /// </summary>
        private void OnintegrityEventRetrieveOperationCompleted(object arg)
        {
            if ((this.integrityEventRetrieveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed event args receive the raw `Results` array, from which the event's
                // result value is read.
                this.integrityEventRetrieveCompleted(this, new integrityEventRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// The method has no return value, so the response carries no data and only success or
        /// failure matters.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostIntegrityScan([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID)
        {
            // The result array from `Invoke` is not used because the operation returns nothing.
            // The call is still synchronous and still throws on faults.
            this.Invoke("hostIntegrityScan", new object[] {
                        hostIDs,
                        sID});
        }
        /// <summary>
        /// Begin half for the void scan. The caller still needs the End call to learn whether the
        /// request failed.
        /// </summary>
        public System.IAsyncResult BeginhostIntegrityScan(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("hostIntegrityScan", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Returns nothing. Its only job is to wait for completion and rethrow any error raised by
        /// the request.
        /// </summary>
        public void EndhostIntegrityScan(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }
        /// <summary>
        /// Passes a null `userState` to the full overload.
        /// </summary>
        public void hostIntegrityScanAsync(int[] hostIDs, string sID)
        {
            this.hostIntegrityScanAsync(hostIDs, sID, null);
        }
        /// <summary>
        /// Starts the scan request without blocking. Completion is reported through
        /// `hostIntegrityScanCompleted`.
        /// </summary>
        public void hostIntegrityScanAsync(int[] hostIDs, string sID, object userState)
        {
            // Lazy creation of the shared completion delegate, the same as for the other
            // operations.
            if ((this.hostIntegrityScanOperationCompleted == null))
            {
                this.hostIntegrityScanOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostIntegrityScanOperationCompleted);
            }
            string methodName = "hostIntegrityScan";
            // Two slots: `hostIDs`, then `sID`, in signature order.
            object[] args = new object[2];
            args[0] = hostIDs;
            args[1] = sID;
            InvokeAsync(methodName, args, this.hostIntegrityScanOperationCompleted, userState);
        }
        /// <summary>
        /// Runs on the captured synchronization context once the scan request completes or fails.
        /// </summary>
        private void OnhostIntegrityScanOperationCompleted(object arg)
        {
            if ((this.hostIntegrityScanCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // Void operations use plain `AsyncCompletedEventArgs`, which has only `Error`,
                // `Cancelled` and `UserState`. No `Results` are passed because there is no return
                // value.
                this.hostIntegrityScanCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Same wrapped literal shape as `hostIntegrityScan`: a repeated `hostIDs` element list
        /// plus `sID`, and no return element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void hostRebuildBaseline([System.Xml.Serialization.XmlElementAttribute("hostIDs")] int[] hostIDs, string sID)
        {
            // Synchronous and void: the method returns once the server responds, or throws on a
            // fault or transport failure.
            this.Invoke("hostRebuildBaseline", new object[] {
                        hostIDs,
                        sID});
        }
        /// <summary>
        /// Returns immediately. `EndhostRebuildBaseline` must be called with the returned
        /// `IAsyncResult` to finish the call and surface errors.
        /// </summary>
        public System.IAsyncResult BeginhostRebuildBaseline(int[] hostIDs, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("hostRebuildBaseline", new object[] {
                        hostIDs,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Waits for the request if it is still running and rethrows any failure.
        /// </summary>
        public void EndhostRebuildBaseline(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }
        public void hostRebuildBaselineAsync(int[] hostIDs, string sID)
        {
            this.hostRebuildBaselineAsync(hostIDs, sID, null);
        }
        /// <summary>
        /// Event-based variant. The `userState` value must identify the call if several are
        /// outstanding and one is to be cancelled.
        /// </summary>
        public void hostRebuildBaselineAsync(int[] hostIDs, string sID, object userState)
        {
            // Reuses one delegate for every call to this operation after the first.
            if ((this.hostRebuildBaselineOperationCompleted == null))
            {
                this.hostRebuildBaselineOperationCompleted = new System.Threading.SendOrPostCallback(this.OnhostRebuildBaselineOperationCompleted);
            }
            string methodName = "hostRebuildBaseline";
            object[] args = new object[2];
            args[0] = hostIDs;
            args[1] = sID;
            // Hands off to the base class, which runs the request and later calls
            // `OnhostRebuildBaselineOperationCompleted`.
            InvokeAsync(methodName, args, this.hostRebuildBaselineOperationCompleted, userState);
        }
        /// <summary>
        /// Forwards only error, cancellation and user state, since the operation returns no data.
        /// </summary>
        private void OnhostRebuildBaselineOperationCompleted(object arg)
        {
            if ((this.hostRebuildBaselineCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.hostRebuildBaselineCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Deletion by id list. The `ids` array is written as repeated `ids` elements, so an empty
        /// or null array sends no ids at all.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void logInspectionRuleDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID)
        {
            // The order `ids`, then `sID`, mirrors the signature, as the positional mapping
            // requires.
            this.Invoke("logInspectionRuleDelete", new object[] {
                        ids,
                        sID});
        }
        /// <summary>
        /// Begin half of the delete call. The callback is invoked on a worker thread, not the
        /// caller's context.
        /// </summary>
        public System.IAsyncResult BeginlogInspectionRuleDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionRuleDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Completes the delete. This is where a server-side rejection appears as an exception.
        /// </summary>
        public void EndlogInspectionRuleDelete(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }
        public void logInspectionRuleDeleteAsync(int[] ids, string sID)
        {
            this.logInspectionRuleDeleteAsync(ids, sID, null);
        }
        /// <summary>
        /// Starts the delete without blocking and reports through
        /// `logInspectionRuleDeleteCompleted`.
        /// </summary>
        public void logInspectionRuleDeleteAsync(int[] ids, string sID, object userState)
        {
            if ((this.logInspectionRuleDeleteOperationCompleted == null))
            {
                this.logInspectionRuleDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionRuleDeleteOperationCompleted);
            }
            string methodName = "logInspectionRuleDelete";
            object[] args = new object[2];
            args[0] = ids;
            args[1] = sID;
            // The operation name and argument array go to the base class, which serializes them as
            // for the synchronous call.
            InvokeAsync(methodName, args, this.logInspectionRuleDeleteOperationCompleted, userState);
        }
        /// <summary>
        /// Completion handler for the delete. There is no return value to expose, so only status
        /// fields are forwarded.
        /// </summary>
        private void OnlogInspectionRuleDeleteOperationCompleted(object arg)
        {
            if ((this.logInspectionRuleDeleteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionRuleDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a rule and receives a rule back. The returned object is a fresh instance
        /// deserialized from the response, not the `irt` passed in.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionRuleSaveReturn")]
        public LogInspectionRuleTransport logInspectionRuleSave(LogInspectionRuleTransport irt, string sID)
        {
            // Two slots, `irt` then `sID`. The transport object is serialized with its own XML
            // mapping inside the wrapper element.
            object[] results = this.Invoke("logInspectionRuleSave", new object[] {
                        irt,
                        sID});
            // Slot 0 is the `logInspectionRuleSaveReturn` element, deserialized as a
            // `LogInspectionRuleTransport`.
            return ((LogInspectionRuleTransport)(results[0]));
        }
        /// <summary>
        /// Begin half of the save. Pair it with `EndlogInspectionRuleSave` to read the saved rule.
        /// </summary>
        public System.IAsyncResult BeginlogInspectionRuleSave(LogInspectionRuleTransport irt, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionRuleSave", new object[] {
                        irt,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Blocks until the save finishes, then returns the deserialized rule or throws the call's
        /// error.
        /// </summary>
        public LogInspectionRuleTransport EndlogInspectionRuleSave(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionRuleTransport)(results[0]));
        }
        public void logInspectionRuleSaveAsync(LogInspectionRuleTransport irt, string sID)
        {
            this.logInspectionRuleSaveAsync(irt, sID, null);
        }
        /// <summary>
        /// Event-based save. Read the saved rule from the typed `logInspectionRuleSaveCompleted`
        /// event data.
        /// </summary>
        public void logInspectionRuleSaveAsync(LogInspectionRuleTransport irt, string sID, object userState)
        {
            if ((this.logInspectionRuleSaveOperationCompleted == null))
            {
                this.logInspectionRuleSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionRuleSaveOperationCompleted);
            }
            string methodName = "logInspectionRuleSave";
            object[] args = new object[2];
            args[0] = irt;
            args[1] = sID;
            // Starts the request. Returning from this method does not mean the save has happened.
            InvokeAsync(methodName, args, this.logInspectionRuleSaveOperationCompleted, userState);
        }
        /// <summary>
        /// Runs after the save request ends, successfully or not. Subscribers should check `Error`
        /// before reading the result.
        /// </summary>
        private void OnlogInspectionRuleSaveOperationCompleted(object arg)
        {
            if ((this.logInspectionRuleSaveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                // The typed args wrap `Results`, so the saved rule is in the first slot of that
                // array.
                this.logInspectionRuleSaveCompleted(this, new logInspectionRuleSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Lookup by numeric id. The `id` parameter is a value type, so it is always written as an
        /// element and cannot be omitted.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionRuleRetrieveReturn")]
        public LogInspectionRuleTransport logInspectionRuleRetrieve(int id, string sID)
        {
            // The `int` is boxed into the object array. The serializer reads it back as an `int`
            // through the method metadata.
            object[] results = this.Invoke("logInspectionRuleRetrieve", new object[] {
                        id,
                        sID});
            // Casts the single returned element to the rule transport type.
            return ((LogInspectionRuleTransport)(results[0]));
        }
        /// <summary>
        /// Begin half of the id lookup. Returns an `IAsyncResult` for
        /// `EndlogInspectionRuleRetrieve`.
        /// </summary>
        public System.IAsyncResult BeginlogInspectionRuleRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionRuleRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Finishes the id lookup and returns the rule, or rethrows the error from the request.
        /// </summary>
        public LogInspectionRuleTransport EndlogInspectionRuleRetrieve(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionRuleTransport)(results[0]));
        }
        public void logInspectionRuleRetrieveAsync(int id, string sID)
        {
            this.logInspectionRuleRetrieveAsync(id, sID, null);
        }
        /// <summary>
        /// Event-based id lookup. The rule arrives through `logInspectionRuleRetrieveCompleted`.
        /// </summary>
        public void logInspectionRuleRetrieveAsync(int id, string sID, object userState)
        {
            if ((this.logInspectionRuleRetrieveOperationCompleted == null))
            {
                this.logInspectionRuleRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionRuleRetrieveOperationCompleted);
            }
            string methodName = "logInspectionRuleRetrieve";
            object[] args = new object[2];
            args[0] = id;
            args[1] = sID;
            // The base class runs the request and marshals completion back to the captured
            // context.
            InvokeAsync(methodName, args, this.logInspectionRuleRetrieveOperationCompleted, userState);
        }
        /// <summary>
        /// Skips event creation entirely when nobody has subscribed.
        /// </summary>
        private void OnlogInspectionRuleRetrieveOperationCompleted(object arg)
        {
            if ((this.logInspectionRuleRetrieveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionRuleRetrieveCompleted(this, new logInspectionRuleRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Lookup by `name` instead of id. The `name` string becomes the first child element of the
        /// request.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionRuleRetrieveByNameReturn")]
        public LogInspectionRuleTransport logInspectionRuleRetrieveByName(string name, string sID)
        {
            // Slot order is `name`, then `sID`. Swapping them would send the session value as the
            // name.
            object[] results = this.Invoke("logInspectionRuleRetrieveByName", new object[] {
                        name,
                        sID});
            // Slot 0 is the `logInspectionRuleRetrieveByNameReturn` element, cast to the rule
            // transport type.
            return ((LogInspectionRuleTransport)(results[0]));
        }
        public System.IAsyncResult BeginlogInspectionRuleRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionRuleRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Completes the name lookup and rethrows failures from the request.
        /// </summary>
        public LogInspectionRuleTransport EndlogInspectionRuleRetrieveByName(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionRuleTransport)(results[0]));
        }
        public void logInspectionRuleRetrieveByNameAsync(string name, string sID)
        {
            this.logInspectionRuleRetrieveByNameAsync(name, sID, null);
        }
        /// <summary>
        /// Event-based name lookup, reporting through `logInspectionRuleRetrieveByNameCompleted`.
        /// </summary>
        public void logInspectionRuleRetrieveByNameAsync(string name, string sID, object userState)
        {
            if ((this.logInspectionRuleRetrieveByNameOperationCompleted == null))
            {
                this.logInspectionRuleRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionRuleRetrieveByNameOperationCompleted);
            }
            string methodName = "logInspectionRuleRetrieveByName";
            object[] args = new object[2];
            args[0] = name;
            args[1] = sID;
            InvokeAsync(methodName, args, this.logInspectionRuleRetrieveByNameOperationCompleted, userState);
        }
        /// <summary>
        /// Wraps the name lookup's results in typed event data for subscribers.
        /// </summary>
        private void OnlogInspectionRuleRetrieveByNameOperationCompleted(object arg)
        {
            if ((this.logInspectionRuleRetrieveByNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionRuleRetrieveByNameCompleted(this, new logInspectionRuleRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns all rules as an array. The response element is declared as
        /// `logInspectionRuleRetrieveAllReturn`.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionRuleRetrieveAllReturn")]
        public LogInspectionRuleTransport[] logInspectionRuleRetrieveAll(string sID)
        {
            // Only `sID` is sent, so the request wrapper has a single child element.
            object[] results = this.Invoke("logInspectionRuleRetrieveAll", new object[] {
                        sID});
            // The first result slot holds the whole deserialized array, cast to the array type.
            return ((LogInspectionRuleTransport[])(results[0]));
        }
        public System.IAsyncResult BeginlogInspectionRuleRetrieveAll(string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionRuleRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Finishes the retrieve-all call and returns the rule array, or throws the call's error.
        /// </summary>
        public LogInspectionRuleTransport[] EndlogInspectionRuleRetrieveAll(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionRuleTransport[])(results[0]));
        }
        public void logInspectionRuleRetrieveAllAsync(string sID)
        {
            this.logInspectionRuleRetrieveAllAsync(sID, null);
        }
        /// <summary>
        /// Event-based retrieve-all with a one-slot argument array.
        /// </summary>
        public void logInspectionRuleRetrieveAllAsync(string sID, object userState)
        {
            if ((this.logInspectionRuleRetrieveAllOperationCompleted == null))
            {
                this.logInspectionRuleRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionRuleRetrieveAllOperationCompleted);
            }
            string methodName = "logInspectionRuleRetrieveAll";
            object[] args = new object[1];
            args[0] = sID;
            InvokeAsync(methodName, args, this.logInspectionRuleRetrieveAllOperationCompleted, userState);
        }
        /// <summary>
        /// Raises `logInspectionRuleRetrieveAllCompleted`, whose typed args expose the array from
        /// `Results`.
        /// </summary>
        private void OnlogInspectionRuleRetrieveAllOperationCompleted(object arg)
        {
            if ((this.logInspectionRuleRetrieveAllCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionRuleRetrieveAllCompleted(this, new logInspectionRuleRetrieveAllCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Deletes decoders by id. As with rule deletion, ids travel as repeated `ids` elements
        /// with no container element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void logInspectionDecoderDelete([System.Xml.Serialization.XmlElementAttribute("ids")] int[] ids, string sID)
        {
            // The order `ids`, then `sID`, matches the signature. Nothing is returned.
            this.Invoke("logInspectionDecoderDelete", new object[] {
                        ids,
                        sID});
        }
        /// <summary>
        /// Begin half of the decoder delete. It needs a matching End call to observe errors.
        /// </summary>
        public System.IAsyncResult BeginlogInspectionDecoderDelete(int[] ids, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionDecoderDelete", new object[] {
                        ids,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Waits for completion and rethrows any failure. There is no result to return.
        /// </summary>
        public void EndlogInspectionDecoderDelete(System.IAsyncResult asyncResult)
        {
            this.EndInvoke(asyncResult);
        }
        public void logInspectionDecoderDeleteAsync(int[] ids, string sID)
        {
            this.logInspectionDecoderDeleteAsync(ids, sID, null);
        }
        /// <summary>
        /// Event-based decoder delete, reporting through `logInspectionDecoderDeleteCompleted`.
        /// </summary>
        public void logInspectionDecoderDeleteAsync(int[] ids, string sID, object userState)
        {
            if ((this.logInspectionDecoderDeleteOperationCompleted == null))
            {
                this.logInspectionDecoderDeleteOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionDecoderDeleteOperationCompleted);
            }
            string methodName = "logInspectionDecoderDelete";
            object[] args = new object[2];
            args[0] = ids;
            args[1] = sID;
            InvokeAsync(methodName, args, this.logInspectionDecoderDeleteOperationCompleted, userState);
        }
        /// <summary>
        /// Forwards status only, using plain `AsyncCompletedEventArgs`, because the operation
        /// returns nothing.
        /// </summary>
        private void OnlogInspectionDecoderDeleteOperationCompleted(object arg)
        {
            if ((this.logInspectionDecoderDeleteCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionDecoderDeleteCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Sends a decoder in `irt` and returns the server's copy as a new
        /// `LogInspectionDecoderTransport`. The argument is not modified.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionDecoderSaveReturn")]
        public LogInspectionDecoderTransport logInspectionDecoderSave(LogInspectionDecoderTransport irt, string sID)
        {
            // Two slots, the decoder then `sID`, mapped positionally onto the wrapped request.
            object[] results = this.Invoke("logInspectionDecoderSave", new object[] {
                        irt,
                        sID});
            // Reads the `logInspectionDecoderSaveReturn` element from slot 0.
            return ((LogInspectionDecoderTransport)(results[0]));
        }
        public System.IAsyncResult BeginlogInspectionDecoderSave(LogInspectionDecoderTransport irt, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionDecoderSave", new object[] {
                        irt,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Completes the save and returns the server's copy of the decoder.
        /// </summary>
        public LogInspectionDecoderTransport EndlogInspectionDecoderSave(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionDecoderTransport)(results[0]));
        }
        public void logInspectionDecoderSaveAsync(LogInspectionDecoderTransport irt, string sID)
        {
            this.logInspectionDecoderSaveAsync(irt, sID, null);
        }
        /// <summary>
        /// Event-based decoder save. The result arrives in `logInspectionDecoderSaveCompleted`
        /// event data.
        /// </summary>
        public void logInspectionDecoderSaveAsync(LogInspectionDecoderTransport irt, string sID, object userState)
        {
            if ((this.logInspectionDecoderSaveOperationCompleted == null))
            {
                this.logInspectionDecoderSaveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionDecoderSaveOperationCompleted);
            }
            string methodName = "logInspectionDecoderSave";
            object[] args = new object[2];
            args[0] = irt;
            args[1] = sID;
            InvokeAsync(methodName, args, this.logInspectionDecoderSaveOperationCompleted, userState);
        }
        /// <summary>
        /// Runs after the decoder save ends. Subscribers must check `Error` before using the
        /// returned decoder.
        /// </summary>
        private void OnlogInspectionDecoderSaveOperationCompleted(object arg)
        {
            if ((this.logInspectionDecoderSaveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionDecoderSaveCompleted(this, new logInspectionDecoderSaveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Decoder lookup by numeric id, shaped like the rule lookup but typed for decoders.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionDecoderRetrieveReturn")]
        public LogInspectionDecoderTransport logInspectionDecoderRetrieve(int id, string sID)
        {
            // The boxed `id` comes first, then `sID`.
            object[] results = this.Invoke("logInspectionDecoderRetrieve", new object[] {
                        id,
                        sID});
            return ((LogInspectionDecoderTransport)(results[0]));
        }
        public System.IAsyncResult BeginlogInspectionDecoderRetrieve(int id, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionDecoderRetrieve", new object[] {
                        id,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Completes the id lookup and returns the decoder or throws.
        /// </summary>
        public LogInspectionDecoderTransport EndlogInspectionDecoderRetrieve(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionDecoderTransport)(results[0]));
        }
        public void logInspectionDecoderRetrieveAsync(int id, string sID)
        {
            this.logInspectionDecoderRetrieveAsync(id, sID, null);
        }
        /// <summary>
        /// Event-based decoder lookup by id, reporting through
        /// `logInspectionDecoderRetrieveCompleted`.
        /// </summary>
        public void logInspectionDecoderRetrieveAsync(int id, string sID, object userState)
        {
            if ((this.logInspectionDecoderRetrieveOperationCompleted == null))
            {
                this.logInspectionDecoderRetrieveOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionDecoderRetrieveOperationCompleted);
            }
            string methodName = "logInspectionDecoderRetrieve";
            object[] args = new object[2];
            args[0] = id;
            args[1] = sID;
            InvokeAsync(methodName, args, this.logInspectionDecoderRetrieveOperationCompleted, userState);
        }
        /// <summary>
        /// Wraps `Results` in typed event args when there is a subscriber.
        /// </summary>
        private void OnlogInspectionDecoderRetrieveOperationCompleted(object arg)
        {
            if ((this.logInspectionDecoderRetrieveCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionDecoderRetrieveCompleted(this, new logInspectionDecoderRetrieveCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Decoder lookup by `name`, returning one decoder.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionDecoderRetrieveByNameReturn")]
        public LogInspectionDecoderTransport logInspectionDecoderRetrieveByName(string name, string sID)
        {
            // Slot order is `name`, then `sID`.
            object[] results = this.Invoke("logInspectionDecoderRetrieveByName", new object[] {
                        name,
                        sID});
            return ((LogInspectionDecoderTransport)(results[0]));
        }
        public System.IAsyncResult BeginlogInspectionDecoderRetrieveByName(string name, string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionDecoderRetrieveByName", new object[] {
                        name,
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Finishes the name lookup and returns the decoder, or rethrows.
        /// </summary>
        public LogInspectionDecoderTransport EndlogInspectionDecoderRetrieveByName(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionDecoderTransport)(results[0]));
        }
        public void logInspectionDecoderRetrieveByNameAsync(string name, string sID)
        {
            this.logInspectionDecoderRetrieveByNameAsync(name, sID, null);
        }
        /// <summary>
        /// Event-based decoder name lookup.
        /// </summary>
        public void logInspectionDecoderRetrieveByNameAsync(string name, string sID, object userState)
        {
            if ((this.logInspectionDecoderRetrieveByNameOperationCompleted == null))
            {
                this.logInspectionDecoderRetrieveByNameOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionDecoderRetrieveByNameOperationCompleted);
            }
            string methodName = "logInspectionDecoderRetrieveByName";
            object[] args = new object[2];
            args[0] = name;
            args[1] = sID;
            InvokeAsync(methodName, args, this.logInspectionDecoderRetrieveByNameOperationCompleted, userState);
        }
        /// <summary>
        /// Raises `logInspectionDecoderRetrieveByNameCompleted` with the typed decoder result.
        /// </summary>
        private void OnlogInspectionDecoderRetrieveByNameOperationCompleted(object arg)
        {
            if ((this.logInspectionDecoderRetrieveByNameCompleted != null))
            {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.logInspectionDecoderRetrieveByNameCompleted(this, new logInspectionDecoderRetrieveByNameCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <summary>
        /// Returns every decoder as an array, read from the `logInspectionDecoderRetrieveAllReturn`
        /// response element.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("", RequestNamespace="urn:Manager", ResponseNamespace="urn:Manager", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("logInspectionDecoderRetrieveAllReturn")]
        public LogInspectionDecoderTransport[] logInspectionDecoderRetrieveAll(string sID)
        {
            // A single-argument call carrying only `sID`.
            object[] results = this.Invoke("logInspectionDecoderRetrieveAll", new object[] {
                        sID});
            // Slot 0 holds the whole array, cast to the decoder array type.
            return ((LogInspectionDecoderTransport[])(results[0]));
        }
        public System.IAsyncResult BeginlogInspectionDecoderRetrieveAll(string sID, System.AsyncCallback callback, object asyncState)
        {
            return this.BeginInvoke("logInspectionDecoderRetrieveAll", new object[] {
                        sID}, callback, asyncState);
        }
        /// <summary>
        /// Finishes the retrieve-all call and returns the decoder array, or throws the call's
        /// error.
        /// </summary>
        public LogInspectionDecoderTransport[] EndlogInspectionDecoderRetrieveAll(System.IAsyncResult asyncResult)
        {
            object[] results = this.EndInvoke(asyncResult);
            return ((LogInspectionDecoderTransport[])(results[0]));
        }
        public void logInspectionDecoderRetrieveAllAsync(string sID)
        {
            this.logInspectionDecoderRetrieveAllAsync(sID, null);
        }
        /// <summary>
        /// Event-based retrieve-all. It reports through the
        /// `OnlogInspectionDecoderRetrieveAllOperationCompleted` callback, which is created once
        /// and then reused.
        /// </summary>
        public void logInspectionDecoderRetrieveAllAsync(string sID, object userState)
        {
            if ((this.logInspectionDecoderRetrieveAllOperationCompleted == null))
            {
                this.logInspectionDecoderRetrieveAllOperationCompleted = new System.Threading.SendOrPostCallback(this.OnlogInspectionDecoderRetrieveAllOperationCompleted);
            }
            string methodName = "logInspectionDecoderRetrieveAll";
            object[] args = new object[1];
            args[0] = sID;
            // Hands the single `sID` argument and the callback to the base class and returns
            // without waiting.
            InvokeAsync(methodName, args, this.logInspectionDecoderRetrieveAllOperationCompleted, userState);
        }
    }
}
